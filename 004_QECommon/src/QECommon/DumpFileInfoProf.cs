/*
 * Declares the profile property under ID 136 that holds a queue of DUMP_FILE_INFO_EX.
 */
namespace QECommon;

public class DumpFileInfoProf : ProfileProperty<Queue<DUMP_FILE_INFO_EX>>
{
	public const ushort ID = 136;
	public const string NAME = "DumpFileInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
