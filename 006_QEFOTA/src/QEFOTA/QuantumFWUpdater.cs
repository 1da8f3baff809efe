/*
 * Runs one complete firmware upgrade. The flash model is registered as the processor's service
 * listener, and the processor then fetches the start settings. The model flashes, per-chip and
 * overall results are reported, and everything is torn down. The processor must be registered and
 * started before the flash model registers and flashes.
 */
namespace QEFOTA
{
    public class QuantumFWUpdater
    {
        private readonly FlashModel m_FlashModel;
        private readonly Processor m_Processor = new Processor();

        public QuantumFWUpdater()
        {
            m_FlashModel = new FlashModel(m_Processor);
        }

        public void Upgrade()
        {
            if(!m_Processor.Register(m_FlashModel))
            {
                QEDebug.Log.Error("[FOTA] processor register failed.");
                return;
            }

            if(!m_Processor.Start())
            {
                QEDebug.Log.Error("[FOTA] processor start failed.");
                m_Processor.Unregister();
                return;
            }

            m_FlashModel.Register();

            QECommon.FOTA.FOTA_CHIP_FINISH_INFO_LIST result = m_FlashModel.Flash();

            QECommon.FOTA.FOTA_FINISHED_INFO lastInfo = new QECommon.FOTA.FOTA_FINISHED_INFO();

            bool flashFailed = false;

            // Stop publishes each chip's result before that result is checked, so a failing chip
            // is still reported. The first failure ends the loop and counts every chip as a fault.
            // For example, 3 chips with the second failing gives Faults = 3, and Successful is
            // left unset.
            for(int i = 0;i < result.Count;i++)
            {
                m_Processor.Stop(result.InfoList[i]);

                if(result.InfoList[i].ErrorCode != 0 ||
                   result.InfoList[i].EngineErrorCode != 0)
                {
                    QEDebug.Log.Error($"[FOTA] Flash failed. ErrorCode = {(ErrorCode)result.InfoList[i].ErrorCode}; EngineErrorCode = {result.InfoList[i].EngineErrorCode}");
                    lastInfo.Faults = m_FlashModel.GetChipCount();

                    flashFailed = true;
                    break;
                }
            }

            if(!flashFailed)
            {
                QEDebug.Log.Info("[FOTA] Flash success.");
                lastInfo.Successful = m_FlashModel.GetChipCount();
            }

            m_Processor.Finish(lastInfo);

            m_FlashModel.Unregister();
            m_FlashModel.Dispose();

            QEDebug.Log.Info("[FOTA] QuantumFWUpdater exit.");

            // This comes last because it uninitializes the logger that the exit message above
            // still uses.
            m_Processor.Unregister();
        }
    }
}
