namespace QECommon;

public class HXSpatialSoundTypeProf : ProfileProperty<HX_SPATIAL_SOUND_TYPE>
{
	public const ushort ID = 152;
	public const string NAME = "HXSpatialSoundTypeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
