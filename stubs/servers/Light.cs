// Stand-in for a networked light panel: answers mDNS queries for its service on this machine and keeps the state set over HTTP.
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandInServers;

/// <summary>
/// One light: HTTP on 127.0.0.1 (POST /api/v1/new pairs and gives a token; with the token: the state, the effects and their
/// write commands), announced by mDNS as an instance of "_nanoleafapi._tcp.local" at 127.0.0.1 and its HTTP port.
/// Settings: --light-port (HTTP port; no light without it), --light-name, --light-model, --light-firmware.
/// </summary>
public class Light
{
    public const string SERVICE = "_nanoleafapi._tcp.local";
    private const int MDNS_PORT = 5353;

    public readonly ConcurrentDictionary<string, bool> Tokens = new();
    /// <summary>
    /// A real panel's state also has ct and colorMode. This stub has only these four keys, so a GET
    /// of any other key answers 404 and a PUT of one answers 400.
    /// </summary>
    public readonly JsonObject State = new()
    {
        ["on"] = new JsonObject { ["value"] = false },
        ["brightness"] = new JsonObject { ["value"] = 100, ["max"] = 100, ["min"] = 0 },
        ["hue"] = new JsonObject { ["value"] = 0, ["max"] = 360, ["min"] = 0 },
        ["sat"] = new JsonObject { ["value"] = 0, ["max"] = 100, ["min"] = 0 },
    };
    public readonly ConcurrentDictionary<string, JsonObject> Effects = new();
    public string Selected = "";
    public JsonObject Displayed;

    private readonly string m_Name, m_Model, m_Firmware;
    private int m_Port;
    private UdpClient m_Mdns;

    public Light(string name, string model, string firmware)
    {
        (m_Name, m_Model, m_Firmware) = (name, model, firmware);
    }

    public static WebApplication Build(string[] args, out Light light)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls("http://127.0.0.1:" + builder.Configuration["light-port"]);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var it = light = new Light(app.Configuration["light-name"] ?? "Light Panels 5A:3C",
            app.Configuration["light-model"] ?? "NL22", app.Configuration["light-firmware"] ?? "1.0.0");
        it.Map(app);
        app.Lifetime.ApplicationStarted.Register(() => it.Announce(new Uri(app.Urls.First()).Port));
        app.Lifetime.ApplicationStopping.Register(() => it.m_Mdns?.Dispose());
        return app;
    }

    private void Map(WebApplication app)
    {
        // A real panel gives out a token only while its pairing mode is on and answers 403
        // otherwise. This stub pairs on every POST and keeps each 32-hex-digit token until a
        // DELETE with it removes it.
        app.MapPost("/api/v1/new", () =>
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            Tokens[token] = true;
            return Results.Json(new JsonObject { ["auth_token"] = token });
        });
        var api = app.MapGroup("/api/v1/{token}").AddEndpointFilter(async (ctx, next) =>
            Tokens.ContainsKey((string)ctx.HttpContext.GetRouteValue("token")) ? await next(ctx) : Results.Unauthorized());
        api.MapDelete("", (string token) => Tokens.TryRemove(token, out _) ? Results.NoContent() : Results.Unauthorized());
        api.MapGet("", () =>
        {
            lock (State)
            {
                return Results.Json(new JsonObject
                {
                    ["name"] = m_Name, ["model"] = m_Model, ["firmwareVersion"] = m_Firmware, ["state"] = State.DeepClone(),
                    ["effects"] = new JsonObject { ["select"] = Selected, ["effectsList"] = EffectNames() }
                });
            }
        });
        api.MapGet("/state/{key}", (string key) =>
        {
            lock (State)
            {
                return State[key] is JsonNode value ? Results.Json(value.DeepClone()) : Results.NotFound();
            }
        });
        api.MapPut("/state", (JsonObject body) =>
        {
            lock (State)
            {
                foreach (var (key, value) in body)
                {
                    // A real panel also accepts increment and duration inside a state value. This
                    // stub requires value: a body with only an increment gets 400, and a duration
                    // is ignored.
                    if (State[key] is not JsonObject current || value?["value"] is not JsonNode set)
                    {
                        return Results.BadRequest("unknown state " + key);
                    }
                    current["value"] = set.DeepClone();
                }
            }
            return Results.NoContent();
        });
        api.MapGet("/effects/effectsList", () => Results.Json(EffectNames()));
        api.MapGet("/effects/select", () => Results.Json(Selected));
        api.MapPut("/effects", (JsonObject body) =>
        {
            if (body["select"] is JsonNode select)
            {
                string name = (string)select;
                if (!Effects.ContainsKey(name))
                {
                    return Results.NotFound();
                }
                Selected = name;
                return Results.NoContent();
            }
            if (body["write"] is not JsonObject write)
            {
                return Results.BadRequest("select or write expected");
            }
            switch ((string)write["command"])
            {
                case "add":
                    Effects[(string)write["animName"]] = write;
                    return Results.NoContent();
                case "display":
                    Displayed = write;
                    return Results.NoContent();
                case "request":
                    return Effects.TryGetValue((string)write["animName"] ?? "", out var effect) ? Results.Json(effect) : Results.NotFound();
                case "requestAll":
                    return Results.Json(new JsonObject { ["animations"] = new JsonArray([.. Effects.Values.Select(e => e.DeepClone())]) });
                case "requestPlugins":
                    return Results.Json(new JsonArray([.. Effects.Values.Select(e => (string)e["pluginUuid"]).Where(u => u != null).Distinct()
                        .Select(u => (JsonNode)u)]));
                default:
                    Displayed = write;
                    return Results.NoContent();
            }
        });
    }

    private JsonArray EffectNames() => new([.. Effects.Keys.Order().Select(n => (JsonNode)n)]);

    /// <summary>Listens on the mDNS group and answers each query for the service with its PTR, SRV, TXT and A records.</summary>
    private void Announce(int port)
    {
        m_Port = port;
        m_Mdns = new UdpClient(AddressFamily.InterNetwork);
        m_Mdns.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        m_Mdns.Client.Bind(new IPEndPoint(IPAddress.Any, MDNS_PORT));
        var group = IPAddress.Parse("224.0.0.251");
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.SupportsMulticast))
        {
            foreach (var addr in nic.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
            {
                try
                {
                    m_Mdns.JoinMulticastGroup(group, addr.Address);
                }
                catch (SocketException)
                {
                    // an interface that takes no multicast membership
                }
            }
        }
        _ = Task.Run(async () =>
        {
            while (true)
            {
                UdpReceiveResult r;
                try
                {
                    r = await m_Mdns.ReceiveAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException or SocketException)
                {
                    return;
                }
                if (AsksForService(r.Buffer))
                {
                    byte[] answer = Answer();
                    await m_Mdns.SendAsync(answer, answer.Length, new IPEndPoint(group, MDNS_PORT));
                }
            }
        });
    }

    private static bool AsksForService(byte[] data)
    {
        if (data.Length < 12 || (data[2] & 0x80) != 0 || ((data[4] << 8) | data[5]) == 0)
        {
            return false;
        }
        var name = new StringBuilder();
        for (int pos = 12; pos < data.Length && data[pos] != 0 && pos + 1 + data[pos] <= data.Length; pos += 1 + data[pos])
        {
            name.Append(name.Length > 0 ? "." : "").Append(Encoding.ASCII.GetString(data, pos + 1, data[pos]));
        }
        return name.ToString().Equals(SERVICE, StringComparison.OrdinalIgnoreCase);
    }

    private byte[] Answer()
    {
        string instance = m_Name + "." + SERVICE, host = m_Name.Replace(' ', '-') + ".local";
        var ms = new MemoryStream();
        ms.Write([0, 0, 0x84, 0, 0, 0, 0, 4, 0, 0, 0, 0]);
        Record(ms, SERVICE, 12, Name(instance));
        var srv = new MemoryStream();
        srv.Write([0, 0, 0, 0, (byte)(m_Port >> 8), (byte)m_Port]);
        srv.Write(Name(host));
        Record(ms, instance, 33, srv.ToArray());
        var txt = new MemoryStream();
        foreach (string s in new[] { "md=" + m_Model, "srcvers=" + m_Firmware })
        {
            txt.WriteByte((byte)s.Length);
            txt.Write(Encoding.UTF8.GetBytes(s));
        }
        Record(ms, instance, 16, txt.ToArray());
        Record(ms, host, 1, [127, 0, 0, 1]);
        return ms.ToArray();
    }

    private static void Record(MemoryStream ms, string name, int type, byte[] data)
    {
        ms.Write(Name(name));
        ms.Write([(byte)(type >> 8), (byte)type, 0, 1, 0, 0, 0x11, 0x94, (byte)(data.Length >> 8), (byte)data.Length]);
        ms.Write(data);
    }

    private static byte[] Name(string name)
    {
        var ms = new MemoryStream();
        foreach (string part in name.Split('.'))
        {
            ms.WriteByte((byte)part.Length);
            ms.Write(Encoding.ASCII.GetBytes(part));
        }
        ms.WriteByte(0);
        return ms.ToArray();
    }
}
