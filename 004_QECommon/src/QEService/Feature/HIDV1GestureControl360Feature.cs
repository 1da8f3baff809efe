/*
 * Binds the generic HIDV1 gesture control feature template to the 360 get and set properties and
 * their services, passing every constructor argument through unchanged.
 */
using QECommon;

namespace QEService.Feature;

public class HIDV1GestureControl360Feature :
HIDV1GestureControlFeatureTemplate
<
    HIDV1GestureControlGet360Prop, HIDV1GestureControlGet360Prop.Service,
    HIDV1GestureControlSet360Prop, HIDV1GestureControlSet360Prop.Service>
{
    public HIDV1GestureControl360Feature(
        QECommon.IProfile profile,
        MessageOwner messageOwner,
        ServiceIPC serviceIPC,
        HIDV1Device device,
        in GESTURE_CONTROL_ITEM[] defaultValue,
        int hidLength = 0) :
        base(profile, messageOwner, serviceIPC, device, defaultValue, hidLength)
    {
    }
}
