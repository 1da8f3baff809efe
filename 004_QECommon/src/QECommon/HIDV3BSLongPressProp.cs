/*
 * Specializes HIDV3DevInfoLocalWUnmanaged for a byte value; only a Service is nested, and it
 * passes 3986 to BaseService.
 */
namespace QECommon;

public class HIDV3BSLongPressProp : HIDV3DevInfoLocalWUnmanaged<byte, HIDV3BSLongPressProp>
{
	public class Service : BaseService
	{
		public Service() : base(3986)
		{
		}
	}
}
