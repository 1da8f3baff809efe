/*
 * Starts and stops an audio dump in a service through a string property. The Client sets the
 * property to a file name to start a dump or to a default STRING to stop it. After Start registers
 * the change handler on the ServiceIPC, the Service calls StartDump or StopDump on the SEService.
 * Start must come before any change arrives and may not be repeated without Stop. Stop ends any
 * running dump and unregisters.
 */
namespace QECommon.Feature;

class AudioDumpFeature
{
    public class Service<
        _AudioDumpProp,
       _Service
       > where _Service : ServiceListenedCPPropManaged<STRING, _AudioDumpProp>.BaseService, new()
    {
        public bool Start(ServiceIPC ipc, QESE.SEService seService)
        {
            QEDebug.QE.Verify(ipc != null);
            // Start expects a fresh or stopped instance; a second Start without Stop trips these
            // checks.
            QEDebug.QE.Verify(m_pSEService == null);
            QEDebug.QE.Verify(m_pIPC == null);
            QEDebug.QE.Verify(m_bDumping == false);

            m_AudioDumpProp.Register(ipc, OnAudioDumPropChanged);
            m_pSEService = seService;
            m_pIPC = ipc;

            return true;
        }

        public void Stop()
        {
            // A Stop without a prior Start, or a second Stop, does nothing, because m_pIPC is
            // cleared at the end.
            if (m_pIPC != null)
            {
                QEDebug.QE.Verify(m_pSEService != null);

                // A dump still running is ended here, so the SEService is not left dumping after
                // the feature stops.
                if (m_bDumping)
                {
                    m_pSEService.StopDump();
                    m_bDumping = false;
                }

                m_AudioDumpProp.Unregister(m_pIPC);
                m_pSEService = null;
                m_pIPC = null;
            }
        }

        private void OnAudioDumPropChanged(in STRING value)
        {
            QEDebug.QE.Verify(m_pSEService != null);

            // A null or empty name means stop; any other name calls StartDump, even when a dump is
            // already running.
            if (string.IsNullOrEmpty(value.Name)) 
            {
                //reset to default to stop dump
                m_pSEService.StopDump();
                m_bDumping = false;
                return;
            }
            m_pSEService.StartDump(value.Name);
            m_bDumping = true;
        }

        private readonly _Service m_AudioDumpProp = new _Service();

        private QESE.SEService? m_pSEService;
        private ServiceIPC? m_pIPC;
        /// <summary>
        /// Records whether StartDump was the last call, so Stop knows whether StopDump is still
        /// owed.
        /// </summary>
        private bool m_bDumping = false;
    }

    public class Client<
        _AudioDumpProp,
       _Client
    > where _Client : ServiceListenedCPPropManaged<STRING, _AudioDumpProp>.BaseClient, new()
    {
        public void StartDump(ClientIPC clientIPC, string fileName)
        {
            m_AudioDumpProp.Set(clientIPC, new STRING(fileName));
        }
        /// <summary>
        /// Stopping sends a default STRING, and the service treats it as stop when its Name is null
        /// or empty.
        /// </summary>
        public void StopDump(ClientIPC clientIPC)
        {
            m_AudioDumpProp.Set(clientIPC, new STRING());
        }

        private readonly _Client m_AudioDumpProp = new _Client();
    }
}
