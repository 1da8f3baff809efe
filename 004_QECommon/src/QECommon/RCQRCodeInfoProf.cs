/*
 * Profile property 202 typed RC_QR_CODE_INFO, while the message property RCQRCodeInfoProp carries
 * a STRING.
 */
namespace QECommon;

public class RCQRCodeInfoProf : ProfileProperty<RC_QR_CODE_INFO>
{
	public const ushort ID = 202;
	public const string NAME = "RCQRCodeInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
