/*
 * Service-only prop for MICROPHONE_LEVEL_VISUALIZATION on the same two-code base as the brightness
 * prop, passing 0xC4 and 0xC5.
 */
namespace QECommon
{
    public class HIDV1MicrophoneLevelVisualizationProp : HIDV1OperatorLocalRWUnmanaged<MICROPHONE_LEVEL_VISUALIZATION, HIDV1MicrophoneLevelVisualizationProp>
    {
        public class Service : HIDV1OperatorLocalRWUnmanaged<MICROPHONE_LEVEL_VISUALIZATION, HIDV1MicrophoneLevelVisualizationProp>.BaseService
        {
            public Service() : base(0xC4, 0xC5) { }
        }
    }
}
