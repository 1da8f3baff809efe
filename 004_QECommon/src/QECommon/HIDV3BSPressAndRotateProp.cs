/*
 * A byte-valued HIDV3DevInfoLocalWUnmanaged property with only a Service, which passes 3987 to
 * BaseService.
 */
namespace QECommon;

public class HIDV3BSPressAndRotateProp : HIDV3DevInfoLocalWUnmanaged<byte, HIDV3BSPressAndRotateProp>
{
	public class Service : BaseService
	{
		public Service() : base(3987)
		{
		}
	}
}
