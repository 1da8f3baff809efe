/*
 * Brings up the debug log and the SHM, IPC, SUI and MISC subsystems, each logging to its own file
 * in the log folder. It then creates a native window and an SUI engine, starts the engine and
 * blocks in the main event loop. When the loop returns, the engine and window are released and the
 * subsystems shut down in the reverse of their start order.
 */
namespace QuantumControl
{
    internal class QuantumControl
    {
        public void Run( string[] args )
        {
            Initialize();

            if ( !StartEngine() )
            {
                // Initialize has already run, so its subsystems still need shutting down;
                // StartEngine has already released anything it created before failing.
                Uninitialize();
                return;
            }

            QEMISC.API.QEMISCStartMainEventLoop();

            StopEngine();
            Uninitialize();
        }
        private void Initialize()
        {
            string sLogPath = QECommon.UtilPath.GetLogFolder();
            QEDebug.QE.Verify( QEDebug.Log.Initialize( System.IO.Path.Combine( sLogPath, "QuantumControl.log" ), "QuantumControl" ) );
            QEDebug.QE.Verify( QESHM.Global.Initialize( System.IO.Path.Combine( sLogPath, "QuantumOSCSHM.log" ) ) );
            QEDebug.QE.Verify( QEIPC.Global.Initialize( System.IO.Path.Combine( sLogPath, "QuantumOSCIPC.log" ) ) );
            QEDebug.QE.Verify( QESUI.Global.Initialize( System.IO.Path.Combine( sLogPath, "QuantumOSCStateUI.log" ) ) );
            QEDebug.QE.Verify( QEMISC.Global.Initialize( System.IO.Path.Combine( sLogPath, "QuantumOSCMisc.log" ) ) );
        }
        private void Uninitialize()
        {
            QEMISC.Global.Uninitialize();
            QESUI.Global.Uninitialize();
            QEIPC.Global.Uninitialize();
            QESHM.Global.Uninitialize();
            QEDebug.Log.Uninitialize();
        }
        private bool StartEngine()
        {
            // Each failing step destroys only what was created before it, in reverse order, so a
            // false result leaves nothing for StopEngine to release.
            if ( !m_NativeWindow.Create( 0, 0, 0, 0 ) )
            {
                QEDebug.Log.Error( "Create OSC Window failed." );
                return false;
            }
            if ( !m_Engine.Create() )
            {
                QEDebug.Log.Error( "Create engine failed." );
                m_NativeWindow.Destory();
                return false;
            }
            if ( !m_Engine.Start( 10, QESUI.SUIClass<QEClient.QuantumControlProcessor>.ID.GetID(), false, 0x100000 ) )
            {
                QEDebug.Log.Error( "Start engine failed." );
                m_Engine.Destroy();
                m_NativeWindow.Destory();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs only after StartEngine succeeded; stops the engine before destroying it and then
        /// the window.
        /// </summary>
        private void StopEngine()
        {
            m_Engine.Stop();
            m_Engine.Destroy();
            m_NativeWindow.Destory();
        }

        QESUI.SUIEngine m_Engine = new QESUI.SUIEngine();
        QEMISC.OSCWindow m_NativeWindow = new QEMISC.OSCWindow();
    }
}
