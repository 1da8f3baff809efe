namespace QECommon
{
    public class LightingAnimationProp : HIDV1OperatorLocalWUnmanaged<LIGHTING_ANIMATION, LightingAnimationProp>
    {
        public class Service : HIDV1OperatorLocalWUnmanaged<LIGHTING_ANIMATION, LightingAnimationProp>.BaseService
        {
            public Service() : base(0xD9) { }
        }
    }
}
