namespace QuantumControl.Features;

public enum AmbientSoundControlState
{
	/// <summary>
	/// 通透模式与降噪模式都关闭
	/// </summary>
	OFF,

	/// <summary>
	/// 降噪模式打开
	/// </summary>
	ANC_ON,

	/// <summary>
	/// 通透模式打开
	/// </summary>
	AA_ON
}
