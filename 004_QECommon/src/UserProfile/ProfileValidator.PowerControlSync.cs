#define QE_DEBUG_L1

namespace UserProfile
{
    using System;
    using System.Linq;
    using QECommon;
    using QEService;
    using FeatureRoute;
    internal partial class ProfileValidator
    {
        public static void SyncHidV3AutoPowerOff(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "HIDV3AutoPowerOffProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("HIDV3AutoPowerOffProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }
            if (!TryDeserializeOrCast(localPropertys.Value, out HIDV3_AUTO_POWER_OFF value))
            {
                QEDebug.Log.Warning("HIDV3AutoPowerOffProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }
            
            customSettings.PowerStatus ??= new();
            var remoteSetting = customSettings.PowerStatus.AutoPowerOff ??= new();
            if (remoteSetting.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value = new(customSettings.PowerStatus.AutoPowerOff.Value != 0, (ushort)(customSettings.PowerStatus.AutoPowerOff.Value * 60));
                localPropertys.LastTimestamp = customSettings.PowerStatus.AutoPowerOff.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, raw=0x{value.Info:X4} value=({value.IsEnable()}:{value.Seconds()})");
            }
            else
            {
                remoteSetting.SetLastUpdateTime(localPropertys.LastTimestamp);
                remoteSetting.Value = value.IsEnable() ? Convert.ToInt32(value.Seconds() / 60) : 0;
                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, raw=0x{value.Info:X4} value=({value.IsEnable()}:{value.Seconds()})");
            }
        }

        public static void SyncAutoPowerOff(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "AutoPowerOffProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("AutoPowerOffProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out byte value))
            {
                QEDebug.Log.Warning("AutoPowerOffProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.PowerStatus ??= new();
            var autoPowerOff = customSettings.PowerStatus.AutoPowerOff ??= new();
            if (autoPowerOff.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value = (byte)(autoPowerOff.Value / 5);
                localPropertys.LastTimestamp = autoPowerOff.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, value={value}");
            }
            else
            {
                autoPowerOff.SetLastUpdateTime(localPropertys.LastTimestamp);
                autoPowerOff.Value = (value * 5);
                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, value={value}");
            }
        }

        public static void SyncHidV2AutoOff(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "HIDV2AutoOffProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("HIDV2AutoOffProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out HIDV2_AUTO_OFF value))
            {
                QEDebug.Log.Warning("HIDV2AutoOffProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.PowerStatus ??= new();
            var autoPowerOff = customSettings.PowerStatus.AutoPowerOff ??= new();
            if (autoPowerOff.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value.TimeDuration = Convert.ToByte(autoPowerOff.Value);
                localPropertys.LastTimestamp = autoPowerOff.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, value={value.TimeDuration}");
            }
            else
            {
                autoPowerOff.SetLastUpdateTime(localPropertys.LastTimestamp);
                autoPowerOff.Value = Convert.ToInt32(value.TimeDuration);
                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, value={value.TimeDuration}");
            }
        }

        public static void SyncGesture(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "GestureProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("GestureProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out GESTURE_CONTROL_ITEM[] value))
            {
                QEDebug.Log.Warning("GestureProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.GestureInfos ??= new();
            var remoteSetting = customSettings.GestureInfos.Settings ??= new();
            remoteSetting.Value ??= Array.Empty<DeviceCustomSetting.GestureInfo.Setting.Info>();

            var hasRemoteSetting = remoteSetting.Value.Length > 0;
            if (remoteSetting.LastUpdateTime > localPropertys.LastTimestamp && hasRemoteSetting)
            {
                var len = remoteSetting.Value.Length;
                GESTURE_CONTROL_ITEM[] cnotrolItems = new GESTURE_CONTROL_ITEM[len];

                for (int i = 0; i < len; i++)
                {
                    var item = remoteSetting.Value[i];
                    GESTURE_CONTROL_ITEM newItem = new GESTURE_CONTROL_ITEM { eControl = GetstureConvert((RemoteGestureAction)item.Action) };

                    var single = value.ToList().Where(data => data.eControl == newItem.eControl).ToArray();

                    GestureActionType actionType = GestureActionType.NONE;
                    if (single.Length > 0)
                    {
                        actionType = single[0].eAction;
                    }
                    newItem.eAction = GetstureConvert((RemoteGestureEffect)item.Effect, actionType);
                    cnotrolItems[i] = newItem;
                }

                localPropertys.LastTimestamp = remoteSetting.LastUpdateTime;
                localPropertys.Value = cnotrolItems;
#if QE_DEBUG_L1
                QEDebug.Log.Info($"{TAG}, update local device setting, value count={len}");
#endif
            }
            else
            {
                var len = value.Length;
                DeviceCustomSetting.GestureInfo.Setting.Info[] settingInfos = new DeviceCustomSetting.GestureInfo.Setting.Info[len];
                for (int i = 0; i < len; i++)
                {
                    GESTURE_CONTROL_ITEM item = value[i];
                    settingInfos[i] = new DeviceCustomSetting.GestureInfo.Setting.Info()
                    {
                        Action = (int)GetstureConvert(item.eControl),
                        Effect = (int)GetstureConvert(item.eAction)
                    };
                }

                remoteSetting.SetLastUpdateTime(localPropertys.LastTimestamp);
                remoteSetting.Value = settingInfos;
                localPropertys.Name = String.Empty;
#if QE_DEBUG_L1
                QEDebug.Log.Info($"{TAG}, update remote device setting, value count={len}");
#endif
            }
        }

        public static void SyncBSControlMode(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "BSControlModeProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("BSControlModeProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out CONTROL_MODE value))
            {
                QEDebug.Log.Warning("BSControlModeProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.BSControlInfos ??= new();
            var bsControlMode = customSettings.BSControlInfos.BSControlMode ??= new();
            if (bsControlMode.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value.Mode = (FeatureRoute.FRBSControlFeature.BSControlMode)(uint)bsControlMode.Value;
                localPropertys.LastTimestamp = bsControlMode.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, value={value}");
            }
            else
            {
                bsControlMode.SetLastUpdateTime(localPropertys.LastTimestamp);
                bsControlMode.Value = Convert.ToInt32(value.Mode);
                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, value={value}");
            }
        }

        public static void SyncBSClassicPress(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "BSClassicPressProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("BSClassicPressProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out CLASSIC_ITEM_CONFIG value))
            {
                QEDebug.Log.Warning("BSClassicPressProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.BSControlInfos ??= new();
            var bsControlPress = customSettings.BSControlInfos.BSControlPress ??= new();
            bsControlPress.Value ??= new();
            if (bsControlPress.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value.Enable = Convert.ToByte(bsControlPress.Value.Enable);
                value.Feature.ProviderType = (FeatureRoute.FRBSControlFeature.BSControlProviderType)(uint)bsControlPress.Value.FeatureInfo.ProviderType;
                value.Feature.FeatureID = (FeatureRoute.FRBSControlFeature.BSControlFeature)(uint)bsControlPress.Value.FeatureInfo.FeatureID;
                value.Feature.Content = new QECommon.MACRO_ITEM()
                {
                    Type = bsControlPress.Value.FeatureInfo.Content.Type,
                    DisplayName = bsControlPress.Value.FeatureInfo.Content.DisplayName,
                    ActionList = [bsControlPress.Value.FeatureInfo.Content.ActionInfo]
                };

                localPropertys.LastTimestamp = bsControlPress.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, value={value}");
            }
            else
            {
                bsControlPress.SetLastUpdateTime(localPropertys.LastTimestamp);
                bsControlPress.Value.Enable = value.Enable;
                bsControlPress.Value.FeatureInfo.ProviderType = (int)(uint)value.Feature.ProviderType;
                bsControlPress.Value.FeatureInfo.FeatureID = (int)(uint)value.Feature.FeatureID;
                if(value.Feature.Content != null)
                {
                    bsControlPress.Value.FeatureInfo.Content = new DeviceCustomSetting.BSControlContentInfo()
                    {
                        Type = value.Feature.Content.Value.Type,
                        DisplayName = value.Feature.Content.Value.DisplayName,
                        ActionInfo = value.Feature.Content.Value.ActionList[0]
                    };
                }

                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, value={value}");
            }
        }

        public static void SyncBSClassicLongPress(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "BSClassicLongPressProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("BSClassicLongPressProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out CLASSIC_ITEM_CONFIG value))
            {
                QEDebug.Log.Warning("BSClassicLongPressProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.BSControlInfos ??= new();
            var bsControlLongPress = customSettings.BSControlInfos.BSControlLongPress ??= new();
            bsControlLongPress.Value ??= new();
            if (bsControlLongPress.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value.Enable = Convert.ToByte(bsControlLongPress.Value.Enable);
                value.Feature.ProviderType = (FeatureRoute.FRBSControlFeature.BSControlProviderType)(uint)bsControlLongPress.Value.FeatureInfo.ProviderType;
                value.Feature.FeatureID = (FeatureRoute.FRBSControlFeature.BSControlFeature)(uint)bsControlLongPress.Value.FeatureInfo.FeatureID;

                value.Feature.Content = new QECommon.MACRO_ITEM()
                {
                    Type = bsControlLongPress.Value.FeatureInfo.Content.Type,
                    DisplayName = bsControlLongPress.Value.FeatureInfo.Content.DisplayName,
                    ActionList = [bsControlLongPress.Value.FeatureInfo.Content.ActionInfo]
                };

                localPropertys.LastTimestamp = bsControlLongPress.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, value={value}");
            }
            else
            {
                bsControlLongPress.SetLastUpdateTime(localPropertys.LastTimestamp);
                bsControlLongPress.Value.Enable = value.Enable;
                bsControlLongPress.Value.FeatureInfo.ProviderType = (int)(uint)value.Feature.ProviderType;
                bsControlLongPress.Value.FeatureInfo.FeatureID = (int)(uint)value.Feature.FeatureID;

                if (value.Feature.Content != null)
                {
                    bsControlLongPress.Value.FeatureInfo.Content = new DeviceCustomSetting.BSControlContentInfo()
                    {
                        Type = value.Feature.Content.Value.Type,
                        DisplayName = value.Feature.Content.Value.DisplayName,
                        ActionInfo = value.Feature.Content.Value.ActionList[0]
                    };
                }
                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, value={value}");
            }
        }

        public static void SyncBSClassicRotate(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
        {
            const string TAG = "BSClassicRotateProf";
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("BSClassicRotateProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            if (!TryDeserializeOrCast(localPropertys.Value, out CLASSIC_ITEM_CONFIG value))
            {
                QEDebug.Log.Warning("BSClassicRotateProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.BSControlInfos ??= new();
            var bsControlRotate = customSettings.BSControlInfos.BSControlRotate ??= new();
            bsControlRotate.Value ??= new();
            if (bsControlRotate.LastUpdateTime > localPropertys.LastTimestamp)
            {
                value.Enable = Convert.ToByte(bsControlRotate.Value.Enable);
                value.Feature.ProviderType = (FeatureRoute.FRBSControlFeature.BSControlProviderType)(uint)bsControlRotate.Value.FeatureInfo.ProviderType;
                value.Feature.FeatureID = (FeatureRoute.FRBSControlFeature.BSControlFeature)(uint)bsControlRotate.Value.FeatureInfo.FeatureID;
                value.Feature.Content = new QECommon.MACRO_ITEM()
                {
                    Type = bsControlRotate.Value.FeatureInfo.Content.Type,
                    DisplayName = bsControlRotate.Value.FeatureInfo.Content.DisplayName,
                    ActionList = [bsControlRotate.Value.FeatureInfo.Content.ActionInfo]
                };

                localPropertys.LastTimestamp = bsControlRotate.LastUpdateTime;
                localPropertys.Value = value;

                QEDebug.Log.Info($"{TAG}, update local device setting, value={value}");
            }
            else
            {
                bsControlRotate.SetLastUpdateTime(localPropertys.LastTimestamp);
                bsControlRotate.Value.Enable = value.Enable;
                bsControlRotate.Value.FeatureInfo.ProviderType = (int)(uint)value.Feature.ProviderType;
                bsControlRotate.Value.FeatureInfo.FeatureID = (int)(uint)value.Feature.FeatureID;
                if (value.Feature.Content != null)
                {
                    bsControlRotate.Value.FeatureInfo.Content = new DeviceCustomSetting.BSControlContentInfo()
                    {
                        Type = value.Feature.Content.Value.Type,
                        DisplayName = value.Feature.Content.Value.DisplayName,
                        ActionInfo = value.Feature.Content.Value.ActionList[0]
                    };
                }
                localPropertys.Name = String.Empty;

                QEDebug.Log.Info($"{TAG}, update remote device setting, value={value}");
            }
        }
    }
}
