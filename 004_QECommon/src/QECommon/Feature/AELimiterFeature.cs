/*
 * Wraps an AELimiterEffect: Start creates it on the SEService from the given file, logging an
 * error and returning false if creation fails, and Stop destroys it.
 */
using QESE;

namespace QECommon.Feature;

public class AELimiterFeature
{
    public bool Start(SEService service, string file)
    {
        if (!m_Effect.Create(service, file))
        {
            QEDebug.Log.Error(" Register AESpatial fail.");
            return false;
        }
        return true;
    }

    public void Stop()
    {
        m_Effect.Destory();
    }
    protected readonly AELimiterEffect m_Effect = new AELimiterEffect();
}
