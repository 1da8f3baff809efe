/*
 * Reconciles one locally stored device property at a time with its integer slot in a
 * DeviceCustomSetting, and whichever side has the later timestamp wins. Every Sync method takes
 * the same steps in the same order. It rejects a skipped or undeserializable local item, creates
 * any missing remote containers with ??=, then compares remote.LastUpdateTime with the local
 * LastTimestamp. When the remote side is strictly newer, the local Value and LastTimestamp are
 * overwritten and Name is kept; on every other path Name is set to string.Empty. Some methods
 * share one remote slot, so with the same customSettings a later call sees an earlier call's
 * write.
 */
#define QE_DEBUG_L1

using System;
using QECommon;
using QEDebug;
using QEService;
using static QEDebug.Log;

namespace UserProfile;

/// <summary>
/// 用于验证 设备属性 与 用户属性 是否一致
/// </summary>
internal partial class ProfileValidator
{
    /// <summary>
    /// Updates localProperty through ref, so the caller sees the new Value and LastTimestamp or the
    /// cleared Name; brightness is an int on the remote side and the byte BrightNessLevel locally.
    /// </summary>
    private static void SyncHidV2Brightness(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localProperty, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        // A skipped item gets its Name cleared just like a failed or locally won one, so the
        // caller cannot tell these outcomes apart by Name alone.
        if (ShouldSkipProperty(in localProperty))
        {
            Warning("HIDV2BrightnessProf: local property is null or undefined, skip.");
            localProperty.Name = string.Empty;
            return;
        }
        // On a failed deserialize the method returns before the ??= lines, so customSettings gains
        // no Lighting or Brightness container.
        if (!TryDeserializeOrCast<HIDV2_LED_BRIGHTNESS>(localProperty.Value, out var brightness))
        {
            Warning("HIDV2BrightnessProf: deserialize failed.");
            localProperty.Name = string.Empty;
            return;
        }
        customSettings.Lighting ??= new DeviceCustomSetting.LightingInfo();
        IntValue remote = customSettings.Lighting.Brightness ??= new IntValue();
        // The test is strictly greater, so on equal timestamps the local value wins and is pushed
        // out. Example: remote at 200 and local at 150 takes the remote value and timestamp 200,
        // while both at 150 writes the local value to the remote slot.
        if (remote.LastUpdateTime > localProperty.LastTimestamp)
        {
            // Convert.ToByte throws OverflowException for a remote value outside 0 to 255, and
            // nothing here catches it.
            brightness.BrightNessLevel = Convert.ToByte(remote.Value);
            localProperty.LastTimestamp = remote.LastUpdateTime;
            // The updated struct is assigned back to Value as a whole, and this is the only path
            // that leaves Name set.
            localProperty.Value = brightness;
            Info($"HIDV2BrightnessProf, update local device setting, value={brightness.BrightNessLevel}");
            return;
        }
        // The remote slot copies the local timestamp instead of taking a new time, so the next
        // comparison finds the two equal and the local value wins again.
        remote.SetLastUpdateTime(localProperty.LastTimestamp);
        remote.Value = Convert.ToInt32(brightness.BrightNessLevel);
        // Clearing Name after pushing outward marks this item the same way as the skip and failure
        // paths.
        localProperty.Name = string.Empty;
        Info($"HIDV2BrightnessProf, update remote device setting, value={brightness.BrightNessLevel}");
    }

    /// <summary>
    /// The HX and AE spatial sound methods both read and write customSettings.SpatialSound.Status,
    /// so whichever runs second compares against the timestamp the first one set.
    /// </summary>
    private static void SyncHxSpatialSoundType(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("HXSpatialSoundTypeProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        // CurTypeValid is applied to the local struct only, and a rejection returns before any
        // remote container is created.
        if (!TryDeserializeOrCast<HX_SPATIAL_SOUND_TYPE>(localPropertys.Value, out var soundType) || !soundType.CurTypeValid())
        {
            Warning("HXSpatialSoundTypeProf: deserialize failed or invalid data.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.SpatialSound ??= new DeviceCustomSetting.SpatialSoundInfo();
        IntValue remote = customSettings.SpatialSound.Status ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            QE.Verify(customSettings.SpatialSound.Status != null, "", "");
            // ePrev keeps the local type before eCur is replaced, so the stored struct records the
            // change. For example, remote 2 over local 1 leaves ePrev 1 and eCur 2.
            soundType.ePrev = soundType.eCur;
            // An enum cast from int accepts any integer, so the stored number carries over as the
            // new eCur unchanged.
            soundType.eCur = (SpatialSoundType)remote.Value;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = soundType;
            Info($"HXSpatialSoundTypeProf, update local spatial sound, value={soundType.eCur}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        // Convert.ToInt32 on an enum yields its underlying integer, which is what the cast on the
        // remote path reads back.
        remote.Value = Convert.ToInt32(soundType.eCur);
        localPropertys.Name = string.Empty;
        Info($"HXSpatialSoundTypeProf, update remote spatial sound, value={soundType.eCur}");
    }

    /// <summary>
    /// Same steps and the same Status slot as SyncHxSpatialSoundType, but over
    /// AE_SPATIAL_SOUND_TYPE, so a value written by either method is read back by the other as a
    /// SpatialSoundType.
    /// </summary>
    private static void SyncAeSpatialSoundType(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("AESpatialSoundTypeProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<AE_SPATIAL_SOUND_TYPE>(localPropertys.Value, out var soundType) || !soundType.CurTypeValid())
        {
            Warning("AESpatialSoundTypeProf: deserialize failed or invalid data.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.SpatialSound ??= new DeviceCustomSetting.SpatialSoundInfo();
        IntValue remote = customSettings.SpatialSound.Status ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            QE.Verify(customSettings.SpatialSound.Status != null, "", "");
            soundType.ePrev = soundType.eCur;
            soundType.eCur = (SpatialSoundType)remote.Value;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = soundType;
            Info($"AESpatialSoundTypeProf, update local device setting,value={soundType.eCur}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        remote.Value = Convert.ToInt32(soundType.eCur);
        localPropertys.Name = string.Empty;
        Info($"AESpatialSoundTypeProf, update remote device setting, value={soundType.eCur}");
    }

    /// <summary>
    /// The AE scene type and the HX room type share customSettings.SpatialSound.RoomSize, both
    /// holding a RoomType as an integer.
    /// </summary>
    private static void SyncAeSceneType(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localProperty, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localProperty))
        {
            Warning("AERSceneTypeProf: local property is null or undefined, skip.");
            localProperty.Name = string.Empty;
            return;
        }
        // The local struct is not validated here; the Valid check is applied to the remote value
        // in useRemote instead.
        if (!TryDeserializeOrCast<AE_SCENE_TYPE>(localProperty.Value, out var sceneType))
        {
            Warning("AERSceneTypeProf: deserialize failed or invalid data.");
            localProperty.Name = string.Empty;
            return;
        }
        customSettings.SpatialSound ??= new DeviceCustomSetting.SpatialSoundInfo();
        IntValue remote = customSettings.SpatialSound.RoomSize ??= new IntValue();
        // The remote value wins only if it is newer and AE_SCENE_TYPE.Valid accepts it as a
        // RoomType; otherwise the local eType is pushed out over it. Example: remote value 99 at
        // time 300 and local at time 100. If Valid rejects 99, the remote slot takes the local
        // type and its timestamp drops from 300 to 100.
        bool useRemote = remote.LastUpdateTime > localProperty.LastTimestamp
            && AE_SCENE_TYPE.Valid((RoomType)remote.Value);
        if (useRemote)
        {
            sceneType.eType = (RoomType)remote.Value;
            localProperty.LastTimestamp = remote.LastUpdateTime;
            localProperty.Value = sceneType;
            Info($"AERSceneTypeProf, update local, value={sceneType.eType}");
            return;
        }
        remote.SetLastUpdateTime(localProperty.LastTimestamp);
        remote.Value = Convert.ToInt32(sceneType.eType);
        localProperty.Name = string.Empty;
        Info($"AERSceneTypeProf, update remote, value={sceneType.eType}");
    }

    /// <summary>
    /// Checks the local HX_ROOM_TYPE with Valid, but a newer remote RoomSize is cast to RoomType
    /// and used without a Valid check.
    /// </summary>
    private static void SyncHxRoomType(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localProperty, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localProperty))
        {
            Warning("HXRoomTypeProf: local property is null or undefined, skip.");
            localProperty.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<HX_ROOM_TYPE>(localProperty.Value, out var roomType) || !roomType.Valid())
        {
            Warning("HXRoomTypeProf: deserialize failed or invalid data.");
            localProperty.Name = string.Empty;
            return;
        }
        customSettings.SpatialSound ??= new DeviceCustomSetting.SpatialSoundInfo();
        IntValue remote = customSettings.SpatialSound.RoomSize ??= new IntValue();
        if (remote.LastUpdateTime > localProperty.LastTimestamp)
        {
            roomType.eRoomType = (RoomType)remote.Value;
            localProperty.LastTimestamp = remote.LastUpdateTime;
            localProperty.Value = roomType;
            Info($"HXRoomTypeProf, update local HX room type, value={roomType.eRoomType}");
            return;
        }
        remote.SetLastUpdateTime(localProperty.LastTimestamp);
        remote.Value = Convert.ToInt32(roomType.eRoomType);
        localProperty.Name = string.Empty;
        Info($"HXRoomTypeProf, update remote room size, value={roomType.eRoomType}");
    }

    /// <summary>
    /// Syncs only the HeadSize number through SpatialSound.HeadDiameter; eHeadSizeType is never
    /// written to or read from the remote slot and keeps its local value.
    /// </summary>
    private static void SyncHxHeadSizeData(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("HXHeadSizeDataProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<HX_HEAD_SIZE_DATA>(localPropertys.Value, out var headSize))
        {
            Warning("HXHeadSizeDataProf: deserialize failed or invalid data.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.SpatialSound ??= new DeviceCustomSetting.SpatialSoundInfo();
        IntValue remote = customSettings.SpatialSound.HeadDiameter ??= new IntValue();
        // Example: remote 575 reads back as HeadSize 57.5, and a local 57.5 is pushed out as 575.
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            // 远端以 0.1 为单位保存头围直径
            headSize.HeadSize = remote.Value / 10f;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = headSize;
            Info($"HXHeadSizeDataProf, update local device setting, HeadSize={headSize.HeadSize}, eHeadSizeType={headSize.eHeadSizeType}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        // Convert.ToInt32 rounds the scaled float to the nearest integer, ties to even, so 57.46
        // becomes about 574.6 and then 575. Float error in the product can shift a value that lies
        // right at a .5 boundary.
        remote.Value = Convert.ToInt32(headSize.HeadSize * 10f);
        localPropertys.Name = string.Empty;
        Info($"HXHeadSizeDataProf, update remote device setting, HeadSize={headSize.HeadSize}, eHeadSizeType={headSize.eHeadSizeType}");
    }

    /// <summary>
    /// The local payload is a bare byte rather than a struct, so the remote path replaces the whole
    /// Value with the converted byte.
    /// </summary>
    private static void SyncDrc(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("DRCProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<byte>(localPropertys.Value, out var drc))
        {
            Warning("DRCProf: deserialize failed.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.Microphone ??= new DeviceCustomSetting.MicrophoneInfo();
        IntValue remote = customSettings.Microphone.DRC ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            // Same 0 to 255 limit as the brightness path: a larger remote value makes
            // Convert.ToByte throw.
            drc = Convert.ToByte(remote.Value);
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = drc;
            Info($"DRCProf, update local device setting, value={drc}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        remote.Value = Convert.ToInt32(drc);
        localPropertys.Name = string.Empty;
        Info($"DRCProf, update remote device setting, value={drc}");
    }

    /// <summary>
    /// The local POLAR_PATTERN must pass Valid before either branch runs; it is stored in
    /// Microphone.PolarPattern as the enum's integer value.
    /// </summary>
    private static void SyncPolarPattern(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("PolarPatternProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<POLAR_PATTERN>(localPropertys.Value, out var pattern) || !pattern.Valid())
        {
            Warning("PolarPatternProf: deserialize failed.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.Microphone ??= new DeviceCustomSetting.MicrophoneInfo();
        IntValue remote = customSettings.Microphone.PolarPattern ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            // The (byte) cast keeps only the low eight bits in the default unchecked context, so
            // 258 becomes 2, unlike Convert.ToByte, which throws. The result does not go through
            // Valid.
            pattern.eValue = (PolarPattern)(byte)remote.Value;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = pattern;
            Info($"PolarPatternProf, update local device setting, value={pattern.eValue}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        remote.Value = Convert.ToInt32(pattern.eValue);
        localPropertys.Name = string.Empty;
        Info($"PolarPatternProf, update remote device setting, value={pattern.eValue}");
    }

    /// <summary>
    /// Stores an HIDV2OpenStatus in Microphone.NoiseSuppression and reads it back through the same
    /// byte-then-enum cast as the polar pattern.
    /// </summary>
    private static void SyncHidV2NoiseSuppressionStatus(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("HIDV2NoiseSuppressionStatusProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<HIDV2_NOISE_SUPPRESSION_STATUS>(localPropertys.Value, out var status) || !status.Valid())
        {
            Warning("HIDV2NoiseSuppressionStatusProf: deserialize failed.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.Microphone ??= new DeviceCustomSetting.MicrophoneInfo();
        IntValue remote = customSettings.Microphone.NoiseSuppression ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            QE.Verify(customSettings.Microphone.NoiseSuppression != null, "", "");
            // Only the local status was checked with Valid; the remote integer is narrowed to a
            // byte and cast to HIDV2OpenStatus as is.
            status.eState = (HIDV2OpenStatus)(byte)remote.Value;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = status;
            Info($"HIDV2NoiseSuppressionStatusProf, update local device setting, value={status.eState}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        remote.Value = Convert.ToInt32(status.eState);
        localPropertys.Name = string.Empty;
        Info($"HIDV2NoiseSuppressionStatusProf, update remote device setting, value={status.eState}");
    }

    /// <summary>
    /// Neither side is checked with a Valid call; the only limit on a newer remote value is
    /// Convert.ToByte's 0 to 255 range when it fills Effect.
    /// </summary>
    private static void SyncHidV2SoundEffect(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("HIDV2SoundEffectProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<HIDV2_SOUND_EFFECT>(localPropertys.Value, out var soundEffect))
        {
            Warning("HIDV2SoundEffectProf: deserialize failed.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.Microphone ??= new DeviceCustomSetting.MicrophoneInfo();
        IntValue remote = customSettings.Microphone.SoundEffect ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            soundEffect.Effect = Convert.ToByte(remote.Value);
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = soundEffect;
            Info($"HIDV2SoundEffectProf, update local device setting, value={soundEffect.Effect}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        // Effect is widened back to int for the remote slot, so any byte value round-trips
        // unchanged.
        remote.Value = Convert.ToInt32(soundEffect.Effect);
        localPropertys.Name = string.Empty;
        Info($"HIDV2SoundEffectProf: update remote device setting, value={soundEffect.Effect}");
    }

    /// <summary>
    /// Uses Microphone.NG. The local NOISEGATE_LEVEL must pass Valid, while a newer remote value is
    /// only narrowed to a byte and cast.
    /// </summary>
    private static void SyncNoiseGate(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("NoiseGateProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<NOISEGATE_LEVEL>(localPropertys.Value, out var level) || !level.Valid())
        {
            Warning("NoiseGateProf: deserialize failed.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.Microphone ??= new DeviceCustomSetting.MicrophoneInfo();
        IntValue remote = customSettings.Microphone.NG ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            // The (byte) cast keeps the low eight bits, so remote 257 would become level 1 before
            // the enum cast.
            level.eValue = (NoiseGateLevel)(byte)remote.Value;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = level;
            Info($"NoiseGateProf, update local device setting, value={level}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        // The remote slot takes the enum's integer value, which the byte cast above reads back
        // unchanged for values 0 to 255.
        remote.Value = Convert.ToInt32(level.eValue);
        localPropertys.Name = string.Empty;
        Info($"NoiseGateProf, update remote device setting, value={level}");
    }

    /// <summary>
    /// Mirrors SyncNoiseGate over Microphone.NR and NoiseReductionLevel: validation applies to the
    /// local value, and the remote value is narrowed and cast.
    /// </summary>
    private static void SyncNoiseReduction(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, DeviceSharedSetting shareSettings, DeviceCustomSetting customSettings)
    {
        if (ShouldSkipProperty(in localPropertys))
        {
            Warning("NoiseReductionProf: local property is null or undefined, skip.");
            localPropertys.Name = string.Empty;
            return;
        }
        if (!TryDeserializeOrCast<NOISEREDUCTION_LEVEL>(localPropertys.Value, out var level) || !level.Valid())
        {
            Warning("NoiseReductionProf: deserialize failed.");
            localPropertys.Name = string.Empty;
            return;
        }
        customSettings.Microphone ??= new DeviceCustomSetting.MicrophoneInfo();
        IntValue remote = customSettings.Microphone.NR ??= new IntValue();
        if (remote.LastUpdateTime > localPropertys.LastTimestamp)
        {
            // Only the low eight bits of the remote integer reach the NoiseReductionLevel cast.
            level.eValue = (NoiseReductionLevel)(byte)remote.Value;
            localPropertys.LastTimestamp = remote.LastUpdateTime;
            localPropertys.Value = level;
            Info($"NoiseReductionProf, update local device setting, value={level}");
            return;
        }
        remote.SetLastUpdateTime(localPropertys.LastTimestamp);
        // The remote timestamp copied just above keeps the two sides equal until one of them
        // changes, so repeating this call pushes the same local value again.
        remote.Value = Convert.ToInt32(level.eValue);
        localPropertys.Name = string.Empty;
        Info($"NoiseReductionProf, update remote device setting, value={level}");
    }
}
