/*
 * Ties an AE_SCENE_TYPE profile value to ID 103 and the name AERSceneTypeProf.
 */
namespace QECommon;

public class AERSceneTypeProf : ProfileProperty<AE_SCENE_TYPE>
{
	public const ushort ID = 103;
	public const string NAME = "AERSceneTypeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
