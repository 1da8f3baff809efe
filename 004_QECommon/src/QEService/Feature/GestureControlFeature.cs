/*
 * Converts gesture settings between the service's GestureControlType/GestureActionType pairs and
 * the byte encodings used by two HID protocol generations, and wraps HIDV3 device properties as
 * gesture control services. HIDV1GestureConvert maps controls and actions both ways, with the
 * action byte read differently depending on whether its control is a dial or a button.
 * HIDV3GestureConvert maps actions by name and packs the base-station sequential feature as four
 * action/active byte pairs. The two service classes register an HIDV3 property service, turn the
 * values it reports into GESTURE_CONTROL_ITEM for the input callback, and turn SetAction calls
 * back into HID values; the unmanaged one also writes changes into the shared
 * GestureControlListProf. Every converter returns a success flag first, and callers must check it
 * before trusting the second value.
 */
using System;
using System.Collections.Generic;
using QECommon;
namespace QEService.Feature;

/// <summary>
/// Stateless helpers for the HIDV1 protocol, where each control is sent with a one-byte action.
/// </summary>
internal class HIDV1GestureConvert
{

    public static (bool, HIDV1GestureControlType) ToHIDControl(GestureControlType eControl)
    {
        // Placeholder returned together with false for controls that have no HIDV1 equivalent, so
        // Item2 is only meaningful when Item1 is true.
        HIDV1GestureControlType eHIDControl = HIDV1GestureControlType.MUTE_BUTTON_SHORT_PRESS;
        bool bResult = true;
        switch (eControl)
        {
            case GestureControlType.DIAL_1:
                eHIDControl = HIDV1GestureControlType.GAME_CHAT_BALANCE_DIAL;
                break;
            case GestureControlType.DIAL_2:
                eHIDControl = HIDV1GestureControlType.VOLUME_DIAL;
                break;
            case GestureControlType.BUTTON_LONG_PRESS:
                eHIDControl = HIDV1GestureControlType.MUTE_BUTTON_LONG_PRESS;
                break;
            case GestureControlType.BUTTON_SHORT_PRESS:
                eHIDControl = HIDV1GestureControlType.MUTE_BUTTON_SHORT_PRESS;
                break;
            default:
                bResult = false;
                break;
        }
        return (bResult, eHIDControl);
    }

    /// <summary>
    /// The byte is only meaningful together with its control: 1 stands for game/chat balance on a
    /// dial but for microphone on a button, and 2 for volume on a dial but ambient LED on a button,
    /// which is why HIDToAction needs the control to decode it.
    /// </summary>
    public static (bool, byte) ToHIDAction(GestureActionType eAction)
    {
        byte action = 0;
        bool bResult = true;
        switch (eAction)
        {
            case GestureActionType.NONE:
                action = 0;
                break;
            case GestureActionType.DIAL_GAME_CHAT_BALANCE:
                action = 1;
                break;
            case GestureActionType.DIAL_VOLUME:
                action = 2;
                break;
            case GestureActionType.BUTTON_MICROPHONE:
                action = 1;
                break;
            case GestureActionType.BUTTON_AMBIENT_LED:
                action = 2;
                break;
            default:
                bResult = false;
                break;
        }
        return (bResult, action);
    }

    /// <summary>
    /// Item1 is true only when both halves convert; for example DIAL_2 with DIAL_VOLUME gives
    /// (true, VOLUME_DIAL, 2).
    /// </summary>
    public static (bool, HIDV1GestureControlType, byte) ToHIDControlItem(GESTURE_CONTROL_ITEM item)
    {
        var control = ToHIDControl(item.eControl);
        var action = ToHIDAction(item.eAction);
        return (control.Item1 && action.Item1, control.Item2, action.Item2);
    }

    /// <summary>
    /// Inverse of ToHIDControl; unknown HID controls yield UNDEFINE with false.
    /// </summary>
    public static (bool, GestureControlType) HIDControlToControl(HIDV1GestureControlType hidControl)
    {
        GestureControlType eControl = GestureControlType.UNDEFINE;
        bool bResult = true;
        switch (hidControl)
        {
            case HIDV1GestureControlType.GAME_CHAT_BALANCE_DIAL:
                eControl = GestureControlType.DIAL_1;
                break;
            case HIDV1GestureControlType.VOLUME_DIAL:
                eControl = GestureControlType.DIAL_2;
                break;
            case HIDV1GestureControlType.MUTE_BUTTON_LONG_PRESS:
                eControl = GestureControlType.BUTTON_LONG_PRESS;
                break;
            case HIDV1GestureControlType.MUTE_BUTTON_SHORT_PRESS:
                eControl = GestureControlType.BUTTON_SHORT_PRESS;
                break;
            default:
                bResult = false;
                break;
        }
        return (bResult, eControl);
    }

    /// <summary>
    /// The control decides which enum the byte is read through: the two dials use
    /// HIDV1GestureDialAction and the two mute-button presses use HIDV1GestureButtonAction.
    /// </summary>
    public static (bool, GestureActionType) HIDToAction(HIDV1GestureControlType hidControl, byte action)
    {
        bool bResult = true;
        GestureActionType eAction = GestureActionType.NONE;
        if (hidControl == HIDV1GestureControlType.GAME_CHAT_BALANCE_DIAL ||
            hidControl == HIDV1GestureControlType.VOLUME_DIAL)
        {
            switch ((HIDV1GestureDialAction)action)
            {
                case HIDV1GestureDialAction.NONE:
                    eAction = GestureActionType.NONE;
                    break;
                case HIDV1GestureDialAction.GAME_CHAT_BALANCE_CONTROL:
                    eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE;
                    break;
                case HIDV1GestureDialAction.VOLUME_CONTROL:
                    eAction = GestureActionType.DIAL_VOLUME;
                    break;
                default:
                    bResult = false;
                    break;
            }
        }
        else if (hidControl == HIDV1GestureControlType.MUTE_BUTTON_LONG_PRESS ||
            hidControl == HIDV1GestureControlType.MUTE_BUTTON_SHORT_PRESS)
        {
            switch ((HIDV1GestureButtonAction)action)
            {
                case HIDV1GestureButtonAction.NONE:
                    eAction = GestureActionType.NONE;
                    break;
                case HIDV1GestureButtonAction.AMBIENT_LED_CONTROL:
                    eAction = GestureActionType.BUTTON_AMBIENT_LED;
                    break;
                case HIDV1GestureButtonAction.MICROPHONE_CONTROL:
                    eAction = GestureActionType.BUTTON_MICROPHONE;
                    break;
                default:
                    bResult = false;
                    break;
            }
        }
        else
        {
            // Any other control cannot be decoded, so the action stays NONE and the result is
            // false.
            bResult = false;
        }
        return (bResult, eAction);
    }

    /// <summary>
    /// On failure the error is logged and a default item is returned with false, so callers must
    /// not use it.
    /// </summary>
    public static (bool, GESTURE_CONTROL_ITEM) HIDToItem(HIDV1GestureControlType hidControl, byte action)
    {
        var item = new GESTURE_CONTROL_ITEM();
        var control = HIDControlToControl(hidControl);
        var act = HIDToAction(hidControl, action);
        if (!control.Item1 || !act.Item1)
        {
            QEDebug.Log.Error($"HIDToItem error, hidControl:{hidControl}, eAction:{action}");
            return (false, item);
        }

        item.eControl = control.Item2;
        item.eAction = act.Item2;

        return (true, item);
    }

    /// <summary>
    /// Decodes every control/action pair reported by the device; pairs that fail conversion are
    /// dropped, so the array can be shorter than the dictionary, follows its key enumeration order,
    /// and is empty when the dictionary is empty.
    /// </summary>
    public static GESTURE_CONTROL_ITEM[] HIDToControlData(HIDV1_GESTURE_CONTROL_DATA hidData)
    {
        List<GESTURE_CONTROL_ITEM> items = new List<GESTURE_CONTROL_ITEM>();
        var controlActions = hidData.GetData();
        foreach (var key in controlActions.Keys)
        {
            var item = HIDToItem(key, controlActions[key]);
            if (item.Item1)
            {
                items.Add(item.Item2);
            }
        }
        return items.ToArray();
    }

}

/// <summary>
/// Stateless helpers for the HIDV3 protocol, where actions map by name and the sequential feature
/// carries extra raw bytes.
/// </summary>
internal class HIDV3GestureConvert
{
    /// <summary>
    /// Unknown actions log an error and return NONE with false.
    /// </summary>
    public static (bool, HIDV3GestureActionType) ToHIDAction(GestureActionType eAction)
    {
        HIDV3GestureActionType eHIDAction = HIDV3GestureActionType.NONE;
        bool bResult = true;
        switch (eAction)
        {
            case GestureActionType.NONE:
                eHIDAction = HIDV3GestureActionType.NONE;
                break;
            case GestureActionType.DIAL_GAME_CHAT_BALANCE:
                eHIDAction = HIDV3GestureActionType.DIAL_GAME_CHAT_BALANCE;
                break;
            case GestureActionType.DIAL_VOLUME:
                eHIDAction = HIDV3GestureActionType.DIAL_VOLUME;
                break;
            case GestureActionType.DIAL_MIC_VOLUME:
                eHIDAction = HIDV3GestureActionType.DIAL_MIC_VOLUME;
                break;
            case GestureActionType.BUTTON_MICROPHONE:
                eHIDAction = HIDV3GestureActionType.BUTTON_MICROPHONE;
                break;
            case GestureActionType.BUTTON_AMBIENT_LED:
                eHIDAction = HIDV3GestureActionType.BUTTON_AMBIENT_LED;
                break;
            case GestureActionType.BUTTON_MACRO:
                eHIDAction = HIDV3GestureActionType.BUTTON_MACRO;
                break;
            case GestureActionType.BUTTON_ANC_AA_OFF:
                eHIDAction = HIDV3GestureActionType.BUTTON_ANC_AA_OFF;
                break;
            case GestureActionType.BUTTON_AA_OFF:
                eHIDAction = HIDV3GestureActionType.BUTTON_AA_OFF;
                break;
            case GestureActionType.BUTTON_ANC_OFF:
                eHIDAction = HIDV3GestureActionType.BUTTON_ANC_OFF;
                break;
            case GestureActionType.BUTTON_RECENTER:
                eHIDAction = HIDV3GestureActionType.BUTTON_RECENTER;
                break;
            case GestureActionType.BUTTON_SEQUENTIAL_FEATURES:
                eHIDAction = HIDV3GestureActionType.BUTTON_SEQUENTIAL_FEATURES;
                break;
            case GestureActionType.BUTTON_SPATIAL_SOUND:
                eHIDAction = HIDV3GestureActionType.BUTTON_SPATIAL_SOUND;
                break;
            case GestureActionType.DIAL_EQ_PRESERT_SELECTION:
                eHIDAction = HIDV3GestureActionType.DIAL_EQ_PRESERT_SELECTION;
                break;
            case GestureActionType.DIAL_CHANGE_SIDETONE:
                eHIDAction = HIDV3GestureActionType.DIAL_CHANGE_SIDETONE;
                break;
            case GestureActionType.DIAL_CHANGE_VOICE_EFFECT:
                eHIDAction = HIDV3GestureActionType.DIAL_CHANGE_VOICE_EFFECT;
                break;
            default:
                bResult = false;
                QEDebug.Log.Error($"HidActionToAction error, undefine hidaction:{eHIDAction}");
                break;
        }
        return (bResult, eHIDAction);
    }

    /// <summary>
    /// Only BASE_STATION_SEQUENTIAL_FEATURE has a raw-data encoding; any other control returns
    /// false with empty raw data.
    /// </summary>
    public static (bool, HIDV3_FEATURE_RAW_DATA) ToHIDRawData(GestureControlType control, GESTURE_CONTROL_ACTION_RAW_DATA rawData)
    {
        var featData = (false, new HIDV3_FEATURE_RAW_DATA());
        if (control == GestureControlType.BASE_STATION_SEQUENTIAL_FEATURE)
        {
            featData = ToHIDSequentialRawData(rawData);
        }
        return featData;
    }
    /// <summary>
    /// Inverse of ToHIDAction; unknown HID actions log and return NONE with false.
    /// </summary>
    public static (bool, GestureActionType) HIDToAction(HIDV3GestureActionType eHidAction)
    {
        bool bResult = true;
        GestureActionType eAction = GestureActionType.NONE;
        switch (eHidAction)
        {
            case HIDV3GestureActionType.NONE:
                eAction = GestureActionType.NONE;
                break;
            case HIDV3GestureActionType.DIAL_GAME_CHAT_BALANCE:
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE;
                break;
            case HIDV3GestureActionType.DIAL_VOLUME:
                eAction = GestureActionType.DIAL_VOLUME;
                break;
            case HIDV3GestureActionType.DIAL_MIC_VOLUME:
                eAction = GestureActionType.DIAL_MIC_VOLUME;
                break;
            case HIDV3GestureActionType.BUTTON_MICROPHONE:
                eAction = GestureActionType.BUTTON_MICROPHONE;
                break;
            case HIDV3GestureActionType.BUTTON_AMBIENT_LED:
                eAction = GestureActionType.BUTTON_AMBIENT_LED;
                break;
            case HIDV3GestureActionType.BUTTON_MACRO:
                eAction = GestureActionType.BUTTON_MACRO;
                break;
            case HIDV3GestureActionType.BUTTON_ANC_AA_OFF:
                eAction = GestureActionType.BUTTON_ANC_AA_OFF;
                break;
            case HIDV3GestureActionType.BUTTON_ANC_OFF:
                eAction = GestureActionType.BUTTON_ANC_OFF;
                break;
            case HIDV3GestureActionType.BUTTON_AA_OFF:
                eAction = GestureActionType.BUTTON_AA_OFF;
                break;
            case HIDV3GestureActionType.BUTTON_RECENTER:
                eAction = GestureActionType.BUTTON_RECENTER;
                break;
            case HIDV3GestureActionType.BUTTON_SEQUENTIAL_FEATURES:
                eAction = GestureActionType.BUTTON_SEQUENTIAL_FEATURES;
                break;
            case HIDV3GestureActionType.BUTTON_SPATIAL_SOUND:
                eAction = GestureActionType.BUTTON_SPATIAL_SOUND;
                break;
            case HIDV3GestureActionType.DIAL_EQ_PRESERT_SELECTION:
                eAction = GestureActionType.DIAL_EQ_PRESERT_SELECTION;
                break;
            case HIDV3GestureActionType.DIAL_CHANGE_SIDETONE:
                eAction = GestureActionType.DIAL_CHANGE_SIDETONE;
                break;
            case HIDV3GestureActionType.DIAL_CHANGE_VOICE_EFFECT:
                eAction = GestureActionType.DIAL_CHANGE_VOICE_EFFECT;
                break;
            default:
                QEDebug.Log.Error($"HidActionToAction error, undefine hidaction:{eHidAction}");
                bResult = false;
                break;
        }
        return (bResult, eAction);
    }
    public static (bool, GESTURE_CONTROL_ITEM) HIDToControlItem(
        GestureControlType control,
        QECommon.HIDV3GestureActionType eHidAction,
        HIDV3_FEATURE_RAW_DATA? pData = null
    )
    {
        // The item always carries the requested control, and its action stays NONE unless every
        // conversion below succeeds.
        GESTURE_CONTROL_ITEM item = new GESTURE_CONTROL_ITEM() { eControl = control, eAction = GestureActionType.NONE };
        (var ret, var action) = HIDToAction(eHidAction);
        // With pData the item gets its action only when the raw data also decodes; without pData
        // the action alone decides. The managed service passes NONE plus raw data, the unmanaged
        // service passes only the action byte.
        if (ret)
        {
            if (pData != null && pData.HasValue)
            {
                (var ok, var hidRawData) = HIDToActionRWData(control, pData.Value);
                // A raw-data failure turns the whole result false even though the action itself
                // converted.
                ret &= ok;
                if (ok)
                {
                    item.eAction = action;
                    item.actionRawData = hidRawData;
                }
                else
                {
                    QEDebug.Log.Error($"HIDToActionRWData error, eControl:{control}, hidAction:{eHidAction}");
                }
            }
            else
            {
                item.eAction = action;
            }
        }
        else
        {
            QEDebug.Log.Error($"HIDToControlItem error, eControl:{control}, hidAction:{eHidAction}");
        }
        return (ret, item);
    }
    /// <summary>
    /// Raw data is only defined for the sequential feature; other controls trip the Verify and
    /// return false with empty data.
    /// </summary>
    public static (bool, GESTURE_CONTROL_ACTION_RAW_DATA) HIDToActionRWData(GestureControlType eControl, HIDV3_FEATURE_RAW_DATA hidData)
    {
        (bool, GESTURE_CONTROL_ACTION_RAW_DATA) result = (false, new GESTURE_CONTROL_ACTION_RAW_DATA());
        if (eControl == GestureControlType.BASE_STATION_SEQUENTIAL_FEATURE)
        {
            result = HIDToBaseStationSequentialData(hidData);
        }
        else
        {
            QEDebug.QE.Verify(false, $"HidToActionRWData error, eControl:{eControl}");
        }
        return result;
    }
    /// <summary>
    /// Decodes 8 bytes as four pairs: the even byte is a HID action and the odd byte an active flag
    /// that must be 0 or 1.
    /// </summary>
    public static (bool, GESTURE_CONTROL_ACTION_RAW_DATA) HIDToBaseStationSequentialData(HIDV3_FEATURE_RAW_DATA hidData)
    {
        // Fixed four-entry fallback returned whenever decoding fails; only its action slots are
        // set here.
        GESTURE_CONTROL_ACTION_RAW_DATA failData = new GESTURE_CONTROL_ACTION_RAW_DATA();
        failData.DataCount = 4;
        failData.rawData[0] = 2;
        failData.rawData[2] = 1;
        failData.rawData[4] = 3;
        failData.rawData[6] = 4;
        bool bResult = false;
        // Fewer than four full pairs cannot be decoded, so the fallback is returned at once.
        if (hidData.Length < 8)
        {
            QEDebug.Log.Error($"HIDToBaseStationSequentialData error");
            return (bResult, failData);
        }

        GESTURE_CONTROL_ACTION_RAW_DATA data = new GESTURE_CONTROL_ACTION_RAW_DATA();
        // Each pair must name one of the four dial actions; the first bad pair stops the loop,
        // leaving DataCount below 4. For example DIAL_VOLUME/1, DIAL_MIC_VOLUME/0, BUTTON_MACRO/1
        // stops at i = 2 with DataCount 2, so the fallback is returned.
        for (int i = 0; i < 4; i++)
        {
            var eHidAction = (HIDV3GestureActionType)hidData.Data[i * 2];
            var active = hidData.Data[i * 2 + 1];
            if ((eHidAction != HIDV3GestureActionType.DIAL_VOLUME &&
                eHidAction != HIDV3GestureActionType.DIAL_GAME_CHAT_BALANCE &&
                eHidAction != HIDV3GestureActionType.DIAL_EQ_PRESERT_SELECTION &&
                eHidAction != HIDV3GestureActionType.DIAL_MIC_VOLUME) ||
                active > 1)
            {
                QEDebug.Log.Error($"HIDToBaseStationSequentialData error, hidAction:{eHidAction}, hidActive:{active}");
                break;
            }
            var action = HIDToAction(eHidAction);
            if (action.Item1 == false)
            {
                QEDebug.Log.Error($"HIDToBaseStationSequentialData error, hidAction:{eHidAction}, hidActive:{active}");
                break;
            }
            data.DataCount++;
            // Stores the service-side GestureActionType as a byte, not the HID value;
            // ToHIDSequentialRawData converts it back.
            data.rawData[i * 2] = (byte)action.Item2;
            data.rawData[i * 2 + 1] = active;
        }
        // Success requires all four pairs; a partly filled result is never returned.
        bResult = data.DataCount == 4;

        return (bResult, bResult ? data : failData);
    }
    /// <summary>
    /// Inverse of HIDToBaseStationSequentialData: requires exactly four entries and the same
    /// dial-only, 0-or-1 rules, and returns default, that is false with an empty value, on the
    /// first violation instead of a partial buffer.
    /// </summary>
    public static (bool, HIDV3_FEATURE_RAW_DATA) ToHIDSequentialRawData(GESTURE_CONTROL_ACTION_RAW_DATA data)
    {
        if (data.DataCount != 4)
        {
            return default;
        }
        // Four action/active pairs, two bytes each.
        byte[] rawData = new byte[8];
        for (int i = 0; i < 4; i++)
        {
            var action = (GestureActionType)data.rawData[i * 2];
            var active = data.rawData[i * 2 + 1];
            if ((action != GestureActionType.DIAL_VOLUME &&
                action != GestureActionType.DIAL_GAME_CHAT_BALANCE &&
                action != GestureActionType.DIAL_EQ_PRESERT_SELECTION &&
                action != GestureActionType.DIAL_MIC_VOLUME) ||
                active > 1)
            {
                QEDebug.Log.Error($"ToHIDSequentialRawData error, action:{action}, active:{active}");
                return default;
            }
            var hidAction = ToHIDAction(action);
            if (hidAction.Item1 == false)
            {
                QEDebug.Log.Error($"ToHIDSequentialRawData error, action:{action}, active:{active}");
                return default;
            }
            rawData[i * 2] = (byte)hidAction.Item2;
            rawData[i * 2 + 1] = active;
        }
        return (true, new HIDV3_FEATURE_RAW_DATA(rawData));
    }
}
/// <summary>
/// 输出是 1 字节的结构体即 uint8，
/// </summary>
internal class HIDV3GestureControlUnmanagedService<
    THIDProp, TTHIDPropSevice> : IHIDV3GestureControlService
    where TTHIDPropSevice : HIDV3DevInfoRWNUnmanaged<byte, THIDProp>.BaseService, new()
{
    /// <summary>
    /// Property service whose value is a single byte holding an HIDV3 action.
    /// </summary>
    private readonly TTHIDPropSevice m_Service = new TTHIDPropSevice();
    /// <summary>
    /// Set by Register; SetAction and OnInputValue Verify it is non-null, so Register must come
    /// first.
    /// </summary>
    private GestureControlListProf? m_pServiceProf;
    /// <summary>
    /// The one control this instance reads and writes, fixed at construction.
    /// </summary>
    private GestureControlType m_eControl;
    private Action<GESTURE_CONTROL_ITEM>? m_pInputAction;
    public HIDV3GestureControlUnmanagedService(GestureControlType eControl)
    {
        m_eControl = eControl;
    }
    /// <summary>
    /// Callback and profile are stored before m_Service.Register so they are in place by the time
    /// OnInputValue can be called.
    /// </summary>
    public void Register(ServiceIPC serviceIPC, HIDV3Device device,
        GestureControlListProf gestureControlListProf,
        UInt16 identifier, Action<GESTURE_CONTROL_ITEM> inputAction)
    {
        m_pInputAction = inputAction;
        m_pServiceProf = gestureControlListProf;
        m_Service.Register(serviceIPC, device,
            identifier: identifier, inputResponse: OnInputValue);
    }
    public void Unregister(ServiceIPC serviceIPC, HIDV3Device device)
    {
        m_Service.Unregister(serviceIPC, device);
        // Only the callback is cleared; the profile reference is kept.
        m_pInputAction = null;
    }
    public void Enable()
    {
        m_Service.Enable();
    }
    public void Disable() { m_Service.Disable(); }
    public void Refresh()
    {
        m_Service.Refresh();
    }
    public GESTURE_CONTROL_ITEM GetItem()
    {
        // A byte that does not convert is not reported here; the caller receives the item with
        // action NONE.
        return HIDV3GestureConvert.HIDToControlItem(m_eControl, (HIDV3GestureActionType)m_Service.Get()).Item2;

    }
    /// <summary>
    /// Writes the action byte to the device and then records the action and rawData in the profile;
    /// rawData never reaches the device here.
    /// </summary>
    public void SetAction(GestureActionType eAction, GESTURE_CONTROL_ACTION_RAW_DATA rawData)
    {
        var eAct = HIDV3GestureConvert.ToHIDAction(eAction);
        // Unknown actions and values already equal to the device's are skipped, and the profile is
        // then left as it is.
        if (!eAct.Item1 || (byte)eAct.Item2 == m_Service.Get())
        {
            return;
        }
        byte hidAction = (byte)eAct.Item2;
        ((HIDV3DevInfoRWNUnmanaged<byte, THIDProp>.BaseService)m_Service).Set(in hidAction);
        QEDebug.QE.Verify(m_pServiceProf != null);
        // Changes a cloned array and sets it back rather than editing the array Get returned; only
        // the first item for this control is updated, and if none matches the profile is set with
        // an unchanged copy.
        var items = m_pServiceProf.Get().Clone() as GESTURE_CONTROL_ITEM[];
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].eControl == m_eControl)
                {
                    items[i].eAction = eAction;
                    items[i].actionRawData = rawData;
                    break;
                }
            }
            m_pServiceProf.Set(in items);
        }
    }
    /// <summary>
    /// Device reports that do not convert are dropped, so neither the callback nor the profile sees
    /// them.
    /// </summary>
    protected void OnInputValue(in byte value)
    {
        var item = HIDV3GestureConvert.HIDToControlItem(m_eControl, (HIDV3GestureActionType)value);
        if (!item.Item1)
        {
            return;
        }
        // The callback runs before the profile is updated.
        m_pInputAction?.Invoke(item.Item2);

        QEDebug.QE.Verify(m_pServiceProf != null);
        var items = m_pServiceProf.Get().Clone() as GESTURE_CONTROL_ITEM[];
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                // Replaces the first entry for this control with the decoded item, action and raw
                // data included.
                if (items[i].eControl == item.Item2.eControl)
                {
                    items[i] = item.Item2;
                    break;
                }
            }
            m_pServiceProf.Set(in  items);
        }
    }
}
/// <summary>
/// 输出是多字节的结构体，通常大于 4 字节的结构体
/// </summary>
internal class HIDV3GestureControlManagedService<
    THIDProp, TTHIDPropSevice> : IHIDV3GestureControlService
    where TTHIDPropSevice : HIDV3DevInfoRWNManaged<HIDV3_FEATURE_RAW_DATA, THIDProp>.BaseService, new()
{
    /// <summary>
    /// Property service whose value is a multi-byte HIDV3_FEATURE_RAW_DATA.
    /// </summary>
    private TTHIDPropSevice m_Service = new TTHIDPropSevice();
    private GestureControlType m_eControl;
    /// <summary>
    /// Passed to the property service at Register as its default value.
    /// </summary>
    private HIDV3_FEATURE_RAW_DATA m_defaulteRawData;
    private Action<GESTURE_CONTROL_ITEM>? m_pInputAction;
    public HIDV3GestureControlManagedService(GestureControlType eControl, HIDV3_FEATURE_RAW_DATA defaultData)
    {
        m_eControl = eControl;
        m_defaulteRawData = defaultData;
    }
    public void Register(ServiceIPC serviceIPC,
        HIDV3Device device, GestureControlListProf gestureControlListProf, ushort identifier,
        Action<GESTURE_CONTROL_ITEM> inputAction)
    {
        m_pInputAction = inputAction;
        m_Service.Register(serviceIPC, device,
            defaultValue: m_defaulteRawData,
            identifier: (UInt16)identifier, inputResponse: OnInputValue);
    }
    public void Unregister(ServiceIPC serviceIPC, HIDV3Device device)
    {
        m_Service.Unregister(serviceIPC, device);
    }
    public void Enable()
    {
        m_Service.Enable();
    }
    public void Disable()
    {
        m_Service.Disable();
    }
    public void Refresh()
    {
        m_Service.Refresh();
    }
    public GESTURE_CONTROL_ITEM GetItem()
    {
        // The action passed in is always NONE, so the returned item carries only the control and
        // any decoded raw data.
        return HIDV3GestureConvert.HIDToControlItem(m_eControl, HIDV3GestureActionType.NONE, m_Service.Get()).Item2;
    }
    /// <summary>
    /// eAction is not used; only rawData is encoded and written, and an encoding failure skips the
    /// write without changing the profile.
    /// </summary>
    public void SetAction(GestureActionType eAction, GESTURE_CONTROL_ACTION_RAW_DATA rawData)
    {
        (bool, HIDV3_FEATURE_RAW_DATA) rawHidData = HIDV3GestureConvert.ToHIDRawData(m_eControl, rawData);
        if (rawHidData.Item1 == false)
        {
            return;
        }
        m_Service.Set(in rawHidData.Item2);
    }
    protected void OnInputValue(in HIDV3_FEATURE_RAW_DATA value)
    {
        // Decodes the report the same way as GetItem and forwards it; this class does not update
        // GestureControlListProf.
        var item = HIDV3GestureConvert.HIDToControlItem(m_eControl, HIDV3GestureActionType.NONE, value);
        m_pInputAction?.Invoke(item.Item2);
    }
}
