/*
 * Mirrors a device's information as a JSON-serializable tree in which every property is left out
 * of the output when it is null. RCDeviceJson wraps an optional header and a DeviceInfo content.
 * Its Invalidate and RemoteUpdate read device.DeviceInformation and pass it to DeviceInfo, which
 * hands each sub-object to the matching nested class. Invalidate rebuilds the snapshot: plain
 * values are overwritten, even with null, and nested objects are created the first time their
 * source appears. RemoteUpdate copies only non-null, changeable values, and only into nested
 * objects that already exist, so a RemoteUpdate before any Invalidate changes little.
 */
#define QE_DEBUG_L1

using System.Collections.Generic;
using System.Text.Json.Serialization;
using QECommon;
using QEDebug;
using static QEService.Feature.RCDeviceJson.DeviceInfo;

namespace QEService.Feature
{
	public class RCDeviceJson
	{
		/// <summary>
		/// Both members are skipped in JSON when null, so a message without a header or without
		/// content serializes without those keys.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RC_HEADER? header { get; set; }
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public DeviceInfo content { get; set; }

		/// <summary>
		/// Does nothing when content is null, so content has to be assigned before a device
		/// snapshot can be filled in.
		/// </summary>
		public void Invalidate( RCDevice device )
		{
			content?.Invalidate( device.DeviceInformation );
		}

		/// <summary>
		/// Uses the same null rule as Invalidate, and nested parts are only changed if an earlier
		/// Invalidate has created them.
		/// </summary>
		public void RemoteUpdate( RCDevice device )
		{
			content?.RemoteUpdate( device.DeviceInformation );
		}

		//---
		public class DeviceInfo
		{
			/// <summary>
			/// uid and category_id are assigned directly from the source, and the other scalars are
			/// unwrapped from their source's Value; each one disappears from the JSON while it is
			/// null.
			/// </summary>
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public long? uid { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public long? category_id { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string uuid { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string fw_version { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string friendly_name { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? color { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? connect_type { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Volume volume { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Battery battery { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? signal_strength { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public SpatialSound spatial_sound { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Microphone microphone { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Equalizer equalizer { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Lighting lighting { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public AmbientSoundControl ambient_sound_control { get; set; }
			[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? game_chat_balance { get; set; }
			#region ============================  方法
			/*
			 *	无效化设备信息
			 *		从设备信息中重新读取各属性值
			 */
			public void Invalidate( RCDevice.DeviceInfo deviceInfo )
			{
				// Each scalar is overwritten unconditionally, so a property missing from the
				// source sets the field to null and drops it from the next serialized message.
				this.uid = deviceInfo.UID;
				uuid = deviceInfo.UUID?.Value;
				fw_version = deviceInfo.FwVersion?.Value;
				category_id = deviceInfo.CategoryID;
				friendly_name = deviceInfo.FriendlyName?.Value;
				color = deviceInfo.Color?.Value;
				connect_type = deviceInfo.ConnectType?.Value;
				signal_strength = deviceInfo.SignalStrength?.Value;
				// Example: if Invalidate sets game_chat_balance to 3, a RemoteUpdate whose
				// GameChatBalance is null keeps 3, but a later Invalidate with it null sets the
				// field to null.
				game_chat_balance = deviceInfo.GameChatBalance?.Value;
				// 可选属性
				if( deviceInfo.VolumeInfo != null )
				{
					// Nested objects are created lazily and reused on later calls. When the source
					// sub-info is null, the existing object is left as it is rather than cleared,
					// so its previous values stay in the output.
					if( volume == null )
						volume = new Volume();
					volume.Invalidate( deviceInfo.VolumeInfo );
				}
				if( deviceInfo.BatteryInfo != null )
				{
					if( battery == null )
						battery = new Battery();
					battery.Invalidate( deviceInfo.BatteryInfo );
				}
				if( deviceInfo.SpatialSoundInfo != null )
				{
					if( spatial_sound == null )
						spatial_sound = new SpatialSound();
					spatial_sound.Invalidate( deviceInfo.SpatialSoundInfo );
				}
				if( deviceInfo.EqualizerInfo != null )
				{
					if( equalizer == null )
						equalizer = new Equalizer();
					equalizer.Invalidate( deviceInfo.EqualizerInfo );
				}
				if( deviceInfo.LightingInfo != null )
				{
					if( lighting == null )
						lighting = new Lighting();
					lighting.Invalidate( deviceInfo.LightingInfo );
				}
				if( deviceInfo.MicrophoneInfo != null )
				{
					if( microphone == null )
						microphone = new Microphone();
					microphone.Invalidate( deviceInfo.MicrophoneInfo );
				}
				if( deviceInfo.AmbientSoundControlInfo != null )
				{
					if( ambient_sound_control == null )
						ambient_sound_control = new AmbientSoundControl();
					ambient_sound_control.Invalidate( deviceInfo.AmbientSoundControlInfo );
				}
			}

			/*
			 *	远程更新设备信息
			 *		仅更新设备信息中非空的可修改属性
			 */
			public void RemoteUpdate( RCDevice.DeviceInfo deviceInfo )
			{
				// 可选属性
				if( deviceInfo.GameChatBalance != null )
					game_chat_balance = deviceInfo.GameChatBalance.Value;
				// A nested part is updated only if it already exists locally, which happens only
				// after an Invalidate has seen that part; otherwise the incoming values are
				// dropped. uid, category_id, uuid, fw_version, friendly_name, color, connect_type,
				// signal_strength, volume and battery are never changed here.
				if( deviceInfo.SpatialSoundInfo != null && spatial_sound != null )
					spatial_sound.RemoteUpdate( deviceInfo.SpatialSoundInfo );
				if( deviceInfo.EqualizerInfo != null && equalizer != null )
					equalizer.RemoteUpdate( deviceInfo.EqualizerInfo );
				if( deviceInfo.LightingInfo != null && lighting != null )
					lighting.RemoteUpdate( deviceInfo.LightingInfo );
				if( deviceInfo.MicrophoneInfo != null && microphone != null )
					microphone.RemoteUpdate( deviceInfo.MicrophoneInfo );
				if( deviceInfo.AmbientSoundControlInfo != null && ambient_sound_control != null )
					ambient_sound_control.RemoteUpdate( deviceInfo.AmbientSoundControlInfo );
			}
			#endregion ==========================

			/// <summary>
			/// Volume has only Invalidate, so its value and status change only when the whole
			/// snapshot is rebuilt.
			/// </summary>
			public class Volume
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? value { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? status { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.Volume volume )
				{
					// Both fields are reset to null when the source lacks them.
					value  = volume.Value?.Value;
					status = volume.Status?.Value;
				}
				#endregion ============
			}

			/// <summary>
			/// Holds up to four battery readings; each Status is created the first time its source
			/// is present and reused afterwards. A source reading that later turns null leaves the
			/// old Status in place.
			/// </summary>
			public class Battery
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Status single { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Status left { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Status right { get; set; }
				/// <summary>
				/// The @ escapes the C# keyword so that the property can be named case.
				/// </summary>
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Status @case { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.Battery battery )
				{
					// The source must be non-null, because every branch below dereferences it.
					QE.Verify( battery != null );
					// 可选属性
					if( battery.Single != null )
					{
						if( single == null )
							single = new Status();
						single.Invalidate( battery.Single );
					}
					if( battery.Left != null )
					{
						if( left == null )
							left = new Status();
						left.Invalidate( battery.Left );
					}
					if( battery.Right != null )
					{
						if( right == null )
							right = new Status();
						right.Invalidate( battery.Right );
					}
					if( battery.Case != null )
					{
						if( @case == null )
							@case = new Status();
						@case.Invalidate( battery.Case );
					}
				}
				#endregion ============

				/// <summary>
				/// One battery reading made of a level and a charging flag, both unwrapped from the
				/// source's values.
				/// </summary>
				public class Status
				{
					[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? value { get; set; }
					[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? is_charging { get; set; }
					#region ==============  方法
					/*
					 *	无效化设备信息
					 *		从设备信息中重新读取各属性值
					 */
					public void Invalidate( RCDevice.DeviceInfo.Battery.Status status )
					{
						QE.Verify( status != null );
						value       = status.Value?.Value;
						is_charging = status.IsCharging?.Value;
					}
					#endregion ============
				}
			}

			/// <summary>
			/// available_modes is produced from the source's raw AvailableModes value by
			/// BitConvert.BitList. Unlike the other fields, it keeps its previous list when the
			/// source omits it.
			/// </summary>
			public class SpatialSound
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<int> available_modes { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? active_mode { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? room_size { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? head_diameter { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.SpatialSound value )
				{
					// 可选属性
					if( value.AvailableModes != null )
						available_modes = BitConvert.BitList( value.AvailableModes.Value );
					// These three settings are reset to null when they are missing from the
					// source.
					active_mode   = value.ActiveMode?.Value;
					room_size     = value.RoomSize?.Value;
					head_diameter = value.HeadDiameter?.Value;
				}
				/// <summary>
				/// Remote changes touch only the adjustable settings; available_modes is set only
				/// by Invalidate.
				/// </summary>
				public void RemoteUpdate( RCDevice.DeviceInfo.SpatialSound value )
				{
					// 可选属性
					if( value.ActiveMode != null )
						active_mode = value.ActiveMode.Value;
					if( value.RoomSize != null )
						room_size = value.RoomSize.Value;
					if( value.HeadDiameter != null )
						head_diameter = value.HeadDiameter.Value;
				}
				#endregion ============
			}

			/// <summary>
			/// The Invalidate here refreshes both fields, while RemoteUpdate copies status alone,
			/// so visible changes only through Invalidate.
			/// </summary>
			public class MicrophoneStatus
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? status { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? visible { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.MicrophoneStatus value )
				{
					this.status  = value.Status?.Value;
					this.visible = value.Visible?.Value;
				}
				public void RemoteUpdate( RCDevice.DeviceInfo.MicrophoneStatus value )
				{
					// 可选属性
					if( value.Status != null )
						status = value.Status.Value;
				}
				#endregion ============
			}
			/// <summary>
			/// Groups three nested parts with plain settings. The nested Equalizer has the same
			/// class as the device-wide equalizer but is a separate instance, filled from the
			/// microphone's own source.
			/// </summary>
			public class Microphone
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public MicrophoneStatus status { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? available { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? gain { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public AudioVoiceMonitor audio_voice_monitor { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? sidetone { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? noise_reduction { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? noise_cancelling { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Equalizer equalizer { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<string> polar_pattern_name_list { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string active_polar_pattern_name { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.Microphone value )
				{
					if( value.Status != null )
					{
						if( status == null )
							status = new MicrophoneStatus();
						status.Invalidate( value.Status );
					}
					if( value.Equalizer != null )
					{
						if( equalizer == null )
							equalizer = new Equalizer();
						equalizer.Invalidate( value.Equalizer );
					}
					if( value.AudioVoiceMonitor != null )
					{
						if( audio_voice_monitor == null )
							audio_voice_monitor = new AudioVoiceMonitor();
						audio_voice_monitor.Invalidate( value.AudioVoiceMonitor );
					}
					// Plain settings are assigned after the nested parts and reset to null when
					// absent. polar_pattern_name_list takes the source list value as it is.
					available            = value.Available?.Value;
					gain                 = value.Gain?.Value;
					sidetone             = value.Sidetone?.Value;
					noise_reduction      = value.NoiseReduction?.Value;
					noise_cancelling     = value.NoiseCancelling?.Value;
					polar_pattern_name_list = value.PolarPatternNameList?.Value;
					active_polar_pattern_name = value.ActivePolarPatternName?.Value;
				}
				/// <summary>
				/// available and polar_pattern_name_list are not touched here and change only
				/// through Invalidate. Nested parts are updated only if Invalidate has already
				/// created them.
				/// </summary>
				public void RemoteUpdate( RCDevice.DeviceInfo.Microphone value )
				{
					// 可选属性
					if( value.Status != null && status != null )
						status.RemoteUpdate( value.Status );
					if( value.Equalizer != null && equalizer != null )
						equalizer.RemoteUpdate( value.Equalizer );
					if( value.AudioVoiceMonitor != null && audio_voice_monitor != null )
						audio_voice_monitor.RemoteUpdate( value.AudioVoiceMonitor );
					if( value.Gain != null )
						gain = value.Gain.Value;
					if( value.Sidetone != null )
						sidetone = value.Sidetone.Value;
					if( value.NoiseReduction != null )
						noise_reduction = value.NoiseReduction.Value;
					if( value.NoiseCancelling != null )
						noise_cancelling = value.NoiseCancelling.Value;
					if( value.ActivePolarPatternName != null )
						active_polar_pattern_name = value.ActivePolarPatternName.Value;
				}
				#endregion ============
			}
			/// <summary>
			/// Holds the monitor level plus two colour values stored as unsigned ints.
			/// </summary>
			public class AudioVoiceMonitor
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? value { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public uint? audio_color { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public uint? voice_color { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.AudioVoiceMonitor value )
				{
					// The null-conditional on value lets a null argument clear all three fields
					// instead of throwing. RemoteUpdate has no such guard and needs a non-null
					// argument.
					this.value       = value?.Value?.Value;
					this.audio_color = value?.AudioColor?.Value;
					this.voice_color = value?.VoiceColor?.Value;
				}

				/*
				 *	远程更新设备信息
				 *		仅更新设备信息中非空的可修改属性
				 */
				public void RemoteUpdate( RCDevice.DeviceInfo.AudioVoiceMonitor value )
				{
					// 可选属性
					if( value.Value != null )
						this.value = value.Value.Value;
				}
				#endregion ============
			}

			/// <summary>
			/// This shape is shared by the device equalizer and the microphone equalizer.
			/// </summary>
			public class Equalizer
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<string> available_list { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string active_name { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.Equalizer value )
				{
					// Both fields are reset to null when the source omits them.
					available_list = value.AvailableList?.Value;
					active_name    = value.ActiveName?.Value;
				}
				/// <summary>
				/// Only the active name can change remotely; available_list stays as the last
				/// Invalidate set it.
				/// </summary>
				public void RemoteUpdate( RCDevice.DeviceInfo.Equalizer value )
				{
					// 可选属性
					if( value.ActiveName != null )
						active_name = value.ActiveName.Value;
				}
				#endregion ============
			}

			/// <summary>
			/// status, brightness and active_name can change remotely, while available_list is
			/// refreshed only by Invalidate.
			/// </summary>
			public class Lighting
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? status { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? brightness { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<string> available_list { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string active_name { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.Lighting value )
				{
					status      = value.Status?.Value;
					brightness  = value.Brightness?.Value;
					available_list = value.AvailableList?.Value;
					active_name = value.ActiveName?.Value;
				}
				public void RemoteUpdate( RCDevice.DeviceInfo.Lighting value )
				{
					// 可选属性
					if( value.Status != null )
						status = value.Status.Value;
					if( value.Brightness != null )
						brightness = value.Brightness.Value;
					if( value.ActiveName != null )
						active_name = value.ActiveName.Value;
				}
				#endregion ============
			}
			/// <summary>
			/// available_modes follows the same rule as in SpatialSound: it is built with
			/// BitConvert.BitList and replaced only when the source provides it.
			/// </summary>
			public class AmbientSoundControl
			{
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<int> available_modes { get; set; }
				[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? mode { get; set; }
				#region ==============  方法
				/*
				 *	无效化设备信息
				 *		从设备信息中重新读取各属性值
				 */
				public void Invalidate( RCDevice.DeviceInfo.AmbientSoundControl value )
				{
					if( value.AvailableModes != null )
						available_modes = BitConvert.BitList( value.AvailableModes.Value );
					// mode is reset to null when the source lacks it.
					mode = value.Mode?.Value;				
				}
				/// <summary>
				/// Only mode can change remotely.
				/// </summary>
				public void RemoteUpdate( RCDevice.DeviceInfo.AmbientSoundControl value )
				{
					// 可选属性
					if( value.Mode != null )
						mode = value.Mode.Value;
				}
				#endregion ============
			}
		}
	}
}
