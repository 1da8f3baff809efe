/*
 * Talks to a lighting panel device over its local HTTP API and two UDP ports. HTTP calls obtain a
 * pairing token, read state and effects, and PUT state, effect and palette commands, while UDP
 * sends per-panel color frames and rhythm feature packets. Every HTTP call goes through one shared
 * static HttpClient, and most PUTs go through PutAsync or PutAndReadAsync, which serialize the
 * body, log the outcome and turn 401/403 replies into an InvalidateAuth warning. Most failures are
 * logged and returned as false or null rather than thrown. UDP streaming expects ext-control to be
 * enabled first and reuses one UdpClient per host, bound to a local IPv4 address whose first three
 * bytes match the device's when one is found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace QEService.Feature.Nanoleaf;

/// <summary>
/// Low-level Nanoleaf HTTP/UDP client.
///
/// Responsibilities:
///   - PairAsync()         : obtain an auth_token (one-time).
///   - SetColorHsbAsync()  : PUT /state with hsb payload.
/// </summary>
public class NanoleafClient
{
	/// <summary>External control (UDP) port on the Canvas.</summary>
	public const int ExtControlStreamPort = 60222;

	/// <summary>UDP port for the per-frame rhythm feature payload.</summary>
	protected const int RhythmFeatureStreamPort = 60228;
	/// <summary>
	/// One UdpClient per device host string, shared by both UDP send paths. Entries are created on
	/// first use by GetOrCreateUdpClient and are removed and disposed after a send failure, so the
	/// next send starts with a fresh socket.
	/// </summary>
	private readonly ConcurrentDictionary<string, UdpClient> m_UdpClients = new();

	/// <summary>
	/// Taste the device for a first connection, \ref https://forum.nanoleaf.me/docs/openapi#_authorize
	/// </summary>
	/// <returns>The issued auth_token, or null on failure (typically 403 if the button was not held).</returns>
	public async Task<string?> PairAsync(NanoleafDeviceInfo device, CancellationToken ct = default)
	{
		try
		{
			// The pairing endpoint is POSTed with no body, and a successful reply is parsed below
			// for auth_token.
			string url = device.BaseUrl + "/new";

			using HttpRequestMessage req = new(HttpMethod.Post, url);
			// Asks for the connection to close after the reply, so this one-off request does not
			// leave a kept-alive connection to the device in the pool.
			req.Headers.ConnectionClose = true;

			// Short deadline so a pair probe against a device that is not in pairing mode fails fast.
			using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
			cts.CancelAfter(TimeSpan.FromSeconds(2));

			using HttpResponseMessage resp = await s_Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
			// A 403 is singled out only to log a more specific warning; it returns null just like
			// the other failure statuses below.
			if (resp.StatusCode == HttpStatusCode.Forbidden)
			{
				QEDebug.Log.Warning($"[Nanoleaf] Pair forbidden by {device.Host} ({device.Model}). " +
					"Pairing window may have closed, the auth_token table may be full, or this is not the device whose button was held.");
				return null;
			}
			if (!resp.IsSuccessStatusCode)
			{
				QEDebug.Log.Warning($"[Nanoleaf] Pair failed. Host={device.Host} Status={resp.StatusCode}");
				return null;
			}

			// Reading the body with cts.Token keeps the two-second deadline covering the content
			// as well, because ResponseHeadersRead returns as soon as the headers arrive.
			string respJson = await resp.Content.ReadAsStringAsync(cts.Token);
			NanoleafAuthResponse? body = JsonSerializer.Deserialize<NanoleafAuthResponse>(respJson);
			string? token = body?.AuthToken;
			// A reply that deserializes to null, lacks auth_token or carries an empty one is
			// treated as a failed pair.
			if (string.IsNullOrEmpty(token))
			{
				QEDebug.Log.Warning("[Nanoleaf] Pair response missing auth_token.");
				return null;
			}

			// The token is written onto the caller's device object before returning, so the same
			// instance carries it into later calls.
			device.AuthToken = token;
			// Only the first four characters are logged, or the whole token if it is shorter.
			QEDebug.Log.Info($"[Nanoleaf] Paired with {device.Host}. token={token[..Math.Min(4, token.Length)]}***");
			return token;
		}
		catch(OperationCanceledException) when(!ct.IsCancellationRequested)
		{
			// Internal pair deadline tripped (not the caller's cancel) → treat as a failed/empty pair so the
			// higher-level orchestration can carry on instead of seeing a delegated cancellation.
			QEDebug.Log.Warning("[Nanoleaf] Pair request to " + device.Host + " timed out.");
			return null;
		}
		catch(OperationCanceledException)
		{
			// Cancellation through the caller's own token also ends in null, but without a log
			// line.
			return null;
		}
		catch(Exception ex)
		{
			// Any other exception, such as a connection failure or malformed JSON, is logged as an
			// error and returns null.
			QEDebug.Log.Error("[Nanoleaf] Pair exception (" + device.Host + "): " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Returns the device's "animations" array (effectName + animData per entry), requested with
	/// PUT /effects { "write": { "command": "requestAll" } }.
	/// </summary>
	public async Task<JsonArray?> RequestAllEffectsAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
	{
		// Anonymous types serialize with their member names as written, giving
		// {"write":{"command":"requestAll"}}.
		var body = new { write = new { command = "requestAll" } };
		string? resp = await PutAndReadAsync(d.AuthUrl + "/effects", body, ct, d);
		if (string.IsNullOrWhiteSpace(resp))
		{
			QEDebug.Log.Warning("[Nanoleaf] RequestAllEffects returned an empty response body.");
			return null;
		}
		try
		{
			// Valid JSON that is not an object, lacks an animations key, or holds a non-array
			// there yields null without a log line.
			return (JsonNode.Parse(resp) as JsonObject)?["animations"] as JsonArray;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Warning("[Nanoleaf] RequestAllEffects parse failed: " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Returns one effect's own definition (animData, animType, …) by name.
	/// </summary>
	public async Task<JsonObject?> RequestEffectAsync(NanoleafDeviceInfo d, string effectName, CancellationToken ct = default)
	{
		// Null, empty and whitespace names are rejected before any request is sent.
		if (string.IsNullOrWhiteSpace(effectName))
		{
			QEDebug.Log.Warning("[Nanoleaf] RequestEffect: effectName is empty.");
			return null;
		}

		var body = new { write = new { command = "request", animName = effectName } };
		string? resp = await PutAndReadAsync(d.AuthUrl + "/effects", body, ct, d);
		if (string.IsNullOrWhiteSpace(resp))
		{
			QEDebug.Log.Warning($"[Nanoleaf] RequestEffect \"{effectName}\" returned an empty response body.");
			return null;
		}
		try
		{
			// The whole reply object is returned. A valid JSON reply that is not an object yields
			// null.
			return JsonNode.Parse(resp) as JsonObject;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Warning("[Nanoleaf] RequestEffect parse failed: " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Returns the plugin UUIDs reported by the device, requested with
	/// PUT /effects { "write": { "command": "requestPlugins" } }.
	/// </summary>
	public async Task<string[]?> RequestPluginUuidsAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
	{
		var body = new { write = new { command = "requestPlugins" } };
		string? resp = await PutAndReadAsync(d.AuthUrl + "/effects", body, ct, d);
		if (string.IsNullOrWhiteSpace(resp))
		{
			QEDebug.Log.Warning("[Nanoleaf] RequestPluginUuids returned an empty response body.");
			return null;
		}
		try
		{
			// The reply must be a bare JSON array of strings. Any other shape throws
			// JsonException, which is caught below.
			return JsonSerializer.Deserialize<string[]>(resp);
		}
		catch(Exception ex)
		{
			QEDebug.Log.Warning("[Nanoleaf] RequestPluginUuids parse failed: " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// API §3.2.1.2: PUT /effects { "write": { "command": "display", "animType": "custom",
	/// "animData": &lt;string&gt;, "loop": &lt;bool&gt;, "palette": [] } }.
	/// Display a custom animation on the device. animData is an escaped JSON string containing the animation frames.
	/// </summary>
	/// <param name="d">The Nanoleaf device.</param>
	/// <param name="animData">The escaped animation data string.</param>
	/// <param name="loop">Whether to loop the animation.</param>
	/// <param name="ct">Cancellation token.</param>
	public Task<bool> DisplayCustomAnimationAsync(NanoleafDeviceInfo d, string animData, bool loop = true, CancellationToken ct = default)
	{
		// animData is stored as a string value, so the serializer escapes the frame text into one
		// JSON string instead of embedding it as nested JSON. The palette is always sent as an
		// empty array.
		var payload = new JsonObject
		{
			["write"] = new JsonObject
			{
				["command"] = "display",
				["animType"] = "custom",
				["animData"] = animData,
				["loop"] = loop,
				["palette"] = new JsonArray()
			}
		};
		return PutAsync(d.AuthUrl + "/effects", payload, ct, d);
	}

	/// <summary>
	/// Register an effect under a new name.
	/// Copies the given definition (minus command, animName and any "write" wrapper) into an "add" command,
	/// defaults animType to "plugin" and colorType to "HSB" when they are missing, and PUTs it wrapped in
	/// { "write": ... } to /effects.
	/// </summary>
	public Task<bool> AddEffectAsync(NanoleafDeviceInfo d, JsonObject effectDefinition, string newEffectName, CancellationToken ct = default)
	{
		var addBody = new JsonObject
		{
			["command"] = "add",
			["animName"] = newEffectName,
		};

		// Iterating a JsonObject yields its top-level properties. Null-valued ones are dropped,
		// which also lets the defaults below fill animType or colorType when the source had them
		// set to null.
		foreach(KeyValuePair<string, JsonNode?> kv in effectDefinition)
		{
			if(kv.Value == null) continue;

			// Never carry over command/animName (we set those) or a nested write block.
			if(kv.Key.Equals("command", StringComparison.OrdinalIgnoreCase)) continue;
			if(kv.Key.Equals("animName", StringComparison.OrdinalIgnoreCase)) continue;
			// These skip checks ignore case, so keys such as Command or ANIMNAME are dropped too.
			if(kv.Key.Equals("write", StringComparison.OrdinalIgnoreCase)) continue;

			// DeepClone is required because a JsonNode can have only one parent. Attaching a node
			// that still belongs to effectDefinition would throw.
			addBody[kv.Key] = kv.Value.DeepClone();
		}

		// ??= writes the default only when the key is absent or null after the copy, so explicit
		// values from the definition take precedence.
		addBody["animType"] ??= "plugin";
		addBody["colorType"] ??= "HSB";

		var payload = new JsonObject { ["write"] = addBody };
		return PutAsync(d.AuthUrl + "/effects", payload, ct, d);
	}

	/// <summary>
	/// Removes this client’s stored user token records from the device (DELETE sent to AuthUrl).
	/// </summary>
	/// <returns>True on success (e.g. HTTP 2xx).</returns>
	public async Task<bool> UnpairAsync(NanoleafDeviceInfo device, CancellationToken ct = default)
	{
		try
		{
			using HttpResponseMessage resp = await s_Http.DeleteAsync(device.AuthUrl, ct);
			if(resp.IsSuccessStatusCode)
			{
				QEDebug.Log.Info($"[Nanoleaf] Deleted user token. Host={device.Host}");
				return true;
			}

			QEDebug.Log.Warning($"[Nanoleaf] Delete user token failed. Host={device.Host}, Status={resp.StatusCode}");
			return false;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Error($"[Nanoleaf] Unpair exception: {ex.Message}");
			return false;
		}
	}

	/// <summary>Set the power state. true = on, false = off.</summary>
	public Task<bool> SetOnAsync(NanoleafDeviceInfo d, bool on, CancellationToken ct = default) =>
		PutAsync(d.AuthUrl + "/state", new NanoleafOnState { On = new NanoleafBoolValue { Value = on } }, ct, d);

	/// <summary>Reads the power state with a bounded timeout; null when it could not be determined.</summary>
	public async Task<bool?> GetLightingStateAsync(NanoleafDeviceInfo d, TimeSpan timeout, CancellationToken ct = default)
	{
		try
		{
			// GetStringWithTimeoutAsync already turns timeouts and HTTP errors into null and
			// updates AuthTokenValid, so a null here means the state is unknown.
			string? raw = await GetStringWithTimeoutAsync(d.AuthUrl + "/state/on", timeout, ct, d);
			if (string.IsNullOrWhiteSpace(raw))
				return null;
			// A literal JSON null deserializes to a null object, so the method returns null rather
			// than false.
			var state = JsonSerializer.Deserialize<NanoleafBoolValue>(raw);
			return state == null ? null : state.Value;
		}
		catch (JsonException je)
		{
			QEDebug.Log.Warning("[Nanoleaf] GetLightingState parse failed. Host=" + d.Host + ", error=" + je.Message);
			return null;
		}
		catch (Exception ex)
		{
			QEDebug.Log.Warning("[Nanoleaf] GetLightingState failed. Host=" + d.Host + ", error=" + ex.Message);
			return null;
		}
	}

	/// <summary>Set the global brightness (0~100).</summary>
	public Task<bool> SetBrightnessAsync(NanoleafDeviceInfo d, int value, CancellationToken ct = default)
	{
		// Out-of-range input is clamped, not rejected: 150 becomes 100 and -5 becomes 0.
		var state = new NanoleafBrightnessState
		{
			Brightness = new NanoleafIntValue { Value = Math.Clamp(value, 0, 100) },
		};
		return PutAsync(d.AuthUrl + "/state", state, ct, d);
	}

	/// <summary>
	/// Switch to a named effect that has already been registered on the device (see AddEffectAsync).
	/// Uses PUT /effects with body { "select": "&lt;name&gt;" }.
	/// </summary>
	public Task<bool> SelectEffectAsync(NanoleafDeviceInfo d, string effectName, CancellationToken ct = default) =>
		PutAsync(d.AuthUrl + "/effects", new NanoleafSelectEffect { Select = effectName }, ct, d);


	/// <summary>
	/// Display a scene preset as a palette effect.
	/// </summary>
	public Task<bool> DisplayScenePresetAsync(NanoleafDeviceInfo d, QECommon.Nanoleaf.NANOLEAF_PRESET preset, bool bUseHexPalette, CancellationToken ct = default)
	{
		// Both branches wrap a command built from the preset in a write envelope. The hex form
		// sends one six-digit hex string per keyframe under hexPalette. The other form sends
		// hue/saturation/brightness objects under palette, with each keyframe repeated Count
		// times.
		if(bUseHexPalette)
		{
			var payload = new NANOLEAF_WRITE_COMMAND<NANOLEAF_HEX_PALETTE_COMMAND>(new NANOLEAF_HEX_PALETTE_COMMAND(preset));
			return PutAsync(d.AuthUrl + "/effects", payload, ct, d);
		}
		else
		{
			var payload = new NANOLEAF_WRITE_COMMAND<NANOLEAF_PALETTE_COMMAND>(new NANOLEAF_PALETTE_COMMAND(preset));
			return PutAsync(d.AuthUrl + "/effects", payload, ct, d);
		}
	}

	/// <summary>
	/// Set a static color using HSB.
	/// hue is 0..360, sat/bri are 0..100.
	/// </summary>
	public Task<bool> SetColorHsbAsync(NanoleafDeviceInfo d, int hue, int sat, int brightness, CancellationToken ct = default)
	{
		// Hue wraps instead of clamping, and the double modulo keeps negative input in range. For
		// example, -30 % 360 = -30, then +360 = 330, then % 360 = 330, and 720 gives 0. Saturation
		// and brightness are clamped to 0..100.
		var state = new NanoleafHsbState
		{
			Hue = new NanoleafIntValue { Value = ((hue % 360) + 360) % 360 },
			Sat = new NanoleafIntValue { Value = Math.Clamp(sat, 0, 100) },
			Brightness = new NanoleafIntValue { Value = Math.Clamp(brightness, 0, 100) },
		};
		return PutAsync(d.AuthUrl + "/state", state, ct, d);
	}

	/// <summary>
	/// Convenience: convert an RGB color into HSB and set it.
	/// </summary>
	public Task<bool> SetColorRgbAsync(NanoleafDeviceInfo d, byte r, byte g, byte b, CancellationToken ct = default)
	{
		RgbToHsb(r, g, b, out int h, out int s, out int br);
		return SetColorHsbAsync(d, h, s, br, ct);
	}

	/// <summary>
	/// Standard RGB → HSB conversion.
	/// </summary>
	public static void RgbToHsb(byte r, byte g, byte b, out int hue, out int sat, out int bri)
	{
		// Channels are scaled to 0..1. The spread d between the largest and smallest channel
		// drives both hue and saturation.
		double rd = r / 255.0, gd = g / 255.0, bd = b / 255.0;
		double mx = Math.Max(rd, Math.Max(gd, bd));
		double mn = Math.Min(rd, Math.Min(gd, bd));
		double d = mx - mn;

		double h = 0;
		// When d is 0 the color is a gray: hue stays 0 and the divisions below are skipped.
		if(d > 0)
		{
			// This red-dominant branch can go negative because C# % keeps the sign of its left
			// operand. For (255,0,128), (0 - 0.502) / 1 gives -0.502, so h = -30.1, which the
			// check below lifts to 329.9.
			if(mx == rd) h = 60.0 * (((gd - bd) / d) % 6.0);
			else if(mx == gd) h = 60.0 * (((bd - rd) / d) + 2.0);
			else h = 60.0 * (((rd - gd) / d) + 4.0);
		}
		if(h < 0) h += 360.0;

		// Black (mx == 0) gets saturation 0 instead of a division by zero.
		double saturation = mx == 0 ? 0 : d / mx;

		// Worked example for (255,128,0): mx = 1, d = 1, h = 60 × 0.502 = 30.1, giving hue 30, sat
		// 100 and bri 100. All three values are rounded, not truncated.
		hue = (int)Math.Round(h);
		sat = (int)Math.Round(saturation * 100.0);
		bri = (int)Math.Round(mx * 100.0);
	}

	/// <summary>
	/// Retrieve the effects list.
	/// </summary>
	public async Task<string[]?> GetEffectsListAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
	{
		try
		{
			// GetFromJsonAsync throws HttpRequestException with StatusCode set for a non-2xx
			// reply, which is how 401/403 reach the auth check below.
			return await s_Http.GetFromJsonAsync<string[]>(d.AuthUrl + "/effects/effectsList", ct);
		}
		catch(HttpRequestException ex)
		{
			if(LooksLikeAuthFailure(ex.StatusCode, ex))
				InvalidateAuth(d, "GetEffectsList -> " + (ex.StatusCode?.ToString() ?? ex.Message));

			QEDebug.Log.Warning($"[Nanoleaf] GetEffectsList failed: {ex.Message}");
			return null;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Warning($"[Nanoleaf] GetEffectsList failed: {ex.Message}");
			return null;
		}
	}

	/// <summary>Retrieve the full /all payload. </summary>
	public async Task<JsonElement?> GetAllInfoAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
	{
		try
		{
			// A GET on AuthUrl itself returns the full device description. It is parsed into a
			// JsonElement so the caller can walk it without a typed model.
			string raw = await s_Http.GetStringAsync(d.AuthUrl, ct);
			return JsonSerializer.Deserialize<JsonElement>(raw);
		}
		catch(HttpRequestException ex)
		{
			if(LooksLikeAuthFailure(ex.StatusCode, ex))
				InvalidateAuth(d, "GetAllInfo -> " + (ex.StatusCode?.ToString() ?? ex.Message));

			QEDebug.Log.Warning($"[Nanoleaf] GetAllInfo failed: {ex.Message}");
			return null;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Warning($"[Nanoleaf] GetAllInfo failed: {ex.Message}");
			return null;
		}
	}

	/// <summary>
	/// Only logs a warning. The token is left in place and AuthTokenValid is not touched here. A
	/// device with no token is skipped, and the url, request body and exception lines are appended
	/// only when supplied.
	/// </summary>
	internal static void InvalidateAuth(NanoleafDeviceInfo? d, string reason, string? url = null, string? reqBody = null, Exception? ex = null)
	{
		if(d == null || string.IsNullOrEmpty(d.AuthToken))
			return;

		QEDebug.Log.Warning($"[Nanoleaf] Device {d.Host}:{d.Port} token may be invalid: {reason} (token not cleared automatically)\n"
						  + $"  Token: {d.AuthToken[..Math.Min(4, d.AuthToken.Length)]}***\n"
			+ (url != null ? $"  URL: {url}\n" : "")
			+ (reqBody != null ? $"  ReqBody: {reqBody}\n" : "")
			+ (ex != null ? $"  Exception: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}" : ""));
	}

	/// <summary>
	/// Only 401 and 403 count as auth failures. A null status, as on transport errors, yields
	/// false.
	/// </summary>
	private static bool LooksLikeAuthFailure(HttpStatusCode? status, Exception? ex)
		=> status is HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized;

	// ----------------- internals -----------------

	private static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

	/// <summary>
	/// Runs a GET under a linked token that also fires after the given timeout, and maps every
	/// outcome to a string or null. Along the way it keeps device.AuthTokenValid current: true
	/// after a successful reply, false after a 401/403.
	/// </summary>
	private static async Task<string?> GetStringWithTimeoutAsync(string url, TimeSpan timeout, CancellationToken ct, NanoleafDeviceInfo? device = null)
	{
		using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
		cts.CancelAfter(timeout);
		try
		{
			string result = await s_Http.GetStringAsync(url, cts.Token);
			if (device != null)
				device.AuthTokenValid = true;
			return result;
		}
		catch(OperationCanceledException) when(!ct.IsCancellationRequested)
		{
			// The filter limits this catch to the internal timeout. A cancel from the caller's
			// token skips it and ends in the general catch below, which also returns null but logs
			// a warning.
			return null;
		}
		catch(HttpRequestException httpEx)
		{
			if (LooksLikeAuthFailure(httpEx.StatusCode, httpEx))
			{
				if (device != null)
					device.AuthTokenValid = false;
				InvalidateAuth(device, "GET " + url + " -> " + (httpEx.StatusCode?.ToString() ?? httpEx.Message), url, null, httpEx);
			}

			QEDebug.Log.Warning("[Nanoleaf] GET " + url + " failed: " + httpEx.Message);
			return null;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Warning("[Nanoleaf] GET " + url + " failed: " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Serialized palette entry holding hue in whole degrees plus saturation and brightness as
	/// 0..100, each truncated from the float conversion. For example, 0xFF8000 gives h 30.1 → 30, s
	/// 100, b 100.
	/// </summary>
	private struct NANOLEAF_COLOR
	{
		public NANOLEAF_COLOR(int rgba)
		{
			var (h, s, b) = RgbaToHsb(rgba);
			Hue = (int)h;
			Saturation = (int)(s * 100f);
			Brightness = (int)(b * 100f);
		}
		[JsonInclude, JsonPropertyName("hue")]
		public int Hue;

		[JsonInclude, JsonPropertyName("saturation")]
		public int Saturation;

		[JsonInclude, JsonPropertyName("brightness")]
		public int Brightness;

		/// <summary>
		/// Only the low 24 bits are read, as 0xRRGGBB; any higher byte of rgba is ignored.
		/// </summary>
		private static (float h, float s, float b) RgbaToHsb(int rgba)
		{
			byte r = (byte)((rgba & 0xFF0000) >> 16);
			byte g = (byte)((rgba & 0x00FF00) >> 8);
			byte b = (byte)(rgba & 0x0000FF);

			float rd = r / 255f, gd = g / 255f, bd = b / 255f;
			float mx = Math.Max(rd, Math.Max(gd, bd));
			float mn = Math.Min(rd, Math.Min(gd, bd));
			float d = mx - mn;

			float h = d == 0 ? 0 :
				mx == rd ? ((gd - bd) / d) % 6f :
				mx == gd ? ((bd - rd) / d) + 2f :
				           ((rd - gd) / d) + 4f;

			// Scaling by 60 and adding 360 before % 360 brings negative red-branch hues into range
			// in one step: -0.502 becomes -30.1, then +360 gives 329.9.
			h = (h * 60f + 360f) % 360f;
			float s = mx == 0 ? 0 : d / mx;
			float bv = mx;

			return (h, s, bv);
		}
	}

	/// <summary>
	/// Base of the preset-driven write commands. Fields marked JsonInclude are serialized under the
	/// given names. The constructor fills the name, plugin type, plugin UUID and plugin options
	/// from a preset, and subclasses add the palette fields.
	/// </summary>
	private class NANOLEAF_COMMAND
	{
		/// <summary>
		/// Maps each listed motion type to the string sent as pluginUuid. Types not listed take the
		/// fallback chosen in MotionNameToUUID.
		/// </summary>
		[JsonIgnore]
		private static readonly Dictionary<QECommon.Nanoleaf.MotionType, string> MOTION_NAME_MAP = new()
		{
			{ QECommon.Nanoleaf.MotionType.WHEEL, "6970681a-20b5-4c5e-8813-bdaebc4ee4fa" },
			{ QECommon.Nanoleaf.MotionType.FLOW, "027842e4-e1d6-4a4c-a731-be74a1ebd4cf" },
			{ QECommon.Nanoleaf.MotionType.FADE, "b3fd723a-aae8-4c99-bf2b-087159e0ef53" },
			{ QECommon.Nanoleaf.MotionType.RANDOM, "ba632d3e-9c2b-4413-a965-510c839b3f71" },
			{ QECommon.Nanoleaf.MotionType.HIGHLIGHT, "70b7c636-6bf8-491f-89c1-f4103508d642" },
			{ QECommon.Nanoleaf.MotionType.BRUST, "713518c1-d560-47db-8991-de780af71d1e" },
			{ QECommon.Nanoleaf.MotionType.METEOR_SHOWER, "23e70ff4-458c-4852-826f-9315d89ee6ed" },
			{ QECommon.Nanoleaf.MotionType.PAINT_SPLATTER, "30018343-7587-4152-8d97-1c349ccc3e68" },
			{ QECommon.Nanoleaf.MotionType.STREAKING_NOTES, "337784c0-6c98-447a-8a9f-fc6ac44a8024" },
			{ QECommon.Nanoleaf.MotionType.FIREWORKS, "5cec763a-6f32-45cf-a691-b81e176b6b4a" },
			{ QECommon.Nanoleaf.MotionType.PULSE_POP_BEATS, "60333927-cc36-4a5a-a682-9bd114de8bff" },
			{ QECommon.Nanoleaf.MotionType.RIPPLE, "bc6fe7e0-36d4-4f95-aa21-52a386daa9dc" },
			{ QECommon.Nanoleaf.MotionType.SOUND_BAR, "fe0d0ba8-741f-4210-940c-454eceed010f" }
		};

		[JsonInclude, JsonPropertyName("command")]
		public string Command = "display";

		[JsonInclude, JsonPropertyName("animName")]
		public string AnimationName = string.Empty;

		[JsonInclude, JsonPropertyName("colorType")]
		public string ColorType = "HSB";

		[JsonInclude, JsonPropertyName("animType")]
		public string AnimationType = "plugin";

		[JsonInclude, JsonPropertyName("pluginType")]
		public string PluginType = "color";

		[JsonInclude, JsonPropertyName("pluginUuid")]
		public string MotionUUID = string.Empty;

		[JsonInclude, JsonPropertyName("pluginOptions")]
		public JsonArray MotionParameter = new JsonArray();

		protected NANOLEAF_COMMAND(QECommon.Nanoleaf.NANOLEAF_PRESET preset)
		{
			AnimationName = preset.Name;
			// Audio-reactive presets use the rhythm plugin type and every other mode uses color.
			// The same split also picks the fallback UUID and the plugin type of a synthesized
			// motion config.
			PluginType = preset.ModeType == QECommon.Nanoleaf.ModeType.AUDIO_REACTIVE ? "rhythm" : "color";
			MotionUUID = MotionNameToUUID(preset);
			MotionParameter = GetMotionParameters(preset);
		}

		private static string MotionNameToUUID(QECommon.Nanoleaf.NANOLEAF_PRESET preset)
		{
			if(!MOTION_NAME_MAP.TryGetValue(preset.CurrentMotionType, out string? id))
			{
				QEDebug.Log.Warning($"[Nanoleaf] Not found Motion {preset.CurrentMotionType}, use Random!");
				// No special reason, just select an option first, otherwise uuid will be null.
				if(preset.ModeType == QECommon.Nanoleaf.ModeType.AUDIO_REACTIVE)
					id = "30018343-7587-4152-8d97-1c349ccc3e68"; // PAINT_SPLATTER
				else
					id = "ba632d3e-9c2b-4413-a965-510c839b3f71"; // RANDOM
			}

			QEDebug.QE.Verify(id != null);

			return id!;
		}

		/// <summary>
		/// Picks the entry whose MotionType equals CurrentMotionType, otherwise the first entry in
		/// MotionList. Failing both, it builds a config with that type, a plugin type taken from
		/// the mode, and no parameters. It is internal so CreatePresetPayload makes the same
		/// choice.
		/// </summary>
		internal static QECommon.Nanoleaf.NANOLEAF_MOTION_CONFIG GetCurrentMotionConfig(QECommon.Nanoleaf.NANOLEAF_PRESET preset)
		{
			QECommon.Nanoleaf.MotionType type = preset.CurrentMotionType;
			int index = Array.FindIndex(preset.MotionList, item => item.MotionType == type);
			if(index >= 0)
				return preset.MotionList[index];

			if(preset.MotionList.Length > 0)
				return preset.MotionList[0];

			return new QECommon.Nanoleaf.NANOLEAF_MOTION_CONFIG
			{
				MotionPluginType = preset.ModeType == QECommon.Nanoleaf.ModeType.AUDIO_REACTIVE ? QECommon.Nanoleaf.MotionPluginType.RHYTHM : QECommon.Nanoleaf.MotionPluginType.COLOR,
				MotionType = preset.CurrentMotionType,
				MotionParameters = []
			};
		}

		/// <summary>
		/// Converts each parameter of the chosen config into a {name, value} object. Parameters
		/// that fail to convert come back null and are left out, so one bad value does not drop the
		/// others.
		/// </summary>
		private static JsonArray GetMotionParameters(QECommon.Nanoleaf.NANOLEAF_PRESET preset)
		{
			QECommon.Nanoleaf.NANOLEAF_MOTION_CONFIG config = GetCurrentMotionConfig(preset);
			var array = new JsonArray();
			foreach(QECommon.Nanoleaf.LIGHTING_SCENE_MOTION_PARAMETER parameter in config.MotionParameters)
			{
				// must check param null
				JsonObject? p = GetMotionParameter(parameter.Type, parameter.Value);
				if(p != null)
					array.Add(p);
			}
			return array;
		}

		/// <summary>
		/// Numbers are parsed with the invariant culture, so "1.5" reads the same under any locale.
		/// Parse failures and unmatched types both yield null.
		/// </summary>
		private static JsonObject? GetMotionParameter(QECommon.Nanoleaf.MotionParameterType type, string value)
		{
			try
			{
				switch(type)
				{
					// color
					case QECommon.Nanoleaf.MotionParameterType.TRANS_TIME: // { "name": "transTime", value }
						// Time values are multiplied by 10 and truncated: "1.5" becomes 15 and
						// "0.25" becomes 2.
						return new JsonObject
						{
							["name"] = "transTime",
							["value"] = (int)(decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture) * 10)
						};
					// bool.Parse accepts "true" or "false" in any letter case. Other text throws,
					// is caught below, and the parameter is dropped.
					case QECommon.Nanoleaf.MotionParameterType.LOOP:
						return new JsonObject
						{
							["name"] = "loop",
							["value"] = bool.Parse(value)
						};
					// Direction values are passed through as the raw string.
					case QECommon.Nanoleaf.MotionParameterType.LIN_DIRECTION: // { "name": "linDirection", value }
						return new JsonObject
						{
							["name"] = "linDirection",
							["value"] = value
						};
					case QECommon.Nanoleaf.MotionParameterType.RAD_DIRECTION:
						return new JsonObject
						{
							["name"] = "radDirection",
							["value"] = value
						};
					case QECommon.Nanoleaf.MotionParameterType.ROT_DIRECTION:
						return new JsonObject
						{
							["name"] = "rotDirection",
							["value"] = value
						};
					case QECommon.Nanoleaf.MotionParameterType.DELAY_TIME:
						return new JsonObject
						{
							["name"] = "delayTime",
							["value"] = (int)(decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture) * 10)
						};

					// rhythm
					case QECommon.Nanoleaf.MotionParameterType.N_COLORS_PER_FRAME: // { "name": "nColorsPerFrame", value }
						// Parsed as a whole number. Text such as "2.5" throws, so the parameter is
						// dropped.
						return new JsonObject
						{
							["name"] = "nColorsPerFrame",
							["value"] = int.Parse(value)
						};
					// Kept as a double without scaling, unlike the time values.
					case QECommon.Nanoleaf.MotionParameterType.MAIN_COLOR_PROB: // { "name": "mainColorProb", value }
						return new JsonObject
						{
							["name"] = "mainColorProb",
							["value"] = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture)
						};
				}
				// Reached only for a type with no case above. Verify reports it and the parameter
				// is dropped.
				QEDebug.QE.Verify(false, $"[Nanoleaf] Unknown MotionParameterType: {type}");
				return null;
			}
			catch(Exception ex)
			{
				QEDebug.Log.Warning($"[Nanoleaf] GetMotionParameter failed for type={type}, value={value}: {ex.Message}");
				return null;
			}
		}
	}

	/// <summary>
	/// Palette variant that sends colors as hue/saturation/brightness objects.
	/// </summary>
	private sealed class NANOLEAF_PALETTE_COMMAND : NANOLEAF_COMMAND
	{
		[JsonInclude, JsonPropertyName("apexControlEnabled")]
		public bool ApexControlEnabled;

		[JsonInclude, JsonPropertyName("rhythmFeatureSource")]
		public byte Source;

		[JsonInclude, JsonPropertyName("version")]
		public string Version = "2.0";

		[JsonInclude, JsonPropertyName("linesZoneEnabled")]
		public bool LinesZoneEnabled = true;

		[JsonInclude, JsonPropertyName("palette")]
		public NANOLEAF_COLOR[] Colors = [];

		public NANOLEAF_PALETTE_COMMAND(QECommon.Nanoleaf.NANOLEAF_PRESET preset) : base(preset)
		{
			// rhythmFeatureSource is 0 for audio-reactive presets and 1 for every other mode.
			Source = preset.ModeType == QECommon.Nanoleaf.ModeType.AUDIO_REACTIVE ? (byte)0 : (byte)1;

			var colors = new List<NANOLEAF_COLOR>();
			// Each keyframe contributes Count copies of its color, so [(red, 2), (blue, 1)]
			// becomes [red, red, blue], and a Count of 0 contributes nothing.
			colors.AddRange(preset.KeyFrames.SelectMany(keyFrame => Enumerable.Repeat(new NANOLEAF_COLOR((int)keyFrame.Value), (int)keyFrame.Count)));
			Colors = colors.ToArray();
		}
	}

	private sealed class NANOLEAF_HEX_PALETTE_COMMAND : NANOLEAF_COMMAND
	{
		[JsonInclude, JsonPropertyName("hexPalette")]
		public string[] HexPalette = [];

		public NANOLEAF_HEX_PALETTE_COMMAND(QECommon.Nanoleaf.NANOLEAF_PRESET preset) : base(preset)
		{
			var colors = new List<string>();
			// Produces one hex string per keyframe; Count is not applied here. Masking keeps the
			// low 24 bits, so 0x12FF8000 becomes "FF8000".
			colors.AddRange(preset.KeyFrames.Select(kf => (kf.Value & 0xFFFFFF).ToString("X6")));
			HexPalette = colors.ToArray();
		}
	}

	/// <summary>
	/// Wraps a command under the write key. Being generic over the concrete command type matters:
	/// System.Text.Json serializes a field by its declared type, so declaring it as the base class
	/// would drop the subclass's palette fields.
	/// </summary>
	private struct NANOLEAF_WRITE_COMMAND<T> where T : NANOLEAF_COMMAND
	{
		public NANOLEAF_WRITE_COMMAND(T command)
		{
			Write = command;
		}

		[JsonInclude, JsonPropertyName("write")]
		public T? Write;
	}

	/// <summary>
	/// Plain copy of one motion parameter's type and raw string value, as returned in the
	/// CreatePresetPayload tuple.
	/// </summary>
	private struct NANOLEAF_MOTION_PARAMETER
	{
		public QECommon.Nanoleaf.MotionParameterType Type;
		public string Value;
	}

	/// <summary>
	/// Shared path for PUTs whose reply body is not needed. The body is serialized with default
	/// options, so attributes and member names shape the JSON. The result is true only for a 2xx
	/// reply, and the device is passed only for auth logging.
	/// </summary>
	private static async Task<bool> PutAsync<T>(string url, T body, CancellationToken ct, NanoleafDeviceInfo? device = null)
	{
		try
		{
			string reqJson = JsonSerializer.Serialize(body);
			using StringContent content = new StringContent(reqJson, Encoding.UTF8, "application/json");
			using HttpResponseMessage resp = await s_Http.PutAsync(url, content, ct);
			if(!resp.IsSuccessStatusCode)
			{
				// The reply body is read only for the log, and a failure to read it must not hide
				// the status being reported.
				string respBody = string.Empty;
				try
				{
					respBody = await resp.Content.ReadAsStringAsync(ct);
				}
				catch
				{
					// ignore read error when failed
				}

				QEDebug.Log.Warning($"[Nanoleaf] PUT {url} failed. Status={(int)resp.StatusCode} {resp.StatusCode}. ReqBody={reqJson}. RespBody={respBody}");

				// A 401/403 also goes through InvalidateAuth with the URL and request body for
				// diagnosis; other statuses get only the warning above.
				if(LooksLikeAuthFailure(resp.StatusCode, null))
					InvalidateAuth(device, $"PUT {url} -> {resp.StatusCode}", url, reqJson, null);

				return false;
			}

			QEDebug.Log.Info($"[Nanoleaf] PUT {url} succeeded. ReqBody={reqJson}");
			return true;
		}
		catch(HttpRequestException httpEx)
		{
			// HttpClient.PutAsync does not throw for error statuses, so exceptions here mostly
			// come from transport failures, where StatusCode is null and the error branch logs.
			if (LooksLikeAuthFailure(httpEx.StatusCode, httpEx))
				InvalidateAuth(device, "PUT " + url + " -> " + (httpEx.StatusCode?.ToString() ?? httpEx.Message), null, null, null);
			else
				QEDebug.Log.Error("[Nanoleaf] PUT " + url + " exception: " + httpEx.Message);

			return false;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Error($"[Nanoleaf] PUT {url} exception: {ex.Message}");
			return false;
		}
	}

	/// <summary>
	/// Issue a PUT to a Nanoleaf endpoint that returns data (e.g. /effects with
	/// "requestAll"). Returns the raw response body text on 2xx, or null on
	/// any error. The sibling <see cref="PutAsync{T}"/> ignores the body.
	/// </summary>
	private static async Task<string?> PutAndReadAsync<T>(string url, T body, CancellationToken ct, NanoleafDeviceInfo? device = null)
	{
		try
		{
			string reqJson = JsonSerializer.Serialize(body);
			using StringContent content = new StringContent(reqJson, Encoding.UTF8, "application/json");
			using HttpResponseMessage resp = await s_Http.PutAsync(url, content, ct);
			// The body is read before the status check so the same text serves both the failure
			// log and the success result. A read failure leaves it empty, which callers treat as
			// an empty reply.
			string respBody = string.Empty;
			try { respBody = await resp.Content.ReadAsStringAsync(ct); } catch { /* ignore read error when failed */ }

			if(!resp.IsSuccessStatusCode)
			{
				QEDebug.Log.Warning($"[Nanoleaf] PUT {url} failed. Status={(int)resp.StatusCode} {resp.StatusCode}. ReqBody={reqJson}. RespBody={respBody}");

				if(LooksLikeAuthFailure(resp.StatusCode, null))
					InvalidateAuth(device, $"PUT {url} -> {resp.StatusCode}", url, reqJson, null);

				return null;
			}
			return respBody;
		}
		catch(HttpRequestException httpEx)
		{
			if (LooksLikeAuthFailure(httpEx.StatusCode, httpEx))
				InvalidateAuth(device, "PUT " + url + " -> " + (httpEx.StatusCode?.ToString() ?? httpEx.Message), null, null, null);
			else
				QEDebug.Log.Error("[Nanoleaf] PUT " + url + " exception: " + httpEx.Message);
			return null;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Error($"[Nanoleaf] PUT {url} exception: {ex.Message}");
			return null;
		}
	}

	/// <summary>
	/// Builds the same expanded color list and motion choice as the palette command, but as plain
	/// data. It holds colors repeated per keyframe Count, the current motion type, and the chosen
	/// config's raw parameters without name/value conversion.
	/// </summary>
	private static (NANOLEAF_COLOR[] Colors, QECommon.Nanoleaf.MotionType Type, NANOLEAF_MOTION_PARAMETER[] Parameters) CreatePresetPayload(QECommon.Nanoleaf.NANOLEAF_PRESET preset)
	{
		// Verify checks that the preset has at least one keyframe before colors are built.
		QEDebug.QE.Verify(preset.KeyFrames.Length != 0, $"[Nanoleaf] CreatePresetPayload: preset.KeyFrames.Length must not be 0.{preset.Name}");

		QECommon.Nanoleaf.NANOLEAF_MOTION_CONFIG motionConfig = NANOLEAF_COMMAND.GetCurrentMotionConfig(preset);
		var colors = new List<NANOLEAF_COLOR>();
		colors.AddRange(preset.KeyFrames.SelectMany(keyFrame => Enumerable.Repeat(new NANOLEAF_COLOR((int)keyFrame.Value), (int)keyFrame.Count)));
		NANOLEAF_COLOR[] colorsArray = colors.ToArray();
		QECommon.Nanoleaf.MotionType type = preset.CurrentMotionType;
		var parameters = new List<NANOLEAF_MOTION_PARAMETER>();
		parameters.AddRange(motionConfig.MotionParameters.Select(parameter => new NANOLEAF_MOTION_PARAMETER { Type = parameter.Type, Value = parameter.Value }));
		return (colorsArray, type, [.. parameters]);
	}

	// ---------------- Real-time streaming (UDP) ----------------

	/// <summary>
	/// Send one rhythm feature packet (energy + 32 FFT bins) via UDP.
	/// </summary>
	public async Task<bool> SendRhythmFeaturesAsync(NanoleafDeviceInfo d, ushort energy, IReadOnlyList<byte> fft32, CancellationToken ct = default)
	{
		// The packet layout has room for exactly 32 bins, so any other count is rejected before
		// the packet is built.
		if (fft32.Count != 32)
		{
			QEDebug.Log.Warning($"[Nanoleaf] SendRhythmFeatures: fft32 length must be 32, got {fft32.Count}.");
			return false;
		}

		try
		{
			// Layout: byte 0 is 1 and byte 1 is 34 (two energy bytes plus 32 bins). Bytes 2-3 hold
			// energy big-endian, followed by the bins in order. Energy 0x1234 is written as 0x12,
			// 0x34.
			byte[] datagram = new byte[36]; // 4 + 32
			datagram[0] = 1;
			datagram[1] = 34; // "length"
			datagram[2] = (byte)(energy >> 8);
			datagram[3] = (byte)(energy & 0xFF);
			for (int i = 0; i < 32; i++)
				datagram[4 + i] = fft32[i];

			// The local address is looked up once and cached on the device. It must be set before
			// GetOrCreateUdpClient so a new socket binds to it. If the lookup returns null, ??=
			// leaves it null and the lookup repeats on the next send.
			d.CachedLocalAddr ??= PickLocalIPv4ForHost(d.Host);

			UdpClient udp = GetOrCreateUdpClient(d);
			// WaitAsync lets the caller's token end the wait, since this SendAsync overload takes
			// no token. The send itself may still complete.
			await udp.SendAsync(datagram, datagram.Length, d.Host, RhythmFeatureStreamPort).WaitAsync(ct);
			return true;
		}
		catch (Exception ex)
		{
			QEDebug.Log.Error($"[Nanoleaf] SendRhythmFeatures exception: {ex.Message}");
			// Any failure drops the cached socket so the next packet builds a new one.
			DisposeUdpClient(d.Host);
			return false;
		}
	}

	/// <summary>
	/// Put the device into ext-control (v2) mode so it accepts UDP frames.
	/// </summary>
	public async Task<bool> EnableExtControlAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
	{
		try
		{
			// Must run before SendStreamFrameAsync. It is sent directly rather than through
			// PutAsync, so the failure log carries the status and reply body but not the request
			// body.
			string json = JsonSerializer.Serialize(new { write = new { command = "display", animType = "extControl", extControlVersion = "v2" } });

			using StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
			using HttpResponseMessage resp = await s_Http.PutAsync(d.AuthUrl + "/effects", content, ct);
			if(!resp.IsSuccessStatusCode)
			{
				string body = string.Empty;
				try { body = await resp.Content.ReadAsStringAsync(ct); } catch { /* ignore read error when failed */}

				QEDebug.Log.Warning($"[Nanoleaf] EnableExtControl failed. Status={(int)resp.StatusCode} {resp.StatusCode}. RespBody={body}");
				return false;
			}

			QEDebug.Log.Info("[Nanoleaf] ExtControl v2 enabled on " + d.Host + ".");
			return true;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Error("[Nanoleaf] EnableExtControl exception: " + ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Send one per-panel RGB update via the UDP ExtControl port, 8 bytes per panel.
	/// </summary>
	public async Task<bool> SendStreamFrameAsync(NanoleafDeviceInfo d, IReadOnlyList<NanoleafLedColor> leds, CancellationToken ct = default)
	{
		// An empty list counts as success, and no packet is sent.
		if(leds.Count == 0)
			return true; // nothing to do

		// The panel count is written into two header bytes, so more than 65535 panels cannot be
		// encoded.
		if(leds.Count > 0xFFFF)
		{
			QEDebug.Log.Warning($"[Nanoleaf] SendStreamFrame: too many LEDs ({leds.Count}).");
			return false;
		}

		try
		{
			// Size is 2 header bytes plus 8 per panel, so 3 panels give 26 bytes with header 0x00
			// 0x03.
			byte[] datagram = new byte[2 + leds.Count * 8];
			datagram[0] = (byte)(leds.Count >> 8);
			datagram[1] = (byte)(leds.Count & 0xFF);

			int offset = 2;
			foreach(NanoleafLedColor led in leds)
			{
				// Each entry holds the panel id as high then low byte, then R, G and B, a zero W
				// byte, and the transition time as high then low byte.
				datagram[offset++] = (byte)(led.PanelId >> 8);
				datagram[offset++] = (byte)(led.PanelId & 0xFF);
				datagram[offset++] = led.R;
				datagram[offset++] = led.G;
				datagram[offset++] = led.B;
				datagram[offset++] = 0x00; // W reserved
				datagram[offset++] = (byte)(led.TransitionTime100Ms >> 8);
				datagram[offset++] = (byte)(led.TransitionTime100Ms & 0xFF);
			}

			// Same caching as the rhythm path, plus a one-time log of the chosen source address;
			// "default" means the OS picks it.
			if (d.CachedLocalAddr == null)
			{
				d.CachedLocalAddr = PickLocalIPv4ForHost(d.Host);
				QEDebug.Log.Info($"[Nanoleaf] UDP stream will use local addr: {d.CachedLocalAddr?.ToString() ?? "default"} -> {d.Host}:{ExtControlStreamPort}");
			}

			UdpClient udp = GetOrCreateUdpClient(d);
			await udp.SendAsync(datagram, datagram.Length, d.Host, ExtControlStreamPort).WaitAsync(ct);
			return true;
		}
		catch(Exception ex)
		{
			QEDebug.Log.Error("[Nanoleaf] SendStreamFrame exception: " + ex.Message);
			DisposeUdpClient(d.Host);
			return false;
		}
	}

	/// <summary>
	/// Keyed by host, so both UDP paths share one socket per device. A new socket binds to the
	/// cached local address on port 0, letting the OS choose the port, or stays unbound. A socket
	/// created before an address was found stays unbound until it is disposed.
	/// </summary>
	private UdpClient GetOrCreateUdpClient(NanoleafDeviceInfo d)
	{
		return m_UdpClients.GetOrAdd(d.Host, _ =>
			d.CachedLocalAddr != null ? new UdpClient(new IPEndPoint(d.CachedLocalAddr, 0)) : new UdpClient());
	}

	private void DisposeUdpClient(string host)
	{
		// TryRemove lets only one caller take the socket out of the map, so concurrent failures
		// dispose it once.
		if(m_UdpClients.TryRemove(host, out UdpClient? udp))
		{
			try { udp.Dispose(); } catch { /* ignore dispose error */ }
		}
	}

	/// <summary>
	/// Returns the first IPv4 address on an up interface whose first three bytes match the host's;
	/// host a.b.c.40 matches local a.b.c.7 but not a.b.d.7. A host that is not an IP literal gives
	/// null, as does no match or a failed enumeration.
	/// </summary>
	private static IPAddress? PickLocalIPv4ForHost(string host)
	{
		if (!IPAddress.TryParse(host, out IPAddress? hostAddr))
			return null;

		byte[] hostBytes = hostAddr.GetAddressBytes();

		try
		{
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (ni.OperationalStatus != OperationalStatus.Up)
					continue;
				foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
				{
					if (ua.Address.AddressFamily != AddressFamily.InterNetwork)
						continue;
					byte[] b = ua.Address.GetAddressBytes();
					if (b[0] == hostBytes[0] && b[1] == hostBytes[1] && b[2] == hostBytes[2])
						return ua.Address;
				}
			}
		}
		catch
		{
			// enumeration failure -> fall back to OS default
		}

		// Null makes the caller send from an unbound socket, leaving the source address to the OS.
		return null;
	}
}
