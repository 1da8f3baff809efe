/*
 * A byte-valued HIDV3DevInfoLocalWUnmanaged property whose lone Service passes 3985 to
 * BaseService, between the rotate and long-press values 3984 and 3986.
 */
namespace QECommon;

public class HIDV3BSShortPressProp : HIDV3DevInfoLocalWUnmanaged<byte, HIDV3BSShortPressProp>
{
	public class Service : BaseService
	{
		public Service() : base(3985)
		{
		}
	}
}
