/*
 * Profile property 201, and ProfileMSGInfo records RC_CONNECTION_INFO as its value type.
 */
namespace QECommon;

public class RCConnectionInfoProf : ProfileProperty<RC_CONNECTION_INFO>
{
	public const ushort ID = 201;
	public const string NAME = "RCConnectionInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
