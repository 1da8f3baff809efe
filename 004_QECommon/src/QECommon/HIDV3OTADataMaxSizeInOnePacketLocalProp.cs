/*
 * Declares only a Service, which passes 1 and 2816, for a UInt16 value; there is no Client.
 */
using System;

namespace QECommon
{
    public class HIDV3OTADataMaxSizeInOnePacketLocalProp : HIDV3DevInfoLocalRNUnmanaged<UInt16, HIDV3OTADataMaxSizeInOnePacketLocalProp>
    {
        public class Service : BaseService
        {
            public Service() : base(1, 2816) { }
        }
    }
}
