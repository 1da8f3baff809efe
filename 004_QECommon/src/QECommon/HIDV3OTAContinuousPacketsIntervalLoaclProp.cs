/*
 * Declares only a Service, which passes 1 and 2819, for a UInt16 value; there is no Client.
 */
using System;

namespace QECommon
{
    public class HIDV3OTAContinuousPacketsIntervalLoaclProp : HIDV3DevInfoLocalRNUnmanaged<UInt16, HIDV3OTAContinuousPacketsIntervalLoaclProp>
    {    
        public class Service : BaseService
        {
            public Service() : base(1, 2819) { }
        }
    }
}
