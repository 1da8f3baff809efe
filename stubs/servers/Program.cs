// Stand-in for the cloud servers (sign-in, profile store, files, uploads) that the service's cloud jobs call, on 127.0.0.1,
// and, with --light-port, for a networked light (Light.cs).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServers;

public static class Program
{
    public static void Main(string[] args)
    {
        var cloud = Build(args);
        if (cloud.Configuration["light-port"] != null)
        {
            Light.Build(args, out _).Start();
        }
        cloud.Run();
    }

    /// <summary>
    /// Settings: --urls (default http://127.0.0.1:5180), --data (the folder served and written, default "data" beside the program).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5180");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        string data = Path.GetFullPath(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
        Directory.CreateDirectory(data);
        var signIn = new SignIn();
        signIn.Map(app);
        new ProfileStore(signIn).Map(app);
        Files.Map(app, data);
        return app;
    }
}

/// <summary>The sign-in service: keeps the accounts registered with it and their tokens; a wrong password is refused.</summary>
public class SignIn
{
    private const long ACCESS_EXPIRES = 1800;
    private const long REFRESH_EXPIRES = 30 * 86400;

    public class Account
    {
        public string Id, No, Email, Password, FirstName, LastName, Country, Created, Modified, LastLogin;
        public bool Subscribe;
    }

    public readonly ConcurrentDictionary<string, Account> Accounts = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, Account> m_AccessTokens = new();
    private readonly ConcurrentDictionary<string, Account> m_RefreshTokens = new();

    public void Map(WebApplication app)
    {
        var api = app.MapGroup("/apps/v1");
        api.MapPost("/auth/check-existence", (JsonObject req) =>
        {
            bool exists = Accounts.ContainsKey((string)req["username"] ?? "");
            return Results.Json(new JsonObject { ["account_exists"] = exists, ["account_activated"] = exists });
        });
        api.MapPost("/customers", (JsonObject req) =>
        {
            var c = req["customer"];
            string email = (string)c?["email_address"], password = (string)req["password"];
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                return Results.BadRequest("email_address and password are required");
            }
            string now = Now();
            var account = new Account
            {
                Id = Guid.NewGuid().ToString("N"), No = (Accounts.Count + 1).ToString("D8"), Email = email, Password = password,
                FirstName = (string)c["first_name"], LastName = (string)c["last_name"], Country = (string)c["country_code"],
                Subscribe = (bool?)c["subscribe"] ?? false, Created = now, Modified = now
            };
            if (!Accounts.TryAdd(email, account))
            {
                return Results.Conflict("account exists");
            }
            JsonObject res = Info(account);
            res["authType"] = "password";
            res["creationDate"] = account.Created;
            res["login"] = email;
            return Results.Json(res);
        });
        api.MapPost("/auth/login", (JsonObject req) =>
        {
            if (!Accounts.TryGetValue((string)req["username"] ?? "", out var account) || account.Password != (string)req["password"])
            {
                return Results.Unauthorized();
            }
            account.LastLogin = Now();
            return Results.Json(Tokens(account, true));
        });
        api.MapPost("/auth/refresh-access-token", (JsonObject req) =>
        {
            if (!m_RefreshTokens.TryRemove((string)req["refresh_token"] ?? "", out var account))
            {
                return Results.BadRequest("unknown refresh token");
            }
            return Results.Json(Tokens(account, false));
        });
        api.MapPost("/auth/logout", (HttpRequest http, JsonObject req) =>
        {
            m_RefreshTokens.TryRemove((string)req["refresh_token"] ?? "", out _);
            m_AccessTokens.TryRemove(http.Headers["customer-token"].ToString(), out _);
            return Results.Json(new JsonObject());
        });
        api.MapPut("/auth/reset-password-request", (JsonObject req) =>
            Accounts.ContainsKey((string)req["username"] ?? "") ? Results.Json(new JsonObject()) : Results.NotFound());
        api.MapGet("/customers/{id}", (string id, HttpRequest http) =>
            Customer(id, http) is Account account ? Results.Json(Info(account)) : Results.Unauthorized());
        api.MapPut("/customers/{id}", (string id, HttpRequest http, JsonObject req) =>
        {
            if (Customer(id, http) is not Account account)
            {
                return Results.Unauthorized();
            }
            account.FirstName = (string)req["first_name"] ?? account.FirstName;
            account.LastName = (string)req["last_name"] ?? account.LastName;
            account.Subscribe = (bool?)req["subscribe"] ?? account.Subscribe;
            account.Modified = Now();
            return Results.Json(Info(account));
        });
    }

    /// <summary>The account whose access token the request carries in "customer-token", when it is the customer named.</summary>
    public Account Customer(string id, HttpRequest http)
    {
        return m_AccessTokens.TryGetValue(http.Headers["customer-token"].ToString(), out var account) && account.Id == id ? account : null;
    }

    private JsonObject Tokens(Account account, bool asText)
    {
        string access = NewToken(), refresh = NewToken();
        m_AccessTokens[access] = account;
        m_RefreshTokens[refresh] = account;
        // the log-in answer carries the lifetimes as text, the refresh answer as numbers
        return new JsonObject
        {
            ["customer_id"] = account.Id, ["access_token"] = access, ["refresh_token"] = refresh,
            ["expires_in"] = asText ? ACCESS_EXPIRES.ToString() : ACCESS_EXPIRES,
            ["refresh_token_expires_in"] = asText ? REFRESH_EXPIRES.ToString() : REFRESH_EXPIRES
        };
    }

    private static JsonObject Info(Account a) => new()
    {
        ["customerId"] = a.Id, ["customerNo"] = a.No, ["email"] = a.Email, ["firstName"] = a.FirstName, ["lastName"] = a.LastName,
        ["lastLoginTime"] = a.LastLogin, ["lastModified"] = a.Modified, ["c_countryCode"] = a.Country, ["c_isActive"] = true,
        ["enabled"] = true, ["c_addtoEmailList"] = a.Subscribe
    };

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
}

/// <summary>The profile store: one raw profile document a customer, with its ETag; a signed-in customer reaches only its own.</summary>
public class ProfileStore(SignIn signIn)
{
    private readonly ConcurrentDictionary<string, (string Body, string ETag)> m_Profiles = new();

    public void Map(WebApplication app)
    {
        const string PATH = "/apps/v1/customers/{id}/user-profile/quantum-engine";
        app.MapMethods(PATH, ["GET", "HEAD"], (string id, HttpContext http) =>
        {
            if (signIn.Customer(id, http.Request) == null)
            {
                return Results.Unauthorized();
            }
            if (!m_Profiles.TryGetValue(id, out var profile))
            {
                return Results.NotFound();
            }
            http.Response.Headers.ETag = profile.ETag;
            return Results.Text(profile.Body, "application/json");
        });
        app.MapPut(PATH, async (string id, HttpContext http) =>
        {
            if (signIn.Customer(id, http.Request) == null)
            {
                return Results.Unauthorized();
            }
            string body = await new StreamReader(http.Request.Body).ReadToEndAsync();
            try
            {
                JsonDocument.Parse(body).Dispose();
            }
            catch (JsonException)
            {
                return Results.BadRequest("not json");
            }
            string etag = "\"" + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(body)))[..16] + "\"";
            m_Profiles[id] = (body, etag);
            http.Response.Headers.ETag = etag;
            return Results.Json(new JsonObject { ["etag"] = etag });
        });
    }
}

/// <summary>Files: GET and HEAD serve the data folder by path (with their length); POST under /uploads/ keeps each part sent.</summary>
public static class Files
{
    public static void Map(WebApplication app, string data)
    {
        app.MapMethods("/{**path}", ["GET", "HEAD"], (string path) =>
        {
            string file = Path.GetFullPath(Path.Combine(data, path ?? ""));
            if (!file.StartsWith(data + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                return Results.NotFound();
            }
            string type = Path.GetExtension(file) is ".json" or "" ? "application/json" : "application/octet-stream";
            return Results.File(file, type, Path.GetFileName(file), enableRangeProcessing: true);
        });
        app.MapPost("/uploads/{**name}", async (HttpRequest http) =>
        {
            if (!http.HasFormContentType)
            {
                return Results.BadRequest("multipart form expected");
            }
            var form = await http.ReadFormAsync();
            string id = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(data, "uploads", id);
            Directory.CreateDirectory(folder);
            foreach (var part in form.Files)
            {
                await using var target = File.Create(Path.Combine(folder, part.Name + "_" + Path.GetFileName(part.FileName)));
                await part.CopyToAsync(target);
            }
            foreach (var field in form)
            {
                await File.WriteAllTextAsync(Path.Combine(folder, field.Key + ".txt"), field.Value.ToString());
            }
            return Results.Text(id);
        });
    }
}
