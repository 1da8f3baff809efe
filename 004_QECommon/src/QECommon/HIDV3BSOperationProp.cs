/*
 * Specializes HIDV3DevInfoLocalWNUnmanaged for HIDV3_BS_OPERATION_INFO; the nested Service passes
 * 4000 to BaseService, and no Client is declared.
 */
namespace QECommon;

public class HIDV3BSOperationProp : HIDV3DevInfoLocalWNUnmanaged<HIDV3_BS_OPERATION_INFO, HIDV3BSOperationProp>
{
	public class Service : BaseService
	{
		public Service() : base(4000)
		{
		}
	}
}
