using System;
using QEDebug;

namespace QESE
{
	/// <summary>
	/// Limiter of the sound effect engine, loaded from its plug-in file.
	/// </summary>
	public class AELimiterEffect : BaseEffect
	{
		public bool Create(SEService service, string pluginPath)
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			m_hEffect = API.QESECreateAELimiter(service.Handle, new AE_LIMITER_INFO { PluginPath = pluginPath });
			return m_hEffect != IntPtr.Zero;
		}
	}
}
