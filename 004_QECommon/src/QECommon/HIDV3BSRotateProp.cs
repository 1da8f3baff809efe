/*
 * A byte-valued HIDV3DevInfoLocalWUnmanaged property whose lone Service passes 3984 to
 * BaseService, with no Client nested.
 */
namespace QECommon;

public class HIDV3BSRotateProp : HIDV3DevInfoLocalWUnmanaged<byte, HIDV3BSRotateProp>
{
	public class Service : BaseService
	{
		public Service() : base(3984)
		{
		}
	}
}
