/*
 * A ProfileProperty of AE_SPATIAL_SOUND_TYPE whose GetID returns 104 and whose GetName returns
 * AESpatialSoundTypeProf.
 */
namespace QECommon;

public class AESpatialSoundTypeProf : ProfileProperty<AE_SPATIAL_SOUND_TYPE>
{
	public const ushort ID = 104;
	public const string NAME = "AESpatialSoundTypeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
