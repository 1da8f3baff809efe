using System;
using QEDebug;

namespace QESE
{
	/// <summary>
	/// Footstep enhancement of the sound effect engine: created with its game, switch, strength and plug-in.
	/// </summary>
	public class AEFootStepEffect : BaseEffect
	{
		public bool Create(SEService service, in AE_FOOT_STEP_INFO info)
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			m_hEffect = API.QESECreateAEFootStep(service.Handle, in info);
			return m_hEffect != IntPtr.Zero;
		}

		public bool SetEnable(bool bEnable)
		{
			return SetParam(QESoundEffectParam.QESEP_AE_FOOT_STEP_ENABLE, bEnable ? 1 : 0);
		}

		public bool SetGameType(in AE_FOOT_STEP_GAME_TYPE gameType)
		{
			return SetParam(QESoundEffectParam.QESEP_AE_FOOT_STEP_GAME_TYPE, gameType);
		}

		public bool SetPercent(uint percent)
		{
			return SetParam(QESoundEffectParam.QESEP_AE_FOOT_STEP_PERCENT, percent);
		}
	}
}
