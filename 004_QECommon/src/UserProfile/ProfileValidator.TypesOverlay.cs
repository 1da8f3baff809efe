/*
 * Keeps overlay opacity, display duration and position in step between a local PROPERTY_ITEM and
 * the matching remote value in DeviceCustomSetting.OverlayIndication, letting the newer timestamp
 * win. Each validator runs in the same order: skip or reject unusable local input, create any
 * missing remote containers, then compare timestamps. When the remote value is strictly newer, it
 * and its timestamp are copied into the local item. Otherwise the local value and timestamp are
 * written to the remote side and the local item's Name is cleared, as it also is on skip and on
 * failed parsing.
 */
using System;
using System.Text.Json;
using QECommon;
using QEDebug;
using QEIPC;
using static UserProfile.ProfileValidator;

namespace UserProfile
{
    partial class ProfileValidator
    {
        /// <summary>
        /// Shape shared by the three overlay validators below, so any of them can be stored in
        /// PROPERTY_VALIDATOR.Validator; the local item is passed by ref so the validator can
        /// rewrite its Value, LastTimestamp and Name in place.
        /// </summary>
        public delegate void DeviceValidator(ref QECommon.PROPERTY_ITEM[] localSharedPropertys,
            ref QECommon.PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings,
            QEService.DeviceCustomSetting customSettings);

        private delegate void GlobalValidator(QEService.DeviceProfile profile, QEService.RemoteProfileInfo remoteProfileInfo,
            QECommon.SyncProfileMergeType type);

        private delegate void SharedValidator(ref QECommon.PROPERTY_ITEM[] localPropertys,
            ref QECommon.PROPERTY_ITEM currentProperty, QEService.DeviceSharedSetting shareSettings,
            QECommon.SyncProfileMergeType type, string productName);

        /// <summary>
        /// Pairs a local property name with a remote setting name and the validator that reconciles
        /// the two.
        /// </summary>
        public struct PROPERTY_VALIDATOR
        {
            public string LocalPropertyName;
            public string RemotePropertyName;
            public DeviceValidator Validator;
        }

        /// <summary>
        /// Members take implicit values counting up from LOW_SHELF = 0, so QTY equals 10, the
        /// number of members before it; inserting or reordering members shifts every later value.
        /// </summary>
        public enum RemoteEqType
        {
            LOW_SHELF = 0,
            PEAKING,
            HIGHT_SHELF,
            LOW_PASS_FILTER,
            HIGHT_PASS_FILTER,
            PASS_THROUGH,
            BPF0,
            BPF1,
            NOTCH,
            APF,
            QTY,
        };

        /// <summary>
        /// Values are implicit from UNDEFINE = 0, so order fixes each numeric value.
        /// </summary>
        public enum RemoteGestureAction
        {
            UNDEFINE,
            DIAL_1,
            DIAL_2,
            BUTTON_SHORT_PRESS,
            BUTTON_LONG_PRESS,
            BUTTON_DOUBLE_PRESS,
            BUTTON2_SHORT_PRESS,
            BUTTON2_LONG_PRESS,
            BUTTON2_DOUBLE_PRESS,
            BASE_STATION_ROTATE,
            BASE_STATION_SHORT_PRESS,
            BASE_STATION_LONG_PRESS,
            BASE_STATION_PRESS_AND_ROTATE,
            BASE_STATION_SEQUENTIAL_FEATURE,
        };

        /// <summary>
        /// Values are implicit from NONE = 0, so order fixes each numeric value.
        /// </summary>
        public enum RemoteGestureEffect
        {
            NONE,
            DIAL_GAME_CHAT_BALANCE,
            DIAL_VOLUME,
            DIAL_EQ_PRESERT_SELECTION,
            DIAL_MIC_VOLUME,
            DIAL_CHANGE_VOICE_EFFECT,
            DIAL_CHANGE_SIDETONE,
            BUTTON_MICROPHONE,
            BUTTON_AMBIENT_LED,
            BUTTON_SPATIAL_SOUND,
            BUTTON_ANC_AA_OFF,
            BUTTON_SEQUENTIAL_FEATURES,
            BUTTON_MACRO,
            BUTTON_RECENTER,
            BUTTON_ANC_OFF,
            BUTTON_AA_OFF,
        };

        private static void ValidateOverlayOpacity(ref QECommon.PROPERTY_ITEM[] localSharedPropertys,
            ref QECommon.PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings,
            QEService.DeviceCustomSetting customSettings)
        {
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("OverlayOpacityProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            // A Value that TryDeserializeOrCast cannot turn into OVERLAY_OPACITY is dropped like a
            // skipped item, leaving the remote side untouched.
            if (!TryDeserializeOrCast<QECommon.OVERLAY_OPACITY>(localPropertys.Value, out var opacity))
            {
                QEDebug.Log.Warning("OverlayOpacityProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            // Both levels are created on demand, so remoteValue is non-null from here on and
            // writes land in customSettings.
            customSettings.OverlayIndication ??= new();
            QEService.IntValue remoteValue = customSettings.OverlayIndication.BackgroundOpacity ??= new();
            // Remote wins only when strictly newer; equal timestamps take the local path. Example:
            // remote 200, local 150 copies the remote value and 200 into the local item; remote
            // 150, local 150 pushes the local value to the remote side.
            if (remoteValue.LastUpdateTime > localPropertys.LastTimestamp)
            {
                // Convert.ToByte throws OverflowException for a remote value outside 0 to 255.
                opacity.Opacity = Convert.ToByte(remoteValue.Value);
                localPropertys.LastTimestamp = remoteValue.LastUpdateTime;
                // The struct was changed through a copy, so it is stored back into Value; Name is
                // left set on this path, unlike every other exit.
                localPropertys.Value = opacity;
                QEDebug.Log.Info($"OverlayOpacityProf, update local device setting, value={opacity.Opacity}");
                return;
            }

            // The remote timestamp is set to the local one, so the two sides compare equal on a
            // later pass.
            remoteValue.SetLastUpdateTime(localPropertys.LastTimestamp);
            remoteValue.Value = Convert.ToInt32(opacity.Opacity);
            localPropertys.Name = string.Empty;
            QEDebug.Log.Info($"OverlayOpacityProf, update remote device setting, value={opacity.Opacity}");
        }

        private static void ValidateOverlayDuration(ref QECommon.PROPERTY_ITEM[] localSharedPropertys,
            ref QECommon.PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings,
            QEService.DeviceCustomSetting customSettings)
        {
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("OverlayDurationProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            // Same flow as the opacity validator, for SustainDuration and OVERLAY_DURATION.
            if (!TryDeserializeOrCast<QECommon.OVERLAY_DURATION>(localPropertys.Value, out var duration))
            {
                QEDebug.Log.Warning("OverlayDurationProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.OverlayIndication ??= new();
            QEService.IntValue remoteValue = customSettings.OverlayIndication.SustainDuration ??= new();
            if (remoteValue.LastUpdateTime > localPropertys.LastTimestamp)
            {
                // Convert.ToByte throws OverflowException if the remote duration is outside 0 to
                // 255.
                duration.Duration = Convert.ToByte(remoteValue.Value);
                localPropertys.LastTimestamp = remoteValue.LastUpdateTime;
                localPropertys.Value = duration;
                QEDebug.Log.Info($"OverlayDurationProf, update local device setting, value={duration.Duration}");
                return;
            }

            remoteValue.SetLastUpdateTime(localPropertys.LastTimestamp);
            remoteValue.Value = Convert.ToInt32(duration.Duration);
            localPropertys.Name = string.Empty;
            QEDebug.Log.Info($"OverlayDurationProf, update remote device setting, value={duration.Duration}");
        }

        private static void ValidateOverlayPosition(ref QECommon.PROPERTY_ITEM[] localSharedPropertys,
            ref QECommon.PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings,
            QEService.DeviceCustomSetting customSettings)
        {
            if (ShouldSkipProperty(in localPropertys))
            {
                QEDebug.Log.Warning("OverlayPositionProf: local property is null or undefined, skip.");
                localPropertys.Name = string.Empty;
                return;
            }

            // A local position that parses but fails IsValid is rejected the same as a parse
            // failure.
            if (!TryDeserializeOrCast<QECommon.OVERLAY_POSITION>(localPropertys.Value, out var position) ||
                !position.IsValid())
            {
                QEDebug.Log.Warning("OverlayPositionProf: deserialize failed.");
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.OverlayIndication ??= new();
            QEService.IntValue remoteValue = customSettings.OverlayIndication.Position ??= new();
            if (remoteValue.LastUpdateTime > localPropertys.LastTimestamp)
            {
                // Casting an int to an enum never checks range in C#, so the remote value is
                // wrapped and tested with IsValid before use.
                QECommon.OVERLAY_POSITION remotePosition = new()
                {
                    Position = (QECommon.OverlayPosition)remoteValue.Value
                };
                if (remotePosition.IsValid())
                {
                    position.Position = (QECommon.OverlayPosition)remoteValue.Value;
                    localPropertys.LastTimestamp = remoteValue.LastUpdateTime;
                    localPropertys.Value = position;
                    QEDebug.Log.Info($"OverlayPositionProf, update local device setting, value={position.Position}");
                    return;
                }
            }

            // Also reached when the remote value is newer but invalid: the valid local position
            // then overwrites it, together with the local timestamp.
            remoteValue.SetLastUpdateTime(localPropertys.LastTimestamp);
            remoteValue.Value = Convert.ToInt32(position.Position);
            localPropertys.Name = string.Empty;
            QEDebug.Log.Info($"OverlayPositionProf, update remote device setting, value={position.Position}");
        }
    }
}
