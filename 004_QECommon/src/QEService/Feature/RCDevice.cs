/*
 * Keeps one remote-controlled device's state in two forms and moves changes between them and an
 * RCManager. DeviceInfoJson is a JSON-shaped cache. Each OnLocal...Changed handler writes one
 * field into it and, when the manager still knows the device UID, pushes a message holding only
 * that UID and field through SetDeviceInfo. Traffic in the other direction works like this: OnGet
 * copies requested slash-separated paths out of the serialized cache into a GET_DEVICE_INFO_RESP,
 * and OnSet and OnNotify pass received content to DeviceInformation.Invalidate on the
 * MessageOwner's work thread. DeviceInformation is a tree of ValueTemplate leaves. Each leaf
 * batches local edits behind a 30 ms timer, reports them through OnLocalValueChanged, and then
 * waits up to 1000 ms for a matching remote value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;
using QECommon;
using QEDebug;
using QERC;
using Timer = System.Timers.Timer;

namespace QEService.Feature;

/// <summary>
/// Holds one device's cached JSON view and its value tree. The OnLocal handlers run on the caller's
/// thread. OnGet, OnSet and OnNotify instead queue their work on the MessageOwner, so value-tree
/// updates run on its work thread.
/// </summary>
public class RCDevice
{
    /// <summary>
    /// Device UID given at construction. It is also copied into DeviceInformation.UID and
    /// DeviceInfoJson.content.uid, and it is written as content.uid in every GET response.
    /// </summary>
    private readonly long m_Uid;
    /// <summary>
    /// Work queue that OnGet, OnSet and OnNotify post to through AsyncExecute. The ValueTemplate
    /// leaves hold their own MessageOwner, passed to them where they are created.
    /// </summary>
    private readonly MessageOwner m_MessageOwner;

    public RC_HEADER HeaderInformation;
    /// <summary>
    /// Value tree that receives remote values through Invalidate. Its feature groups start null and
    /// are reached only through ?. calls, so any group that is never assigned is skipped.
    /// </summary>
    public DeviceInfo DeviceInformation;
    /// <summary>
    /// Readonly and possibly null. When it is null, ValidDevice is false for the whole lifetime of
    /// the object, so local changes are only cached and no message is ever sent.
    /// </summary>
    public readonly RCManager pManager;

    /// <summary>
    /// Cache that every OnLocal handler writes, even while the device is unknown to the manager.
    /// OnGet serializes this cache to answer feature queries.
    /// </summary>
    public RCDeviceJson DeviceInfoJson;

    /// <summary>
    /// Maps each listed AuxDeviceType to the RCCategoryID of the same suffix, one to one.
    /// UNKNOWN_DEVICE maps to the plain QUANTUM_AUX category.
    /// </summary>
    public static RCCategoryID GetAuxCategory(AuxDeviceType type)
    {
        switch (type)
        {
            case AuxDeviceType.UNKNOWN_DEVICE:
                return RCCategoryID.QUANTUM_AUX;
            case AuxDeviceType.DRADETIA_QUANTUM_50:
                return RCCategoryID.QUANTUM_AUX_50;
            case AuxDeviceType.DRADETIA_QUANTUM_50N:
                return RCCategoryID.QUANTUM_AUX_50N;
            case AuxDeviceType.DRADETIA_QUANTUM_50C:
                return RCCategoryID.QUANTUM_AUX_50C;
            case AuxDeviceType.DRADETIA_QUANTUM_100:
                return RCCategoryID.QUANTUM_AUX_100;
            case AuxDeviceType.DRADETIA_QUANTUM_100P:
                return RCCategoryID.QUANTUM_AUX_100P;
            case AuxDeviceType.DRADETIA_QUANTUM_100X:
                return RCCategoryID.QUANTUM_AUX_100X;
            case AuxDeviceType.DRADETIA_QUANTUM_100N:
                return RCCategoryID.QUANTUM_AUX_100N;
            case AuxDeviceType.DRADETIA_QUANTUM_100M2:
                return RCCategoryID.QUANTUM_AUX_100M2;
            case AuxDeviceType.DRADETIA_QUANTUM_200:
                return RCCategoryID.QUANTUM_AUX_200;
            case AuxDeviceType.DRADETIA_QUANTUM_250:
                return RCCategoryID.QUANTUM_AUX_250;
            case AuxDeviceType.DRADETIA_QUANTUM_120:
                return RCCategoryID.QUANTUM_AUX_120;
            case AuxDeviceType.DRADETIA_QUANTUM_255:
                return RCCategoryID.QUANTUM_AUX_255;
            // An enum value with no case fails the QE.Verify check. If execution continues past
            // that check, it falls through to the same QUANTUM_AUX result that UNKNOWN_DEVICE
            // gets.
            default:
                QE.Verify(false, $"Unknown AuxDeviceType: {type}");
                break;
        }

        return RCCategoryID.QUANTUM_AUX;
    }

    /// <summary>
    /// categoryID and pManager are optional. A null categoryID leaves both
    /// DeviceInformation.CategoryID and the cached category_id null. A null pManager makes every
    /// later ValidDevice call return false.
    /// </summary>
    public RCDevice(long uid, MessageOwner messageOwner, RCCategoryID? categoryID = null, RCManager pManager = null)
    {
        m_Uid = uid;
        m_MessageOwner = messageOwner;

        HeaderInformation = new RC_HEADER();
        DeviceInformation = new DeviceInfo(m_Uid, categoryID);
        this.pManager = pManager;

        // The cache starts with only uid and, when a category is given, category_id stored as a
        // long. Every other field is created lazily by the OnLocal handlers on first use.
        DeviceInfoJson = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = m_Uid,
                category_id = categoryID != null ? (long)categoryID : null
            }
        };
    }

    /// <summary>
    /// True only when a manager is attached and still reports this UID as existing. Every OnLocal
    /// handler checks this after updating the cache, so changes made while the device is unknown
    /// are kept locally but not sent.
    /// </summary>
    public bool ValidDevice()
    {
        return pManager != null && pManager.Exist(DeviceInformation.UID);
    }

    public MessageOwner GetMessageOwner()
    {
        return m_MessageOwner;
    }

    /// <summary>
    /// Pattern shared by every OnLocal handler: verify that the cache content exists, store the new
    /// value there, stop if the device is not valid, and otherwise send a fresh RCDeviceJson that
    /// carries only the UID and the changed field.
    /// </summary>
    public void OnLocalUUIDChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.uuid = value;
        // The cache write above has already happened at this point, so a later OnGet returns the
        // new value even when this check stops the send.
        if (!ValidDevice())
        {
            return;
        }

        // A separate message object is built so that the outgoing content holds only uid and uuid
        // rather than the whole cached state. It also gets a new, empty RC_HEADER.
        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                uuid = value,
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Same cache-then-send sequence as the UUID handler, applied to the fw_version field.
    /// </summary>
    public void OnLocalFwVersionChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.fw_version = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                fw_version = value,
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Converts the int with BitConvert.BitList before the content check. The same list instance is
    /// stored in the cache and placed in the outgoing message.
    /// </summary>
    public void OnLocalSpatialSoundAvailableModesChanged(in int value)
    {
        List<int> modes = BitConvert.BitList(value);
        QE.Verify(DeviceInfoJson.content != null);
        // spatial_sound is created only when missing. Later spatial-sound handlers therefore add
        // their fields to one shared cached object instead of replacing it.
        DeviceInfoJson.content.spatial_sound ??= new RCDeviceJson.DeviceInfo.SpatialSound();
        DeviceInfoJson.content.spatial_sound.available_modes = modes;
        if (!ValidDevice())
        {
            return;
        }

        // The outgoing spatial_sound object holds only available_modes. Active mode, room size and
        // head diameter cached earlier are not repeated in this message.
        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                spatial_sound = new RCDeviceJson.DeviceInfo.SpatialSound
                {
                    available_modes = modes,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes active_mode into the shared spatial_sound cache object and sends that field alone
    /// under the device UID.
    /// </summary>
    public void OnLocalSpatialSoundActiveModeChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.spatial_sound ??= new RCDeviceJson.DeviceInfo.SpatialSound();
        DeviceInfoJson.content.spatial_sound.active_mode = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                spatial_sound = new RCDeviceJson.DeviceInfo.SpatialSound
                {
                    active_mode = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes room_size into the shared spatial_sound cache object and sends only that field.
    /// </summary>
    public void OnLocalSpatialSoundRoomSizeChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.spatial_sound ??= new RCDeviceJson.DeviceInfo.SpatialSound();
        DeviceInfoJson.content.spatial_sound.room_size = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                spatial_sound = new RCDeviceJson.DeviceInfo.SpatialSound
                {
                    room_size = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes head_diameter into the shared spatial_sound cache object and sends only that field.
    /// </summary>
    public void OnLocalSpatialSoundHeadDiameterChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.spatial_sound ??= new RCDeviceJson.DeviceInfo.SpatialSound();
        DeviceInfoJson.content.spatial_sound.head_diameter = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                spatial_sound = new RCDeviceJson.DeviceInfo.SpatialSound
                {
                    head_diameter = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Locks the cached equalizer object. Storing the list and reading active_name for the message
    /// then happen together with respect to OnLocalActiveEqNameChanged, which takes the same lock.
    /// </summary>
    public void OnLocalAvailableEqListChanged(in List<string> value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.equalizer ??= new RCDeviceJson.DeviceInfo.Equalizer();
        // The early return inside the lock releases it, so the invalid-device path leaves no lock
        // held.
        lock (DeviceInfoJson.content.equalizer)
        {
            DeviceInfoJson.content.equalizer.available_list = value;
            if (!ValidDevice())
            {
                return;
            }

            // Unlike the name handler, this message also carries the cached active_name as it
            // stands. The receiver therefore gets the new list together with whichever name is
            // current in the cache.
            RCDeviceJson device = new RCDeviceJson
            {
                header = new RC_HEADER(),
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = DeviceInformation.UID,
                    equalizer = new RCDeviceJson.DeviceInfo.Equalizer
                    {
                        available_list = value,
                        active_name = DeviceInfoJson.content.equalizer.active_name,
                    }
                }
            };
            pManager?.SetDeviceInfo(device);
        }
    }

    /// <summary>
    /// Sets active_name under the same equalizer lock and sends only the name. The cached available
    /// list is not resent.
    /// </summary>
    public void OnLocalActiveEqNameChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.equalizer ??= new RCDeviceJson.DeviceInfo.Equalizer();
        lock (DeviceInfoJson.content.equalizer)
        {
            DeviceInfoJson.content.equalizer.active_name = value;
            if (!ValidDevice())
            {
                return;
            }

            RCDeviceJson device = new RCDeviceJson
            {
                header = new RC_HEADER(),
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = DeviceInformation.UID,
                    equalizer = new RCDeviceJson.DeviceInfo.Equalizer
                    {
                        active_name = value,
                    }
                }
            };
            pManager?.SetDeviceInfo(device);
        }
    }

    /// <summary>
    /// Lighting counterpart of the equalizer list handler. It locks the cached lighting object, and
    /// the message pairs the new list with the cached active_name.
    /// </summary>
    public void OnLocalAvailableLightingListChanged(in List<string> value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.lighting ??= new RCDeviceJson.DeviceInfo.Lighting();
        lock (DeviceInfoJson.content.lighting)
        {
            DeviceInfoJson.content.lighting.available_list = value;
            if (!ValidDevice())
            {
                return;
            }

            RCDeviceJson device = new RCDeviceJson
            {
                header = new RC_HEADER(),
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = DeviceInformation.UID,
                    lighting = new RCDeviceJson.DeviceInfo.Lighting
                    {
                        available_list = value,
                        active_name = DeviceInfoJson.content.lighting.active_name,
                    }
                }
            };
            pManager?.SetDeviceInfo(device);
        }
    }

    /// <summary>
    /// Sets the lighting active_name under the lighting lock and sends only that name.
    /// </summary>
    public void OnLocalActiveLightingNameChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.lighting ??= new RCDeviceJson.DeviceInfo.Lighting();
        lock (DeviceInfoJson.content.lighting)
        {
            DeviceInfoJson.content.lighting.active_name = value;
            if (!ValidDevice())
            {
                return;
            }

            RCDeviceJson device = new RCDeviceJson
            {
                header = new RC_HEADER(),
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = DeviceInformation.UID,
                    lighting = new RCDeviceJson.DeviceInfo.Lighting{
                        active_name = value,
                    },
                }
            };
            pManager?.SetDeviceInfo(device);
        }
    }

    /// <summary>
    /// Writes status into the shared lighting cache object, creating the object if it is missing,
    /// and sends only the status field.
    /// </summary>
    public void OnLocalActiveLightingStatusChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.lighting ??= new RCDeviceJson.DeviceInfo.Lighting();
        DeviceInfoJson.content.lighting.status = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                lighting = new RCDeviceJson.DeviceInfo.Lighting
                {
                    status = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes brightness into the shared lighting cache object and sends only that field under the
    /// device UID.
    /// </summary>
    public void OnLocalBirghtnessChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.lighting ??= new RCDeviceJson.DeviceInfo.Lighting();
        DeviceInfoJson.content.lighting.brightness = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                lighting = new RCDeviceJson.DeviceInfo.Lighting
                {
                    brightness = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Creates two levels on demand, microphone and then its equalizer. The lock is on this nested
    /// equalizer object, which is separate from the lock the top-level equalizer handlers take.
    /// </summary>
    public void OnLocalAvailableMicEqListChanged(in List<string> value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.equalizer ??= new RCDeviceJson.DeviceInfo.Equalizer();
        lock (DeviceInfoJson.content.microphone.equalizer)
        {
            DeviceInfoJson.content.microphone.equalizer.available_list = value;
            if (!ValidDevice())
            {
                return;
            }

            // The message nests the list under microphone.equalizer and adds the cached microphone
            // equalizer active_name, mirroring the top-level list handler.
            RCDeviceJson device = new RCDeviceJson
            {
                header = new RC_HEADER(),
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = DeviceInformation.UID,
                    microphone = new RCDeviceJson.DeviceInfo.Microphone
                    {
                        equalizer = new RCDeviceJson.DeviceInfo.Equalizer
                        {
                            available_list = value,
                            active_name = DeviceInfoJson.content.microphone.equalizer.active_name
                        }
                    }
                }
            };
            pManager?.SetDeviceInfo(device);
        }
    }

    /// <summary>
    /// Sets the microphone equalizer active_name under the nested equalizer lock and sends only
    /// that name.
    /// </summary>
    public void OnLocalActiveMicEqNameChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.equalizer ??= new RCDeviceJson.DeviceInfo.Equalizer();
        lock (DeviceInfoJson.content.microphone.equalizer)
        {
            DeviceInfoJson.content.microphone.equalizer.active_name = value;
            if (!ValidDevice())
            {
                return;
            }

            RCDeviceJson device = new RCDeviceJson
            {
                header = new RC_HEADER(),
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = DeviceInformation.UID,
                    microphone = new RCDeviceJson.DeviceInfo.Microphone
                    {
                        equalizer = new RCDeviceJson.DeviceInfo.Equalizer
                        {
                            active_name = value,
                        }
                    }
                }
            };
            pManager?.SetDeviceInfo(device);
        }
    }

    /// <summary>
    /// Stores the given MicrophoneStatus object by reference in the cache, and the same reference
    /// goes into the outgoing message.
    /// </summary>
    public void OnLocalMicStatusChanged(in RCDeviceJson.DeviceInfo.MicrophoneStatus value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.status = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    status = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the microphone available field into the cache and sends only that field.
    /// </summary>
    public void OnLocalMicAvailableChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.available = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    available = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// The value is written to the microphone gain field, both in the cache and in the message.
    /// </summary>
    public void OnLocalMicVolumeChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.gain = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    gain = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Stores and sends the given AudioVoiceMonitor object as a whole, so all of its fields travel
    /// together.
    /// </summary>
    public void OnLocalMicAudioVoiceMonitorChanged(in RCDeviceJson.DeviceInfo.AudioVoiceMonitor value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.audio_voice_monitor = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    audio_voice_monitor = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes sidetone into the shared microphone cache object and sends only that field.
    /// </summary>
    public void OnLocalMicSideToneChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.sidetone = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    sidetone = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes noise_reduction into the shared microphone cache object and sends only that field.
    /// </summary>
    public void OnLocalNoiseReductionChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.noise_reduction = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    noise_reduction = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes noise_cancelling into the shared microphone cache object and sends only that field.
    /// </summary>
    public void OnLocalNoiseCancellingChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.noise_cancelling = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    noise_cancelling = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Stores the new polar pattern name list without taking a lock and sends only the list.
    /// </summary>
    public void OnLocalPolarPatternNameListChanged(in List<string> value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.polar_pattern_name_list = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    polar_pattern_name_list = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes active_polar_pattern_name into the microphone cache object and sends only that field.
    /// </summary>
    public void OnLocalActivePolarPatternNameChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.microphone ??= new RCDeviceJson.DeviceInfo.Microphone();
        DeviceInfoJson.content.microphone.active_polar_pattern_name = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                microphone = new RCDeviceJson.DeviceInfo.Microphone
                {
                    active_polar_pattern_name = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Same BitConvert.BitList conversion as the spatial-sound modes handler. The resulting list
    /// instance is shared by the ambient_sound_control cache and the message.
    /// </summary>
    public void OnLocalAmbientSoundControlAvailableModesChanged(in int value)
    {
        List<int> modes = BitConvert.BitList(value);
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.ambient_sound_control ??= new RCDeviceJson.DeviceInfo.AmbientSoundControl();
        DeviceInfoJson.content.ambient_sound_control.available_modes = modes;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                ambient_sound_control = new RCDeviceJson.DeviceInfo.AmbientSoundControl
                {
                    available_modes = modes,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// The value is written to the mode field of ambient_sound_control, in the cache and in the
    /// message.
    /// </summary>
    public void OnLocalAmbientSoundControlInfoChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.ambient_sound_control ??= new RCDeviceJson.DeviceInfo.AmbientSoundControl();
        DeviceInfoJson.content.ambient_sound_control.mode = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                ambient_sound_control = new RCDeviceJson.DeviceInfo.AmbientSoundControl
                {
                    mode = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the volume status field, creating the cached volume object if it is missing, and
    /// sends only that field.
    /// </summary>
    public void OnLocalVolumeStatusChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.volume ??= new RCDeviceJson.DeviceInfo.Volume();
        DeviceInfoJson.content.volume.status = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                volume = new RCDeviceJson.DeviceInfo.Volume
                {
                    status = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the volume value field into the shared volume cache object and sends only that field.
    /// </summary>
    public void OnLocalVolumeValueChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null); 
        DeviceInfoJson.content.volume ??= new RCDeviceJson.DeviceInfo.Volume();
        DeviceInfoJson.content.volume.value = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                volume = new RCDeviceJson.DeviceInfo.Volume
                {
                    value = value,
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// color is a top-level field of content, so no sub-object needs to be created before writing
    /// it.
    /// </summary>
    public void OnLocalColorChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.color = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                color = value,
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the top-level friendly_name into the cache and sends only that field.
    /// </summary>
    public void OnLocalFriendlyNameChanged(in string value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.friendly_name = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                friendly_name = value,
                
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the top-level connect_type into the cache and sends only that field.
    /// </summary>
    public void OnLocalConnectTypeChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.connect_type = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                connect_type = value,
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the top-level signal_strength into the cache and sends only that field.
    /// </summary>
    public void OnLocalSignalStrengthChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.signal_strength = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                signal_strength = value,
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Creates battery and battery.single as needed, then writes is_charging. The message nests the
    /// value two levels deep to match the cache layout.
    /// </summary>
    public void OnLocalSingleBatteryStatusChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.single ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.single.is_charging = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new  RCDeviceJson.DeviceInfo.Battery
                {
                    single = new  RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        is_charging = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the single battery value, creating both battery levels as needed, and sends it nested
    /// under battery.single.
    /// </summary>
    public void OnLocalSingleBatteryValueChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.single ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.single.value = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new  RCDeviceJson.DeviceInfo.Battery
                {
                    single = new  RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        value = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Left-side counterpart of the single battery status handler, writing is_charging under
    /// battery.left.
    /// </summary>
    public void OnLocalLeftBatteryStatusChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.left ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.left.is_charging = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new  RCDeviceJson.DeviceInfo.Battery
                {
                    left = new  RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        is_charging = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the left battery value under battery.left and sends only that nested field.
    /// </summary>
    public void OnLocalLeftBatteryValueChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null); 
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.left ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.left.value = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new  RCDeviceJson.DeviceInfo.Battery
                {
                    left = new  RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        value = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes is_charging under battery.right and sends only that nested field.
    /// </summary>
    public void OnLocalRightBatteryStatusChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.right ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.right.is_charging = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new  RCDeviceJson.DeviceInfo.Battery
                {
                    right = new  RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        is_charging = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the right battery value under battery.right and sends only that nested field.
    /// </summary>
    public void OnLocalRightBatteryValueChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.right ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.right.value = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new  RCDeviceJson.DeviceInfo.Battery
                {
                    right = new  RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        value = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }


    public void OnLocalCaseBatteryStatusChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.@case ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.@case.is_charging = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new RCDeviceJson.DeviceInfo.Battery
                {
                    @case = new RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        is_charging = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the case battery value under battery.case and sends only that nested field.
    /// </summary>
    public void OnLocalCaseBatteryValueChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.battery ??= new RCDeviceJson.DeviceInfo.Battery();
        DeviceInfoJson.content.battery.@case ??= new RCDeviceJson.DeviceInfo.Battery.Status();
        DeviceInfoJson.content.battery.@case.value = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                battery = new RCDeviceJson.DeviceInfo.Battery
                {
                    @case = new RCDeviceJson.DeviceInfo.Battery.Status
                    {
                        value = value
                    }
                }
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Writes the top-level game_chat_balance field and sends only that field.
    /// </summary>
    public void OnLocalGameChangeBalanceChanged(in int value)
    {
        QE.Verify(DeviceInfoJson.content != null);
        DeviceInfoJson.content.game_chat_balance = value;
        if (!ValidDevice())
        {
            return;
        }

        RCDeviceJson device = new RCDeviceJson
        {
            header = new RC_HEADER(),
            content = new RCDeviceJson.DeviceInfo
            {
                uid = DeviceInformation.UID,
                game_chat_balance = value
            }
        };
        pManager?.SetDeviceInfo(device);
    }

    /// <summary>
    /// Answers a feature query on the work thread. The reply carries the cached header, the
    /// request's msg_id when present, and a content object with the UID plus each requested path
    /// copied from the serialized cache.
    /// </summary>
    public void OnGet(GetDeviceMsgTemplate msg)
    {
        m_MessageOwner.AsyncExecute(() =>
        {
            // Both content and feature_list must be present. These checks run inside the queued
            // action, after OnGet itself has already returned.
            QE.Verify(msg.content != null);
            QE.Verify(msg.content.feature_list != null);
            JsonObject rootObject = new JsonObject();

            // The header comes from DeviceInfoJson.header, not from the request.
            rootObject["header"] = JsonSerializer.SerializeToNode(DeviceInfoJson.header)?.AsObject();
            // msg_id is written only when the request supplied one, so a request without msg_id
            // gets a reply without it.
            if (msg.msg_id != null)
            {
                rootObject["msg_id"] = msg.msg_id;
            }

            JsonObject contentObj = new JsonObject();
            rootObject["content"] = contentObj;

            // uid is always written from m_Uid, whatever the feature list contains.
            contentObj["uid"] = m_Uid;
            // The whole cache content is serialized once per request, and every requested path is
            // then read from that single snapshot.
            JsonNode? deviceInfo = JsonSerializer.SerializeToNode(DeviceInfoJson.content);
            QE.Verify(deviceInfo != null);

            // Each feature is a slash-separated path into the snapshot. For example,
            // "microphone/equalizer/active_name" becomes [microphone, equalizer, active_name], and
            // ParseObject merges that subtree into contentObj. A false result for a missing path
            // is not acted on here, so the reply simply lacks that part.
            foreach (string feature in msg.content.feature_list)
            {
                // A fresh list is built for every feature because ParseObject removes segments
                // from the list as it recurses.
                List<string> featurePathList = [.. feature.Split('/')];

                ParseObject(featurePathList, deviceInfo, ref contentObj);
            }

            rootObject.Remove("feature_list");
            // The reply is sent through the manager as GET_DEVICE_INFO_RESP. With no manager,
            // nothing is sent.
            pManager?.SendJson(QERCMsgType.GET_DEVICE_INFO_RESP, rootObject.ToJsonString());
        });
    }

    /// <summary>
    /// Recursively copies one path from src into result, creating intermediate objects along the
    /// way. It returns false for an empty path or when a segment is absent.
    /// </summary>
    public bool ParseObject(List<string> featurePathList, JsonNode src, ref JsonObject result)
    {
        if (featurePathList.Count == 0)
        {
            return false;
        }

        string name = featurePathList[0];
        // JsonObject's indexer yields null both for a missing key and for a key whose value is
        // JSON null, so both cases take the not-found branch. Every segment before the last must
        // resolve to a JSON object for this lookup to apply.
        JsonNode? node = src[name];
        if (node == null)
        {
            Log.Error("[RC] Get node name is not found!" + name + "!");
            return false;
        }

        // Last segment: a deep clone is stored because a JsonNode can have only one parent, and
        // node still belongs to src.
        if (featurePathList.Count == 1)
        {
            result[name] = node.DeepClone();
        }
        else
        {
            // An existing entry is reused, so two features sharing a prefix, such as volume/value
            // and volume/status, end up in one volume object.
            if (!result.ContainsKey(name))
            {
                // The empty object is added before the recursion. If a deeper segment is then
                // missing, the reply still contains the empty parent; for example, "volume/xyz"
                // leaves "volume": {} in the content.
                JsonObject jsonObject = new JsonObject();
                result[name] = jsonObject;
            }

            // Removes the consumed segment, which mutates the caller's list. That is why OnGet
            // builds a new list for every feature.
            featurePathList.RemoveAt(0);

            // An entry cloned earlier as a whole object, for example from the feature "volume", is
            // reused here. The deeper path then overwrites its leaf with the same value.
            JsonObject? resultObj = result[name]?.AsObject();
            QE.Verify(resultObj != null);

            // A failure deeper down propagates false without removing anything already added to
            // result.
            if (!ParseObject(featurePathList, node, ref resultObj))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Handles a set request. It echoes the raw message back as SET_DEVICE_INFO_RESP, applies the
    /// content to the value tree as remote values with bResp false, and then calls RemoteUpdate on
    /// the cache.
    /// </summary>
    public void OnSet(string msg, RCDeviceJson deviceInfo)
    {
        // Requests without content are dropped before anything is queued, so no response is sent
        // for them.
        if (deviceInfo.content == null)
        {
            return;
        }

        // The raw text is parsed separately from deviceInfo because the response echoes the
        // request as received. A JSON literal null yields null and also ends here without a reply.
        // Parsing happens outside the try block below.
        JsonObject? rootObject = JsonNode.Parse(msg)?.AsObject();
        if (rootObject == null)
        {
            return;
        }

        m_MessageOwner.AsyncExecute(() =>
        {
            // The response is sent before the values are applied, so it goes out even if
            // Invalidate or RemoteUpdate throws.
            pManager?.SendJson(QERCMsgType.SET_DEVICE_INFO_RESP, rootObject.ToJsonString());
            try
            {
                // bResp false makes every leaf whose value differs adopt the received value and
                // fire OnRemoteValueChanged. RemoteUpdate runs only after the whole tree has been
                // updated.
                DeviceInformation.Invalidate(deviceInfo.content, false);
                DeviceInfoJson.RemoteUpdate(this);
            }
            catch (Exception e)
            {
                // Failures are logged together with the original message text and otherwise
                // swallowed. The response has already been sent by this point.
                Log.Warning("[RC] Set exception: " + e.Message + "\n" + msg);
            }
        });
    }

    /// <summary>
    /// Applies received content with bResp true. In ValueTemplate.RemoteValueChanged this acts as a
    /// confirmation check for pending local sets rather than an overwrite of Value.
    /// </summary>
    public void OnNotify(RCDeviceJson deviceInfo)
    {
        // Messages without content are ignored before anything is queued.
        if (deviceInfo.content == null)
        {
            return;
        }

        m_MessageOwner.AsyncExecute(() => DeviceInformation.Invalidate(deviceInfo.content, true));
    }

    /// <summary>
    /// Tree of ValueTemplate leaves grouped by feature. The group references start null and are
    /// assigned outside this class, and Invalidate reaches only the groups that are set.
    /// </summary>
    public class DeviceInfo
    {
        public long UID;
        /// <summary>
        /// Stored as a long to match category_id in the JSON cache. It is null when no category was
        /// given.
        /// </summary>
        public long? CategoryID;

        public StringValue UUID;
        public StringValue FwVersion;

        public StringValue FriendlyName;
        public IntValue Color;
        public IntValue ConnectType;

        public Volume VolumeInfo;
        public Battery BatteryInfo;
        public IntValue SignalStrength;

        public SpatialSound SpatialSoundInfo;
        public Microphone MicrophoneInfo;
        public Equalizer EqualizerInfo;
        public Lighting LightingInfo;

        public AmbientSoundControl AmbientSoundControlInfo;

        public IntValue GameChatBalance;

        public DeviceInfo(long uid, RCCategoryID? categoryID = null)
        {
            UID = uid;
            CategoryID = categoryID != null ? (long)categoryID : null;
        }

        /// <summary>
        /// Routes received content to the volume, spatial sound, microphone, equalizer, lighting
        /// and ambient sound control groups and to the game chat balance leaf. Other fields in
        /// deviceInfo, such as battery or friendly_name, are not routed from here.
        /// </summary>
        public void Invalidate(RCDeviceJson.DeviceInfo deviceInfo, bool bResp)
        {
            if (deviceInfo == null)
            {
                return;
            }

            VolumeInfo?.Invalidate(deviceInfo.volume, bResp);

            SpatialSoundInfo?.Invalidate(deviceInfo.spatial_sound, bResp);
            MicrophoneInfo?.Invalidate(deviceInfo.microphone, bResp);
            EqualizerInfo?.Invalidate(deviceInfo.equalizer, bResp);
            LightingInfo?.Invalidate(deviceInfo.lighting, bResp);

            AmbientSoundControlInfo?.Invalidate(deviceInfo.ambient_sound_control, bResp);

            // A null field means it was absent from the message. The check ensures the nullable
            // value exists before the cast.
            if (deviceInfo.game_chat_balance != null)
            {
                GameChatBalance?.RemoteValueChanged((int)deviceInfo.game_chat_balance, bResp);
            }
        }

        /// <summary>
        /// One synchronized value. Value holds the latest known state, and local edits are batched
        /// and reported through OnLocalValueChanged. Remote data either overwrites Value or, when
        /// marked as a response, confirms or re-triggers the pending local set. State changes run
        /// on the MessageOwner work thread, which RemoteValueChanged and Destroy verify.
        /// </summary>
        public abstract class ValueTemplate<_ValueType>
        {
            /// <summary>
            /// Compares an incoming value with Value. Subclasses decide what counts as equal, and
            /// that decides both when a local edit is sent and when a pending set counts as
            /// confirmed.
            /// </summary>
            protected abstract bool Equal(_ValueType value);
            public _ValueType Value { get; set; }
            /// <summary>
            /// Called with the new Value after a remote change that is not a response.
            /// </summary>
            public OnRCValueChanged<_ValueType> OnRemoteValueChanged { get; set; }
            /// <summary>
            /// Called on the work thread with the current Value when the 30 ms batching timer
            /// fires. This is the only point where a local edit leaves the object.
            /// </summary>
            public OnRCValueChanged<_ValueType> OnLocalValueChanged { get; set; }

            /// <summary>
            /// True from the first differing local edit until one of three events clears it: a
            /// matching remote value, a differing response, or the 1000 ms timeout. While it is
            /// true, further local edits only update Value and start no new send.
            /// </summary>
            private bool m_bWaitSetResp = false;
            /// <summary>
            /// One-shot timer that delays the send, so a burst of local edits produces a single
            /// OnLocalValueChanged carrying the latest Value.
            /// </summary>
            private readonly Timer m_LocalSetTimer = new Timer();
            /// <summary>
            /// One-shot timer started after each send. If it elapses before a matching value
            /// arrives, the wait flag is cleared.
            /// </summary>
            private readonly Timer m_LocalSetFailTimer = new Timer();

            private readonly MessageOwner m_MessageOwner;

            public ValueTemplate(MessageOwner messageOwner)
            {
                // With AutoReset false, each Start produces exactly one Elapsed event.
                m_LocalSetTimer.AutoReset = false;
                m_LocalSetTimer.Interval = 30; // ms
                m_LocalSetTimer.Elapsed += OnLocalSet;

                // Same one-shot setup for the fail timer, with a 1000 ms interval.
                m_LocalSetFailTimer.AutoReset = false;
                m_LocalSetFailTimer.Interval = 1000;
                m_LocalSetFailTimer.Elapsed += OnLocalSetFail;

                m_MessageOwner = messageOwner;
            }

            /// <summary>
            /// Must run on the work thread. It drops both callbacks and stops, unhooks and disposes
            /// both timers. A System.Timers.Timer cannot be restarted after Dispose, so no local
            /// edit or response may reach the object afterwards.
            /// </summary>
            public void Destroy()
            {
                QE.Verify(m_MessageOwner.IsWorkThread());

                lock (this)
                {
                    OnRemoteValueChanged = null;
                    OnLocalValueChanged = null;

                    m_LocalSetTimer.Stop();
                    m_LocalSetTimer.Elapsed -= OnLocalSet;
                    m_LocalSetTimer.Dispose();

                    m_LocalSetFailTimer.Stop();
                    m_LocalSetFailTimer.Elapsed -= OnLocalSetFail;
                    m_LocalSetFailTimer.Dispose();
                }
            }

            /// <summary>
            /// Three cases. A value equal to Value ends any pending set. A different value that is
            /// not a response overwrites Value and fires OnRemoteValueChanged. A different response
            /// while a set is pending clears the wait and restarts the 30 ms timer, so the current
            /// Value is sent again; a different response when nothing is pending is ignored.
            /// </summary>
            public void RemoteValueChanged(_ValueType value, bool bResp)
            {
                QE.Verify(m_MessageOwner.IsWorkThread());

                if (!Equal(value))
                {
                    if (bResp)
                    {
                        // Example: Value is 11 and the set for 11 is out. The user moves to 12,
                        // which only updates Value because the wait flag is set. A response
                        // carrying 11 now differs from 12, so the timer is re-armed and 12 is
                        // sent.
                        if (m_bWaitSetResp)
                        {
                            m_bWaitSetResp = false;
                            m_LocalSetFailTimer.Stop();

                            // The timer is started only if it is not already running, so an
                            // already scheduled tick is left unchanged.
                            if (!m_LocalSetTimer.Enabled)
                            {
                                m_LocalSetTimer.Start();
                            }
                        }
                    }
                    else
                    {
                        // Remote data replaces Value even while a local set is pending. The wait
                        // flag and both timers are left untouched.
                        Value = value;
                        OnRemoteValueChanged?.Invoke(Value);
                    }
                }
                else
                {
                    // A matching value, whether or not it is marked as a response, ends the wait
                    // and cancels the timeout.
                    m_bWaitSetResp = false;
                    m_LocalSetFailTimer.Stop();
                }
            }

            /// <summary>
            /// Runs the update through the MessageOwner, and an edit equal to Value is dropped.
            /// Example: Value is 5 and edits 10 then 11 arrive within 30 ms. The first sets Value
            /// to 10, raises the wait flag and starts the timer. The second only sets Value to 11,
            /// so a single send of 11 follows.
            /// </summary>
            public void LocalValueChanged(_ValueType value)
            {
                m_MessageOwner.AsyncExecute(() =>
                {
                    if (!Equal(value))
                    {
                        Value = value;

                        if (!m_bWaitSetResp)
                        {
                            m_bWaitSetResp = true;

                            if (!m_LocalSetTimer.Enabled)
                            {
                                m_LocalSetTimer.Start();
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Elapsed fires on a thread-pool thread, so the send is posted back to the work
            /// thread. The 1000 ms fail timer starts only after OnLocalValueChanged has run.
            /// </summary>
            private void OnLocalSet(object? pSender, ElapsedEventArgs e)
            {
                m_MessageOwner.AsyncExecute(() =>
                {
                    QE.Verify(Value != null);

                    OnLocalValueChanged?.Invoke(Value);

                    m_LocalSetFailTimer.Start();
                });
            }

            /// <summary>
            /// Logs the timeout from the timer thread and clears the wait flag on the work thread.
            /// Value keeps the local edit and is not resent, so only the next edit that differs
            /// from it starts a new send.
            /// </summary>
            private void OnLocalSetFail(object? pSender, ElapsedEventArgs e)
            {
                Log.Warning($"[RC] Local set timeout({this})");

                m_MessageOwner.AsyncExecute(() => { m_bWaitSetResp = false; });
            }
        }

        /// <summary>
        /// Leaf for unsigned values, compared with == on uint.
        /// </summary>
        public class UintValue(MessageOwner messageOwner) : ValueTemplate<uint>(messageOwner)
        {
            protected override bool Equal(uint value)
            {
                return Value == value;
            }
        }

        /// <summary>
        /// Leaf for int values, compared with == on int.
        /// </summary>
        public class IntValue(MessageOwner messageOwner) : ValueTemplate<int>(messageOwner)
        {
            protected override bool Equal(int value)
            {
                return Value == value;
            }
        }

        /// <summary>
        /// List&lt;T&gt;.Equals is reference equality, so only the same list instance counts as
        /// equal. A freshly deserialized list with the same items is treated as different. Value
        /// must be assigned before the first comparison to pass the check.
        /// </summary>
        public class IntListValue(MessageOwner messageOwner) : ValueTemplate<List<int>>(messageOwner)
        {
            protected override bool Equal(List<int> value)
            {
                QE.Verify(Value != null);
                return Value.Equals(value);
            }
        }

        /// <summary>
        /// string == compares contents ordinally, so two strings with the same characters count as
        /// equal.
        /// </summary>
        public class StringValue(MessageOwner messageOwner) : ValueTemplate<string>(messageOwner)
        {
            protected override bool Equal(string value)
            {
                return Value == value;
            }
        }

        /// <summary>
        /// Same reference-equality comparison as IntListValue, applied to string lists.
        /// </summary>
        public class StringListValue(MessageOwner messageOwner) : ValueTemplate<List<string>>(messageOwner)
        {
            protected override bool Equal(List<string> value)
            {
                QE.Verify(Value != null);
                return Value.Equals(value);
            }
        }

        /// <summary>
        /// Pair of int leaves for the volume feature, fed from the volume part of a received
        /// message.
        /// </summary>
        public class Volume
        {
            public IntValue Value;
            public IntValue Status;

            /// <summary>
            /// Forwards only the fields present in the message. Null fields and unset leaves are
            /// skipped.
            /// </summary>
            public void Invalidate(RCDeviceJson.DeviceInfo.Volume pVolume, bool bResp)
            {
                if (pVolume != null)
                {
                    if (pVolume.value != null)
                    {
                        Value?.RemoteValueChanged((int)pVolume.value, bResp);
                    }

                    if (pVolume.status != null)
                    {
                        Status?.RemoteValueChanged((int)pVolume.status, bResp);
                    }
                }
            }

            /// <summary>
            /// Destroys each leaf that exists and then clears the references, so a second call
            /// finds nothing left to destroy.
            /// </summary>
            public void Destroy()
            {
                Value?.Destroy();
                Status?.Destroy();

                Value = null;
                Status = null;
            }
        }

        /// <summary>
        /// Four Status groups, one per battery slot. The class has no Invalidate, so battery data
        /// does not flow in through DeviceInfo.Invalidate.
        /// </summary>
        public class Battery
        {
            public Status Single;
            public Status Left;
            public Status Right;
            public Status Case;

            /// <summary>
            /// Destroys each slot that exists, then clears all four references.
            /// </summary>
            public void Destroy()
            {
                Single?.Destroy();
                Left?.Destroy();
                Right?.Destroy();
                Case?.Destroy();

                Single = null;
                Left = null;
                Right = null;
                Case = null;
            }

            public class Status
            {
                public IntValue Value;
                public IntValue IsCharging;

                /// <summary>
                /// Both leaves are always created here, which is why Status.Destroy calls them
                /// without null checks.
                /// </summary>
                public Status(MessageOwner messageOwner)
                {
                    Value = new IntValue(messageOwner);
                    IsCharging = new IntValue(messageOwner);
                }

                public void Destroy()
                {
                    Value.Destroy();
                    IsCharging.Destroy();
                }
            }
        }

        /// <summary>
        /// Four int leaves. Invalidate forwards active mode, room size and head diameter, and gives
        /// AvailableModes no value.
        /// </summary>
        public class SpatialSound
        {
            public IntValue AvailableModes;
            public IntValue ActiveMode;
            public IntValue RoomSize;
            public IntValue HeadDiameter;

            /// <summary>
            /// A null argument or null field means no change for that leaf.
            /// </summary>
            public void Invalidate(RCDeviceJson.DeviceInfo.SpatialSound pSpatialSound, bool bResp)
            {
                if (pSpatialSound != null)
                {
                    if (pSpatialSound.active_mode != null)
                    {
                        ActiveMode?.RemoteValueChanged((int)pSpatialSound.active_mode, bResp);
                    }

                    if (pSpatialSound.room_size != null)
                    {
                        RoomSize?.RemoteValueChanged((int)pSpatialSound.room_size, bResp);
                    }

                    if (pSpatialSound.head_diameter != null)
                    {
                        HeadDiameter?.RemoteValueChanged((int)pSpatialSound.head_diameter, bResp);
                    }
                }
            }

            public void Destroy()
            {
                AvailableModes?.Destroy();
                ActiveMode?.Destroy();
                RoomSize?.Destroy();
                HeadDiameter?.Destroy();

                AvailableModes = null;
                ActiveMode = null;
                RoomSize = null;
                HeadDiameter = null;
            }
        }

        /// <summary>
        /// Nested under Microphone.Status. Its Invalidate is reached only when the message's
        /// microphone.status is present.
        /// </summary>
        public class MicrophoneStatus
        {
            public IntValue Status;
            public IntValue Visible;
            
            public void Invalidate(RCDeviceJson.DeviceInfo.MicrophoneStatus pMicrophoneStatus, bool bResp)
            {
                if (pMicrophoneStatus != null)
                {
                    if (pMicrophoneStatus.status != null)
                    {
                        Status?.RemoteValueChanged((int)pMicrophoneStatus.status, bResp);
                    }

                    if (pMicrophoneStatus.visible != null)
                    {
                        Visible?.RemoteValueChanged((int)pMicrophoneStatus.visible, bResp);
                    }
                }
            }

            /// <summary>
            /// Destroys both leaves if present and clears the references.
            /// </summary>
            public void Destroy()
            {
                Status?.Destroy();
                Visible?.Destroy();

                Status = null;
                Visible = null;
            }
        }

        /// <summary>
        /// Nested groups (status, equalizer, audio voice monitor) are handed their whole
        /// sub-message and unpack their own fields, while the plain int and string leaves are fed
        /// directly. PolarPatternNameList receives nothing from Invalidate.
        /// </summary>
        public class Microphone
        {
            public MicrophoneStatus Status;
            public IntValue Available;
            public IntValue Gain;
            public AudioVoiceMonitor AudioVoiceMonitor;
            public IntValue Sidetone;
            public IntValue NoiseReduction;
            public IntValue NoiseCancelling;
            public Equalizer Equalizer;
            public StringListValue PolarPatternNameList;
            public StringValue ActivePolarPatternName;

            /// <summary>
            /// The inner Equalizer is the same class as the top-level one, so it applies active
            /// name before available list here too.
            /// </summary>
            public void Invalidate(RCDeviceJson.DeviceInfo.Microphone pMicrophone, bool bResp)
            {
                if (pMicrophone != null)
                {
                    if (pMicrophone.status != null)
                    {
                        Status?.Invalidate(pMicrophone.status, bResp);
                    }
                    
                    if (pMicrophone.equalizer != null)
                    {
                        Equalizer?.Invalidate(pMicrophone.equalizer, bResp);
                    }
                    
                    if (pMicrophone.available != null)
                    {
                        Available?.RemoteValueChanged((int)pMicrophone.available, bResp);
                    }
                    
                    if (pMicrophone.gain != null)
                    {
                        Gain?.RemoteValueChanged((int)pMicrophone.gain, bResp);
                    }
                    
                    if (pMicrophone.audio_voice_monitor != null)
                    {
                        // AudioVoiceMonitor exposes RemoteValueChanged instead of Invalidate but
                        // follows the same per-field pattern.
                        AudioVoiceMonitor?.RemoteValueChanged(pMicrophone.audio_voice_monitor, bResp);
                    }
                    
                    if (pMicrophone.sidetone != null)
                    {
                        Sidetone?.RemoteValueChanged((int)pMicrophone.sidetone, bResp);
                    }

                    if (pMicrophone.noise_reduction != null)
                    {
                        NoiseReduction?.RemoteValueChanged((int)pMicrophone.noise_reduction, bResp);
                    }

                    if (pMicrophone.noise_cancelling != null)
                    {
                        NoiseCancelling?.RemoteValueChanged((int)pMicrophone.noise_cancelling, bResp);
                    }

                    if (pMicrophone.active_polar_pattern_name != null)
                    {
                        ActivePolarPatternName?.RemoteValueChanged(pMicrophone.active_polar_pattern_name, bResp);
                    }
                }
            }

            /// <summary>
            /// Destroys nested groups and leaves alike, then clears every reference so a repeated
            /// call does nothing.
            /// </summary>
            public void Destroy()
            {
                Status?.Destroy();
                Available?.Destroy();
                Gain?.Destroy();
                AudioVoiceMonitor?.Destroy();
                Sidetone?.Destroy();
                NoiseReduction?.Destroy();
                NoiseCancelling?.Destroy();
                Equalizer?.Destroy();
                PolarPatternNameList?.Destroy();
                ActivePolarPatternName?.Destroy();

                Status = null;
                Available = null;
                Gain = null;
                AudioVoiceMonitor = null;
                Sidetone = null;
                NoiseReduction = null;
                NoiseCancelling = null;
                Equalizer = null;
                PolarPatternNameList = null;
                ActivePolarPatternName = null;
            }
        }

        /// <summary>
        /// One int leaf and two uint colour leaves, filled from the audio_voice_monitor
        /// sub-message.
        /// </summary>
        public class AudioVoiceMonitor
        {
            public IntValue Value;
            public UintValue AudioColor;
            public UintValue VoiceColor;

            public void RemoteValueChanged(RCDeviceJson.DeviceInfo.AudioVoiceMonitor pAudioVoiceMonitor, bool bResp)
            {
                if (pAudioVoiceMonitor != null)
                {
                    if (pAudioVoiceMonitor.value != null)
                    {
                        Value?.RemoteValueChanged((int)pAudioVoiceMonitor.value, bResp);
                    }

                    if (pAudioVoiceMonitor.audio_color != null)
                    {
                        // The colour fields go to UintValue leaves, which is why they are cast to
                        // uint instead of int.
                        AudioColor?.RemoteValueChanged((uint)pAudioVoiceMonitor.audio_color, bResp);
                    }

                    if (pAudioVoiceMonitor.voice_color != null)
                    {
                        VoiceColor?.RemoteValueChanged((uint)pAudioVoiceMonitor.voice_color, bResp);
                    }
                }
            }

            public void Destroy()
            {
                Value?.Destroy();
                AudioColor?.Destroy();
                VoiceColor?.Destroy();

                Value = null;
                AudioColor = null;
                VoiceColor = null;
            }
        }

        /// <summary>
        /// Used both at top level and inside Microphone, with the same field handling in both
        /// places.
        /// </summary>
        public class Equalizer
        {
            public StringListValue AvailableList;
            public StringValue ActiveName;

            public void Invalidate(RCDeviceJson.DeviceInfo.Equalizer pEqualizer, bool bResp)
            {
                if (pEqualizer != null)
                {
                    // active_name is applied before available_list. The leaves update
                    // independently, so a listener on ActiveName can see the new name before the
                    // list changes.
                    if (pEqualizer.active_name != null)
                    {
                        ActiveName?.RemoteValueChanged(pEqualizer.active_name, bResp);
                    }

                    if (pEqualizer.available_list != null)
                    {
                        AvailableList?.RemoteValueChanged(pEqualizer.available_list, bResp);
                    }
                }
            }

            public void Destroy()
            {
                AvailableList?.Destroy();
                ActiveName?.Destroy();

                AvailableList = null;
                ActiveName = null;
            }
        }

        /// <summary>
        /// Forwards all four lighting fields: status and brightness first, then active name and
        /// available list.
        /// </summary>
        public class Lighting
        {
            public IntValue Status;
            public IntValue Brightness;
            public StringListValue AvailableList;
            public StringValue ActiveName;

            public void Invalidate(RCDeviceJson.DeviceInfo.Lighting pLighting, bool bResp)
            {
                if (pLighting != null)
                {
                    if (pLighting.status != null)
                    {
                        Status?.RemoteValueChanged((int)pLighting.status, bResp);
                    }

                    if (pLighting.brightness != null)
                    {
                        Brightness?.RemoteValueChanged((int)pLighting.brightness, bResp);
                    }

                    if (pLighting.active_name != null)
                    {
                        ActiveName?.RemoteValueChanged(pLighting.active_name, bResp);
                    }

                    if (pLighting.available_list != null)
                    {
                        AvailableList?.RemoteValueChanged(pLighting.available_list, bResp);
                    }
                }
            }

            public void Destroy()
            {
                Status?.Destroy();
                Brightness?.Destroy();
                AvailableList?.Destroy();
                ActiveName?.Destroy();

                Status = null;
                Brightness = null;
                AvailableList = null;
                ActiveName = null;
            }
        }

        /// <summary>
        /// Invalidate forwards only mode, so AvailableModes is never updated from received
        /// messages.
        /// </summary>
        public class AmbientSoundControl
        {
            public IntValue AvailableModes;
            public IntValue Mode;

            public void Invalidate(RCDeviceJson.DeviceInfo.AmbientSoundControl pAmbientSoundControl, bool bResp)
            {
                if (pAmbientSoundControl != null)
                {
                    if (pAmbientSoundControl.mode != null)
                    {
                        Mode?.RemoteValueChanged((int)pAmbientSoundControl.mode, bResp);
                    }
                }
            }

            /// <summary>
            /// Destroys both leaves if present and clears the references.
            /// </summary>
            public void Destroy()
            {
                AvailableModes?.Destroy();
                Mode?.Destroy();

                AvailableModes = null;
                Mode = null;
            }
        }
    }
}
