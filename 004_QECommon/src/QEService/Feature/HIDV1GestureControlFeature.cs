/*
 * Keeps a device's gesture-control settings, a profile-stored list and IPC clients consistent with
 * each other. Profile changes are written to the device item by item. IPC changes are written to
 * the device and copied into the profile list. Refresh reads the device state, merges it into the
 * profile list and publishes it over IPC. A set-service callback carrying 0x01 triggers Refresh,
 * except while profile items are being written.
 */
using static QEDebug.QE;
using QECommon;
using QECommon.Feature;

namespace QEService.Feature;

/// <summary>
/// The new() constraints let the constructor create the HID get and set services for whatever
/// concrete types a subclass picks.
/// </summary>
public class HIDV1GestureControlFeatureTemplate<THIDGetProp, THIDGetService, THIDSetProp, THIDSetService> :
    IHIDFeature where
    THIDGetService : HIDV1OperatorRManaged<HIDV1_GESTURE_CONTROL_DATA, THIDGetProp>.BaseService, new() where
    THIDSetService : HIDV1OperatorWUnmanaged<HIDV1_GESTURE_CONTROL_ITEM, THIDSetProp>.BaseService, new()
{
    public HIDV1GestureControlFeatureTemplate(IProfile profile, MessageOwner messageOwner,
                                               ServiceIPC serviceIPC, HIDV1Device device,
                                               GESTURE_CONTROL_ITEM[] defaultValue,
                                               int hidLength = 0
        )
    {
        m_Profile = profile;
        m_MessageOwner = messageOwner;
        m_ServiceIPC = serviceIPC;
        m_HIDDevice = device;
        m_HIDLength = hidLength;
        m_DefaultValue = defaultValue;

        // The constructor only builds objects; nothing is registered until Register.
        m_FeatureService = new GestureControlFeatureService();
        m_GestureControlListProf = new GestureControlListProf();

        m_GetService = new THIDGetService();
        m_SetService = new THIDSetService();
    }
    public bool Register()
    {
        m_FeatureService.Register(m_ServiceIPC!, OnIPCGestureControlChanged);
        m_GestureControlListProf.Register(m_Profile!, m_DefaultValue, OnProfileGestureControlListChanged, false, m_MessageOwner!, true);

        m_GetService.Register(m_ServiceIPC!, m_HIDDevice!, null, new(), m_HIDLength);
        m_SetService.Register(m_ServiceIPC!, m_HIDDevice!, OnHIDV1GestureSetChanged);

        return true;
    }
    public void Unregister()
    {
        // Unregister undoes Register in reverse order: HID services first, then the profile list,
        // then the IPC feature.
        m_SetService.Unregister(m_ServiceIPC!);
        m_GetService.Unregister(m_ServiceIPC!);

        m_GestureControlListProf.Unregister();
        m_FeatureService.Unregister(m_ServiceIPC!);
    }
    public void Refresh()
    {
        // input date from device
        HIDV1_GESTURE_CONTROL_DATA hidData = new();
        hidData = m_GetService.DirectGet(hidData);
        // actual data from current profile.
        GESTURE_CONTROL_ITEM[] actualDataList =
            (GESTURE_CONTROL_ITEM[])m_GestureControlListProf.Get().Clone();
        // input data
        GESTURE_CONTROL_ITEM[] itemHIDList = HIDV1GestureConvert.HIDToControlData(hidData);

        bool changed = false;
        // update
        for (int i = 0; i < actualDataList.Length; i++)
        {
            bool contains = false;
            foreach (var item in itemHIDList)
            {
                if (actualDataList[i].eControl == item.eControl)
                {
                    contains = true;
                    if (actualDataList[i].Equals(item))
                    {
                        break;
                    }

                    changed = true;
                    actualDataList[i] = item;
                    break;
                }
            }

            if (contains == false && actualDataList[i].eAction != GestureActionType.NONE)
            {
                changed = true;
                actualDataList[i].eAction = GestureActionType.NONE;
            }
        }
        // The profile is written only when the merge actually changed something.
        if (changed)
        {
            m_GestureControlListProf.Set(actualDataList);
        }
        // should notify regardless
        m_FeatureService.Refresh(itemHIDList);
    }

    public bool OnHIDOpened()
    {
        m_GetService.Enable();
        m_SetService.Enable();
        return true;
    }
    public void OnHIDClosed()
    {
        m_GetService.Disable();
        m_SetService.Disable();
    }
    protected void OnHIDV1GestureSetChanged(in byte value)
    {
        // Only the value 0x01 leads to a Refresh; any other value is ignored.
        if (value == 0x01)
        {
            // ignore when profile changed
            if (m_bProfileChanged == false)
            {
                Refresh();
            }
        }
    }
    private void OnProfileGestureControlListChanged(in GESTURE_CONTROL_ITEM[] itemList)
    {
        // While this is true, OnHIDV1GestureSetChanged skips Refresh. A single Refresh then
        // follows all the writes.
        m_bProfileChanged = true;
        foreach (GESTURE_CONTROL_ITEM item in itemList)
        {
            SetGestureControlItemToDevice(item);
        }
        m_bProfileChanged = false;

        Refresh();
    }
    /// <summary>
    /// The item goes to the device first. The profile list is updated only if it holds that control
    /// with a different value. A control missing from the list is written to the device but not
    /// stored.
    /// </summary>
    public void OnIPCGestureControlChanged(GESTURE_CONTROL_ITEM item)
    {
        SetGestureControlItemToDevice(item);

        GESTURE_CONTROL_ITEM[] actualDataList =
            (GESTURE_CONTROL_ITEM[])m_GestureControlListProf.Get().Clone();
        // update
        for (int i = 0; i < actualDataList.Length; i++)
        {
            if (actualDataList[i].eControl == item.eControl)
            {
                if (actualDataList[i].Equals(item))
                {
                    break;
                }

                actualDataList[i] = item;
                m_GestureControlListProf.Set(actualDataList);
                break;
            }
        }
    }
    /// <summary>
    /// If conversion fails, the error is logged and nothing is sent to the device.
    /// </summary>
    private void SetGestureControlItemToDevice(in GESTURE_CONTROL_ITEM item)
    {
        (bool result, HIDV1GestureControlType control, byte action)
            = HIDV1GestureConvert.ToHIDControlItem(item);
        if (result == false)
        {
            QEDebug.Log.Error($"HID1 SetGestureControlItem error, eControl:{item.eControl}, eAction:{item.eAction}");
            return;
        }

        HIDV1_GESTURE_CONTROL_ITEM hidItem = new();
        hidItem.eConrol = control;
        hidItem.action = action;

        m_SetService.Set(hidItem);
    }

    private bool m_bProfileChanged = false;
    private IProfile? m_Profile = null;
    private MessageOwner? m_MessageOwner = null;
    private ServiceIPC? m_ServiceIPC = null;
    private HIDV1Device? m_HIDDevice = null;
    private int m_HIDLength = 0;
    private readonly GESTURE_CONTROL_ITEM[] m_DefaultValue;
    protected GestureControlFeatureService m_FeatureService = null;
    private readonly GestureControlListProf m_GestureControlListProf;
    private THIDGetService m_GetService;
    private THIDSetService m_SetService;
}

/// <summary>
/// Binds the template to the HIDV1 gesture-control get and set properties and services.
/// </summary>
public class HIDV1GestureControlFeature : HIDV1GestureControlFeatureTemplate
<
    HIDV1GestureControlGetProp,
    HIDV1GestureControlGetProp.Service,
    HIDV1GestureControlSetProp,
    HIDV1GestureControlSetProp.Service
>
{
    public HIDV1GestureControlFeature(IProfile profile, MessageOwner messageOwner,
                                               ServiceIPC serviceIPC, HIDV1Device device,
                                               in GESTURE_CONTROL_ITEM[] defaultValue,
                                               int hidLength = 0
        ) : base(profile, messageOwner, serviceIPC, device, defaultValue, hidLength)
    {
    }
}
