/*
 * Bridges gesture-control items between IPC and a device-side setter. Register stores the setter
 * delegate and registers the get and set properties. Set requests from IPC go to that delegate.
 * Refresh updates the buffered get value and notifies listeners. Register verifies that no
 * delegate is stored yet, so each Register needs an Unregister before the next.
 */
using static QEDebug.QE;
using QECommon;

namespace QEService.Feature;

public class GestureControlFeatureService
{
    public void Register(ServiceIPC serviceIPC, Action<GESTURE_CONTROL_ITEM> SetGestrolControlHIDDelegate)
    {
        QEDebug.QE.Verify(m_pSetDelegate == null);
        m_pSetDelegate = SetGestrolControlHIDDelegate;

        m_GestureControlGetProp.Register(serviceIPC);
        m_GestureControlSetProp.Register(serviceIPC, OnGestureControlSet);
    }
    public void Unregister(ServiceIPC serviceIPC)
    {
        m_pSetDelegate = null;
        m_GestureControlGetProp.Unregister(serviceIPC);
        m_GestureControlSetProp.Unregister(serviceIPC);
    }
    public void Refresh(GESTURE_CONTROL_ITEM[] itemList)
    {
        m_GestureControlGetProp.UpdateBuffer(itemList);
        m_GestureControlGetProp.Notify(itemList);
    }
    protected void OnGestureControlSet(in GESTURE_CONTROL_ITEM value)
    {
        // Does nothing once Unregister has cleared the delegate.
        m_pSetDelegate?.Invoke(value);
    }

    protected readonly GestureControlGetProp.Service m_GestureControlGetProp = new();
    protected readonly GestureControlSetProp.Service m_GestureControlSetProp = new();
    protected Action<GESTURE_CONTROL_ITEM>? m_pSetDelegate;
}
