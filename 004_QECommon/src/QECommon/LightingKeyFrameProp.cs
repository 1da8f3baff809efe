namespace QECommon
{
    public class LightingKeyFrameProp : HIDV1OperatorLocalWUnmanaged<LIGHTING_KEY_FRAME, LightingKeyFrameProp>
    {
        public class Service : HIDV1OperatorLocalWUnmanaged<LIGHTING_KEY_FRAME, LightingKeyFrameProp>.BaseService
        {
            public Service() : base(0xDA) { }
        }
    }
}
