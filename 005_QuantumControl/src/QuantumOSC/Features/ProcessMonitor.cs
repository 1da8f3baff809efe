/*
 * Declares the shared types for game detection. These are enums for collection kinds, window focus
 * and cloud art sourcing, an overlay show/hide callback pair, and interfaces for a focus-monitor
 * binding and per-platform detector strategies. The DTO structs map a snake_case cloud control
 * config through System.Text.Json attributes. That config nests a detect rule keyed by platform
 * name and a list of game presets, each with art and per-OS match rules.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using QECommon;

namespace QuantumOSC.Features;

public enum COLLECTION_TYPE
{
	FILE,
	FOLDER
}

internal enum FocusState
{
	WithFocus,
	WithoutFocus
}

/// <summary>
/// Explicit values keep each member's number fixed even if members are reordered, with 0 meaning
/// disabled.
/// </summary>
internal enum CloudArtFlag
{
	Disable = 0,
	All = 1,
	ProcessIconOnly = 2,
	CloudConfigUrlOnly = 3,
	ProcessIconOrCloudConfigUrl = 4,
	PlatformCacheOrCloudConfigUrl = 5,
	PlatformRemoteOrCloudConfigUrl = 6
}

public struct GAME_DETECTION_OVERLAY_CALLBACKS
{
	public SetResp<GAME_DETECTION_OVERLAY_INFO> OnShowOverlay;
	public Action OnHideOverlay;
}

internal interface IWindowFocusMonitorBinding
{
	/// <summary>
	/// The subscription struct is passed by readonly reference through in, so callers cannot have
	/// it modified by the binding.
	/// </summary>
	void RegisterFocusSubscription(in FOCUS_SUBSCRIBE_INFO subscription);
	void UnregisterFocusSubscription(in FOCUS_SUBSCRIBE_INFO subscription);
	string ResolveFocusedTargetPath(FOCUS_SOURCE source, string focusedPath);
}

public interface IGameDetectorStrategy : IDisposable
{
	string Platform();
	bool Start();
	void Stop();
	/// <summary>
	/// Rescan reports completion through the onFinished callback instead of a return value, and
	/// takes a token so a scan can be cancelled.
	/// </summary>
	void Rescan(CancellationToken ct, Action onFinished);
	void WatchGamePath(string targetPath);
	void UnwatchGamePath(string targetPath);
	void RefreshGameListWatcher(GAME_INFO[] gameInfos);
	void RefreshGamePathAvailability();
}

/// <summary>
/// System.Text.Json reads public fields only when field inclusion is enabled in its options or on
/// the member, so these field-based DTOs depend on that setting.
/// </summary>
internal struct CloudControlConfigDto
{
	[JsonPropertyName("config_version")]
	public string ConfigVersion;

	[JsonPropertyName("game_presets_hash")]
	public string GamePresetsHash;

	[JsonPropertyName("game_presets_version")]
	public string GamePresetsVersion;

	[JsonPropertyName("game_presets_file_abs_path")]
	public string GamePresetsFileAbsPath;

	/// <summary>
	/// As a nullable struct, a missing or null detect_rule leaves this null instead of a default
	/// struct, while missing strings and lists are left null.
	/// </summary>
	[JsonPropertyName("detect_rule")]
	public CloudDetectRuleDto? DetectRule;

	[JsonPropertyName("game_presets")]
	public List<CloudGamePresetDto> GamePresets;
}

internal struct CloudDetectRuleDto
{
	[JsonPropertyName("platforms")]
	public Dictionary<string, CloudPlatformDto> Platforms;
}

internal struct CloudPlatformDto
{
	/// <summary>
	/// Nullable so that a missing enable or art_flag can be told apart from an explicit false or 0.
	/// </summary>
	[JsonPropertyName("enable")]
	public bool? Enable;

	[JsonPropertyName("art_flag")]
	public int? ArtFlag;

	[JsonPropertyName("windows")]
	public CloudPlatformWindowsDto? Windows;

	[JsonPropertyName("blacklist_keywords")]
	public List<string> BlacklistKeywords;

	[JsonPropertyName("macos")]
	public CloudPlatformMacOSDto? MacOS;
}

internal struct CloudPlatformWindowsDto
{
	[JsonPropertyName("registry")]
	public CloudRegistryDto? Registry;
}

internal struct CloudRegistryDto
{
	[JsonPropertyName("hive")]
	public string Hive;

	[JsonPropertyName("path")]
	public string Path;

	[JsonPropertyName("value")]
	public string Value;
}

internal struct CloudPlatformMacOSDto
{
	[JsonPropertyName("applications")]
	public List<string> Applications;
}

internal struct CloudGamePresetDto
{
	[JsonPropertyName("display_name")]
	public string DisplayName;

	[JsonPropertyName("game_platform")]
	public string GamePlatform;

	[JsonPropertyName("art")]
	public CloudArtDto? Art;

	[JsonPropertyName("default_profile_id")]
	public string DefaultProfileId;

	[JsonPropertyName("match_rule")]
	public CloudMatchRuleDto? MatchRule;
}

internal struct CloudArtDto
{
	[JsonPropertyName("url")]
	public string Url;

	[JsonPropertyName("hash")]
	public string Hash;
}

internal struct CloudMatchRuleDto
{
	[JsonPropertyName("windows")]
	public CloudMatchRulePlatformDto? Windows;

	[JsonPropertyName("macos")]
	public CloudMatchRulePlatformDto? MacOS;
}

internal struct CloudMatchRulePlatformDto
{
	[JsonPropertyName("profile_match_name")]
	public List<CloudPresetMatchEntryDto> ProfileMatchName;
}

/// <summary>
/// Each entry pairs one key with a list of values, and a missing value_list deserializes to null
/// rather than to an empty list.
/// </summary>
internal struct CloudPresetMatchEntryDto
{
	[JsonPropertyName("key")]
	public string Key;

	[JsonPropertyName("value_list")]
	public List<string> ValueList;
}
