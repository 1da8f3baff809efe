/*
 * Reconciles each synced profile property kept locally with its matching field in the device
 * custom settings. Each entry pairs a PropertyName with a TryMerge callback. The callback drops
 * unusable input, deserializes the local value, creates any missing nested settings objects, and
 * then compares timestamps. When the settings side is strictly newer, its value and timestamp are
 * copied into the local property. Otherwise the local value and timestamp are written into the
 * settings. Every path clears the local property's Name except the one that copies from the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using QEService;
using QECommon;
using FeatureRoute;

namespace UserProfile;

partial class ProfileValidator
{
    /// <summary>
    /// The local property reaches each callback by ref, so changes to its Name, Value and
    /// LastTimestamp are seen by the caller. Objects reached through customSettings are created
    /// with ??= where missing and then written in place. None of the entries here read
    /// localSharedPropertys or shareSettings.
    /// </summary>
    static readonly PropertySyncEntry[] Registry =
    {
        new(
            Name: PropertyName.BSClassicPressRotateProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // Input rejected by ShouldSkipProperty is dropped. The Name is cleared and neither
                // side's value or timestamp changes.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"BSClassicPressRotateProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                // A value that cannot be read as CLASSIC_ITEM_CONFIG is handled the same way as a
                // skipped one. The Name is cleared and nothing is merged.
                if (!TryDeserializeOrCast(localPropertys.Value, out CLASSIC_ITEM_CONFIG remote))
                {
                    QEDebug.Log.Warning($"BSClassicPressRotateProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                // Each ??= fills in a missing level, so the comparison and writes below never
                // dereference a null container. A newly created item enters the comparison with
                // whatever LastUpdateTime it starts with.
                var bsInfo = customSettings.BSControlInfos ??= new DeviceCustomSetting.BSControlInfo();
                var rotInfo = bsInfo.BSControlPressRotate ??= new DeviceCustomSetting.BSControlInfo.BSControlItemInfo();
                rotInfo.Value ??= new DeviceCustomSetting.BSControlInfo.BSControlItemInfo.Info();

                // The test is strictly greater. On equal timestamps the else branch runs, and the
                // local value overwrites the settings.
                if (rotInfo.LastUpdateTime > localPropertys.LastTimestamp)
                {
                    remote.Enable = Convert.ToByte(rotInfo.Value.Enable);
                    // The int is cast through uint before the enum cast, which keeps its bits. For
                    // example, -1 becomes 4294967295. The push branch undoes this with
                    // (int)(uint).
                    remote.Feature.ProviderType = (FeatureRoute.FRBSControlFeature.BSControlProviderType)(uint)rotInfo.Value.FeatureInfo.ProviderType;
                    remote.Feature.FeatureID = (FeatureRoute.FRBSControlFeature.BSControlFeature)(uint)rotInfo.Value.FeatureInfo.FeatureID;
                    // The settings hold a single ActionInfo, so the local macro is rebuilt with a
                    // one-element ActionList.
                    remote.Feature.Content = new MACRO_ITEM
                    {
                        Type = rotInfo.Value.FeatureInfo.Content.Type,
                        DisplayName = rotInfo.Value.FeatureInfo.Content.DisplayName,
                        ActionList = new List<MACRO_ACTION> { rotInfo.Value.FeatureInfo.Content.ActionInfo }
                    };

                    // On this branch the local property takes the settings value and timestamp,
                    // and its Name is left set.
                    localPropertys.LastTimestamp = rotInfo.LastUpdateTime;
                    localPropertys.Value = remote;
                    QEDebug.Log.Info($"{PropertyName.BSClassicPressRotateProf}, update local device setting, value={remote}");
                }
                else
                {
                    // The settings adopt the local timestamp. The next comparison then finds the
                    // two equal and keeps pushing the local value.
                    rotInfo.SetLastUpdateTime(localPropertys.LastTimestamp);
                    rotInfo.Value.Enable = remote.Enable;
                    rotInfo.Value.FeatureInfo.ProviderType = (int)(uint)remote.Feature.ProviderType;
                    rotInfo.Value.FeatureInfo.FeatureID = (int)(uint)remote.Feature.FeatureID;

                    // Content is nullable here. When it has no value, the settings keep whatever
                    // Content they already had.
                    if (remote.Feature.Content != null)
                    {
                        // Only ActionList[0] is carried over, so any further actions are not
                        // stored in the settings. An empty list makes this index access throw.
                        rotInfo.Value.FeatureInfo.Content = new DeviceCustomSetting.BSControlContentInfo
                        {
                            Type = remote.Feature.Content.Value.Type,
                            DisplayName = remote.Feature.Content.Value.DisplayName,
                            ActionInfo = remote.Feature.Content.Value.ActionList[0]
                        };
                    }

                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.BSClassicPressRotateProf}, update remote device setting, value={remote}");
                }
            }
        ),
        new(
            Name: PropertyName.BSClassicMacroSelectionProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // This is the same skip rule as the other entries: clear the Name and leave both
                // sides untouched.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"BSClassicMacroSelectionProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                if (!TryDeserializeOrCast(localPropertys.Value, out STRING remote))
                {
                    QEDebug.Log.Warning($"BSClassicMacroSelectionProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var bsInfo = customSettings.BSControlInfos ??= new DeviceCustomSetting.BSControlInfo();
                var macroInfo = bsInfo.BSControlMacroSelection ??= new StringValue();

                // The settings win only when their timestamp is strictly newer. A tie pushes the
                // local macro selection.
                if (macroInfo.LastUpdateTime > localPropertys.LastTimestamp)
                {
                    // The settings string is wrapped in a new STRING. The push branch writes back
                    // only its Name.
                    remote = new(macroInfo.Value);
                    localPropertys.LastTimestamp = macroInfo.LastUpdateTime;
                    localPropertys.Value = remote;
                    QEDebug.Log.Info($"{PropertyName.BSClassicMacroSelectionProf}, update local device setting, value={remote}");
                }
                else
                {
                    macroInfo.SetLastUpdateTime(localPropertys.LastTimestamp);
                    macroInfo.Value = remote.Name;
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.BSClassicMacroSelectionProf}, update remote device setting, value={remote}");
                }
            }
        ),
        new(
            Name: PropertyName.BSRadialItemsProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"BSRadialItemsProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                // An empty Features list is treated like a deserialization failure. An empty local
                // radial set therefore never reaches the settings.
                if (!TryDeserializeOrCast(localPropertys.Value, out RADIAL_ITEMS remote) || remote.Features.Count == 0)
                {
                    QEDebug.Log.Warning($"BSRadialItemsProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var bsInfo = customSettings.BSControlInfos ??= new DeviceCustomSetting.BSControlInfo();
                var radialInfo = bsInfo.BSControlRadialItems ??= new DeviceCustomSetting.BSControlInfo.BSRadialItemsInfo();
                radialInfo.Value ??= Array.Empty<DeviceCustomSetting.BSControlInfo.BSControlFeatureInfo>();

                // The settings win only when they are both strictly newer and non-empty. An empty
                // settings array with a newer timestamp is replaced by the local items.
                var validRemoteRadialItems = radialInfo.Value.Length > 0;
                if (radialInfo.LastUpdateTime > localPropertys.LastTimestamp && validRemoteRadialItems)
                {
                    var featureCount = radialInfo.Value.Length;
                    // Each settings entry becomes one CONTROL_FEATURE. The ints go through uint
                    // into the enums, and the single ActionInfo is wrapped in a one-element
                    // ActionList.
                    var localFeatures = new CONTROL_FEATURE[featureCount];
                    for (var i = 0; i < featureCount; ++i)
                    {
                        var featureInfo = radialInfo.Value[i];
                        localFeatures[i] = new CONTROL_FEATURE
                        {
                            ProviderType = (FeatureRoute.FRBSControlFeature.BSControlProviderType)(uint)featureInfo.ProviderType,
                            FeatureID = (FeatureRoute.FRBSControlFeature.BSControlFeature)(uint)featureInfo.FeatureID,
                            Content = new MACRO_ITEM
                            {
                                Type = featureInfo.Content.Type,
                                DisplayName = featureInfo.Content.DisplayName,
                                ActionList = new List<MACRO_ACTION> { featureInfo.Content.ActionInfo }
                            }
                        };
                    }

                    localPropertys.LastTimestamp = radialInfo.LastUpdateTime;
                    localPropertys.Value = new RADIAL_ITEMS
                    {
                        Features = localFeatures.ToList()
                    };
                    QEDebug.Log.Info($"{PropertyName.BSRadialItemsProf}, update local device setting, value={remote}");
                }
                else
                {
                    // Each local feature becomes one settings entry, in the same order.
                    var featureCount = remote.Features.Count;
                    var serviceFeatures = new DeviceCustomSetting.BSControlInfo.BSControlFeatureInfo[featureCount];
                    for (var i = 0; i < featureCount; ++i)
                    {
                        serviceFeatures[i] = new DeviceCustomSetting.BSControlInfo.BSControlFeatureInfo();
                        serviceFeatures[i].ProviderType = (int)(uint)remote.Features[i].ProviderType;
                        serviceFeatures[i].FeatureID = (int)(uint)remote.Features[i].FeatureID;
                        // When Content is null, the ?. chain yields null before ActionList is
                        // indexed. The fallbacks then supply MacroType.Action, an empty
                        // DisplayName and a default MACRO_ACTION. A non-null Content keeps only
                        // its first action.
                        serviceFeatures[i].Content = new DeviceCustomSetting.BSControlContentInfo
                        {
                            Type = remote.Features[i].Content?.Type ?? MacroType.Action,
                            DisplayName = remote.Features[i].Content?.DisplayName ?? String.Empty,
                            ActionInfo = remote.Features[i].Content?.ActionList[0] ?? default(MACRO_ACTION),
                        };
                    }

                    // The settings array is replaced as a whole, not merged item by item, and it
                    // takes the local timestamp.
                    radialInfo.SetLastUpdateTime(localPropertys.LastTimestamp);
                    radialInfo.Value = serviceFeatures;
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.BSRadialItemsProf}, update remote device setting, value={remote}");
                }
            }
        ),
        new(
            Name: PropertyName.AEFootStepSelectedNameProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // This is the same skip rule: the Name is cleared and nothing is merged.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"AEFootStepSelectedNameProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                // The local value must read as a plain string. Anything else is dropped.
                if (!TryDeserializeOrCast(localPropertys.Value, out String remote))
                {
                    QEDebug.Log.Warning($"AEFootStepSelectedNameProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var footStep = customSettings.FootStep ??= new DeviceCustomSetting.FootStepInfo();
                var name = footStep.Name ??= new StringValue();

                // The settings name wins only when strictly newer. Otherwise the local name and
                // timestamp overwrite it.
                if (name.LastUpdateTime > localPropertys.LastTimestamp)
                {
                    remote = name.Value;
                    localPropertys.LastTimestamp = name.LastUpdateTime;
                    localPropertys.Value = remote;
                    QEDebug.Log.Info($"AEFootStepSelectedNameProf, update local device setting, value={remote}");
                }
                else
                {
                    name.SetLastUpdateTime(localPropertys.LastTimestamp);
                    name.Value = remote;
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"AEFootStepSelectedNameProf, update remote device setting, value={remote}");
                }
            }
        ),
        new(
            Name: PropertyName.AEFootStepEnableProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // This is the same skip rule: clear the Name and leave both sides unchanged.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"AEFootStepEnableProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                if (!TryDeserializeOrCast(localPropertys.Value, out Int32 remote))
                {
                    QEDebug.Log.Warning($"AEFootStepEnableProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var footStep = customSettings.FootStep ??= new DeviceCustomSetting.FootStepInfo();
                var status = footStep.Enabled ??= new IntValue();

                // The enable flag is an int on both sides. The timestamp comparison alone picks
                // the direction.
                if (status.LastUpdateTime > localPropertys.LastTimestamp)
                {
                    remote = Convert.ToInt32(status.Value);
                    localPropertys.LastTimestamp = status.LastUpdateTime;
                    localPropertys.Value = remote;
                    QEDebug.Log.Info($"{PropertyName.AEFootStepEnableProf}, update local device setting, value={remote}");
                }
                else
                {
                    status.SetLastUpdateTime(localPropertys.LastTimestamp);
                    status.Value = Convert.ToInt32(remote);
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.AEFootStepEnableProf}, update remote device setting, value={remote}");
                }
            }
        ),
        new(
            Name: PropertyName.AEFootStepPercentProf,
            TryMerge: (ref localSharedPropertys, ref localProperty, shareSettings, customSettings) =>
            {

                // This entry names its ref parameter localProperty, but the skip rule is the same
                // as in the other entries.
                if (ShouldSkipProperty(in localProperty))
                {
                    QEDebug.Log.Warning($"AEFootStepPercentProf: local property is null or undefined, skip.");
                    localProperty.Name = String.Empty;
                    return;
                }

                // The local percent must read as UInt32. The settings side stores it as an
                // IntValue.
                if (!TryDeserializeOrCast(localProperty.Value, out UInt32 remote))
                {
                    QEDebug.Log.Warning($"AEFootStepPercentProf: deserialize failed.");
                    localProperty.Name = String.Empty;
                    return;
                }

                var footStep = customSettings.FootStep ??= new DeviceCustomSetting.FootStepInfo();
                var percent = footStep.Percent ??= new IntValue();

                if (percent.LastUpdateTime > localProperty.LastTimestamp)
                {
                    // The settings percent is narrowed to byte before widening to UInt32. A value
                    // outside 0 to 255 makes Convert.ToByte throw OverflowException. For example,
                    // 80 stays 80 and 300 throws.
                    remote = Convert.ToByte(percent.Value);
                    localProperty.LastTimestamp = percent.LastUpdateTime;
                    localProperty.Value = remote;
                    QEDebug.Log.Info($"{PropertyName.AEFootStepPercentProf}: update local foot step percent status. value={remote}");
                }
                else
                {
                    percent.SetLastUpdateTime(localProperty.LastTimestamp);
                    // Convert.ToInt32 of a UInt32 throws OverflowException above Int32.MaxValue.
                    // Any percent up to that limit is stored unchanged.
                    percent.Value = Convert.ToInt32(remote);
                    localProperty.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.AEFootStepPercentProf}: update remote foot step percent status. value={remote}");
                }
            }
        ),
        new(
            Name: PropertyName.CardLayoutOrderProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // This is the same skip rule as the other entries.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"CardLayoutOrderProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                // The local layout must read as a CARD_INFO array. It is the source for both the
                // fallback and the push branch.
                if (!TryDeserializeOrCast(localPropertys.Value, out CARD_INFO[] localCards))
                {
                    QEDebug.Log.Warning($"CardLayoutOrderProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var layoutInfo = customSettings.CardLayoutInfos ??= new DeviceCustomSetting.CardLayoutInfo();
                var setting = layoutInfo.Settings ??= new DeviceCustomSetting.CardLayoutInfo.Setting();
                // An empty array replaces a missing Value, so IsRemoteCardLayoutValid always
                // receives a non-null settings layout.
                setting.Value ??= Array.Empty<DeviceCustomSetting.CardLayoutInfo.Setting.Info>();

                // When IsRemoteCardLayoutValid rejects the settings layout, the local cards
                // replace it whichever timestamp is newer. The settings also take the local
                // timestamp.
                if (!IsRemoteCardLayoutValid(in localCards, setting.Value))
                {
                    setting.SetLastUpdateTime(localPropertys.LastTimestamp);
                    setting.Value = CreateRemoteCardLayout(in localCards);
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Warning(
                        $"{PropertyName.CardLayoutOrderProf}: remote card layout is invalid, fallback to local setting, local count={localCards.Length}");
                    return;
                }

                // The settings cards win only when strictly newer and non-empty. An empty settings
                // layout with a newer timestamp is overwritten from the local cards.
                var validRemoteCards = setting.Value.Length > 0;
                if (setting.LastUpdateTime > localPropertys.LastTimestamp && validRemoteCards)
                {
                    var cardCount = setting.Value.Length;
                    var localCardsBuffer = new CARD_INFO[cardCount];
                    for (var i = 0; i < cardCount; ++i)
                    {
                        var cardInfo = setting.Value[i];
                        // In an unchecked context, (byte) keeps only the low 8 bits of Type, so
                        // 257 becomes 1. Convert.ToUInt32 throws OverflowException for a negative
                        // Row, Column, Width or Height.
                        localCardsBuffer[i] = new CARD_INFO
                        {
                            Type = new CARD_TYPE
                            {
                                eValue = (CardType)(byte)cardInfo.Type
                            },
                            Row = Convert.ToUInt32(cardInfo.Row),
                            Column = Convert.ToUInt32(cardInfo.Column),
                            Width = Convert.ToUInt32(cardInfo.Width),
                            Height = Convert.ToUInt32(cardInfo.Height),
                        };
                    }
                    // The local value becomes the rebuilt array, so a longer or shorter settings
                    // layout changes the local card count.
                    localPropertys.LastTimestamp = setting.LastUpdateTime;
                    localPropertys.Value = localCardsBuffer;
                    QEDebug.Log.Info($"{PropertyName.CardLayoutOrderProf}, update local device setting, value count={cardCount}");
                }
                else
                {
                    // cardCount is read only for the log below. CreateRemoteCardLayout builds the
                    // settings entries from the same local cards.
                    var cardCount = localCards.Length;
                    setting.SetLastUpdateTime(localPropertys.LastTimestamp);
                    setting.Value = CreateRemoteCardLayout(in localCards);
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.CardLayoutOrderProf}, update remote device setting, value count={cardCount}");
                }
            }
        ),
        new(
            Name: PropertyName.OverlayEnableProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // This is the same skip rule as the other entries.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"OverlayEnableProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                if (!TryDeserializeOrCast(localPropertys.Value, out OVERLAY_ENABLE remote))
                {
                    QEDebug.Log.Warning($"OverlayEnableProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var overlayIndication = customSettings.OverlayIndication ??= new DeviceCustomSetting.OverlayIndicationInfo();
                var status = overlayIndication.Status ??= new IntValue();

                // The comparison is strictly greater, so a tie pushes the local enable flag.
                if (status.LastUpdateTime > localPropertys.LastTimestamp)
                {
                    // Convert.ToBoolean turns any nonzero status into true, for example 2 into
                    // true. The push branch stores 1 or 0.
                    remote.Enable = Convert.ToBoolean(status.Value);
                    localPropertys.LastTimestamp = status.LastUpdateTime;
                    localPropertys.Value = remote;
                    QEDebug.Log.Info($"{PropertyName.OverlayEnableProf}, update local device setting, value={remote.Enable}");
                }
                else
                {
                    status.SetLastUpdateTime(localPropertys.LastTimestamp);
                    status.Value = Convert.ToInt32(remote.Enable);
                    localPropertys.Name = String.Empty;
                    QEDebug.Log.Info($"{PropertyName.OverlayEnableProf}, update remote device setting, value={remote.Enable}");
                }
            }
        ),
        new(
            Name: PropertyName.OverlaySizeProf,
            TryMerge: (ref localSharedPropertys, ref localPropertys, shareSettings, customSettings) =>
            {
                // This is the same skip rule as the other entries.
                if (ShouldSkipProperty(in localPropertys))
                {
                    QEDebug.Log.Warning($"OverlaySizeProf: local property is null or undefined, skip.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                if (!TryDeserializeOrCast(localPropertys.Value, out OVERLAY_SIZE remote))
                {
                    QEDebug.Log.Warning($"OverlaySizeProf: deserialize failed.");
                    localPropertys.Name = String.Empty;
                    return;
                }

                var overlayIndication = customSettings.OverlayIndication ??= new DeviceCustomSetting.OverlayIndicationInfo();
                var size = overlayIndication.Size ??= new IntValue();

                // The settings value wins only if it casts to a valid OverlaySize and is strictly
                // newer. An invalid stored size falls through to the local side even when its
                // timestamp is newer.
                if (OVERLAY_SIZE.Valid((OverlaySize)size.Value) && size.LastUpdateTime > localPropertys.LastTimestamp)
                {
                    // The settings store the size as a whole percentage, so 75 becomes 0.75.
                    remote.Size = size.Value / 100f;
                    localPropertys.LastTimestamp = size.LastUpdateTime;
                    localPropertys.Value = remote;
                    QEDebug.Log.Info($"{PropertyName.OverlaySizeProf}, update local device setting, value={remote.Size}");
                }
                else
                {
                    // If the local size is not one IsValidSize accepts, both sides are reset to
                    // 0.75 rather than pushing the unsupported value. This branch returns before
                    // the info log.
                    if (!OVERLAY_SIZE.IsValidSize(remote.Size))
                    {
                        QEDebug.Log.Warning($"{PropertyName.OverlaySizeProf}: stored size {remote.Size} is no longer a supported gear, snap to default {0.75f}.");
                        remote.Size = 0.75f;
                        // Both sides are stamped with the same current time from GetLoaclTime. The
                        // next comparison then finds them equal and keeps the local 0.75.
                        var now = QECommon.UtilTime.GetLoaclTime();
                        localPropertys.LastTimestamp = now;
                        localPropertys.Value = remote;
                        size.SetLastUpdateTime(now);
                        // The cast truncates toward zero, so 0.75 times 100 gives 75.
                        size.Value = (int)(remote.Size * 100f);
                        localPropertys.Name = String.Empty;
                        return;
                    }
                    else
                    {
                        // The size is supported, so it is pushed normally. The settings take the
                        // local timestamp and the percentage form, for example 0.75 as 75.
                        size.SetLastUpdateTime(localPropertys.LastTimestamp);
                        size.Value = (int)(remote.Size * 100f);
                        localPropertys.Name = String.Empty;
                    }

                    QEDebug.Log.Info($"{PropertyName.OverlaySizeProf}, update remote device setting, value={remote.Size}");
                }
            }
        )
    };
}
