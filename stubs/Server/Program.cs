// Stand-in for the cloud the desktop program talks to: the gateway API and its log ingestion, the
// OpenID Connect server, the two SignalR hubs, the update media and release feed, the web pages,
// and the operator routes through which the web application drives a desktop.
//
//   dotnet Server.dll --urls http://127.0.0.1:5080 --user <name> --data <folder> [options]
//
// Options:
//   --refuse                       sign-in refused (authorize redirects with error=access_denied)
//   --access-token-seconds <n>     access token lifetime (default 300)
//   --refuse-versions <v,v|*>      compatibility answers Error for these program versions
//   --blacklist <sn,sn>            these series are blacklisted
//   --calibration <sn>=<date|none> last calibration date of a series (repeatable)
//
// Routes: /health, /api/... (Gateway.cs), /oidc/... (Oidc.cs), /hubs/devices and /hubs/zalvimex
// (Hubs.cs), /media/... and /releases/..., /web/..., /operator/... (below and in Gateway.cs, Hubs.cs).
//
// The data folder holds everything received, as files and JSON a run can read:
//   oidc.jsonl, oidc/refresh-tokens.json      sign-in events, refresh tokens (used / revoked)
//   compatibility.jsonl                       each compatibility request with its answer
//   users/<user>/configuration.json           user configuration (PATCH /api/configurations/users)
//   geolocations.jsonl, heartbeats.jsonl, update-history.jsonl, series-connected.jsonl
//   series.json                               series: versions, calibration date, blacklist
//   jobs/<sn>/<file>, job-uploads.jsonl       job files and each upload's answer
//   graphs/<sn>/<job begin>/<file>, graph-uploads.jsonl
//   logs/<file>, logs.jsonl                   log archives; logentries.jsonl log entry batches
//   media/<update name>                       update archives
//   releases/<file>                           Velopack feed files (none: an empty feed)
//   hubs/<user>.json                          what the desktop reported over the hubs
using System.Text.Json;
using Server;

ServerOptions options;
try
{
    options = ServerOptions.Parse(args);
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    return 2;
}

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseUrls(options.Urls);
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.Services.AddSignalR();
builder.Services.AddSingleton(new ServerState(options));
builder.Services.AddSingleton<Oidc>();
builder.Services.AddSingleton<Catalogue>();
builder.Services.AddSingleton<HubStates>();

var app = builder.Build();
var state = app.Services.GetRequiredService<ServerState>();
var oidc = app.Services.GetRequiredService<Oidc>();

// Bearer tokens from the OpenID Connect part: required on /api (but compatibility and log entries)
// and /hubs; SignalR passes the token as access_token in the query on WebSockets.
app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    var required = path.StartsWithSegments("/hubs")
        || (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/compatibility") && !path.StartsWithSegments("/api/logentries"));
    var header = context.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : context.Request.Query["access_token"].ToString();
    if (token.Length > 0 && (path.StartsWithSegments("/api") || path.StartsWithSegments("/hubs")))
    {
        var user = oidc.Validate(token, Oidc.Issuer(context.Request));
        if (user == null)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        context.User = user;
    }
    else if (required)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

oidc.Map(app);
Gateway.Map(app);
Hubs.Map(app);
Pages.Map(app);

app.MapGet("/operator/state", (HubStates hubs) => Results.Json(new
{
    state.User,
    state.RefuseSignIn,
    state.HealthUp,
    state.CompatibilityRules,
    Series = state.Store.Read<Dictionary<string, SerieRecord>>("series.json"),
    Hubs = hubs.Snapshot(),
}));
app.MapPost("/operator/health", (bool up) => state.HealthUp = up);
app.MapPost("/operator/sessions/revoke", (string? user) => Results.Json(new { Revoked = oidc.RevokeSessions(user ?? state.User) }));

app.MapGet("/releases/{file}", (string file) =>
{
    var path = state.Store.PathOf("releases", Path.GetFileName(file));
    if (File.Exists(path))
        return Results.File(path);
    return file.StartsWith("releases.") && file.EndsWith(".json") ? Results.Text("""{"Assets":[]}""", "application/json") : Results.NotFound();
});

app.Run();
return 0;

namespace Server
{
    public sealed class ServerOptions
    {
        public string Urls { get; private set; } = "http://127.0.0.1:5080";
        public string User { get; private set; } = "user";
        public string Data { get; private set; } = "server-data";
        public bool Refuse { get; private set; }
        public int AccessTokenSeconds { get; private set; } = 300;
        public List<string> RefusedVersions { get; } = [];
        public List<string> Blacklist { get; } = [];
        public Dictionary<string, string> Calibrations { get; } = [];

        public static ServerOptions Parse(string[] args)
        {
            var options = new ServerOptions();
            for (var i = 0; i < args.Length; i++)
            {
                var name = args[i];
                if (name == "--refuse")
                {
                    options.Refuse = true;
                    continue;
                }
                var value = i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{name} needs a value");
                var list = value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                switch (name)
                {
                    case "--urls": options.Urls = value; break;
                    case "--user": options.User = value; break;
                    case "--data": options.Data = value; break;
                    case "--access-token-seconds": options.AccessTokenSeconds = int.Parse(value); break;
                    case "--refuse-versions": options.RefusedVersions.AddRange(list); break;
                    case "--blacklist": options.Blacklist.AddRange(list); break;
                    case "--calibration":
                        var parts = value.Split('=', 2);
                        options.Calibrations[parts[0]] = parts.Length == 2 ? parts[1] : throw new ArgumentException("--calibration <sn>=<date|none>");
                        break;
                    default: throw new ArgumentException($"unknown option {name}");
                }
            }
            return options;
        }
    }

    /// <summary>A compatibility answer for the program versions it names ("*" for all).</summary>
    public sealed class CompatibilityRule
    {
        public string Action { get; set; } = "Error";
        public List<string> Versions { get; set; } = [];
        public Dictionary<string, string>? Message { get; set; }
        public string? MessageLink { get; set; }
    }

    /// <summary>The server's settings and toggles, and its data folder.</summary>
    public sealed class ServerState
    {
        public ServerState(ServerOptions options)
        {
            Store = new Store(options.Data);
            User = options.User;
            RefuseSignIn = options.Refuse;
            AccessTokenSeconds = options.AccessTokenSeconds;
            Options = options;
            if (options.RefusedVersions.Count > 0)
                CompatibilityRules.Add(new CompatibilityRule { Action = "Error", Versions = options.RefusedVersions });
        }

        public Store Store { get; }
        public ServerOptions Options { get; }
        public string User { get; }
        public bool RefuseSignIn { get; }
        public bool HealthUp { get; set; } = true;
        public int AccessTokenSeconds { get; }
        public List<CompatibilityRule> CompatibilityRules { get; set; } = [];
    }

    /// <summary>The data folder: JSON documents, JSON lines and received files.</summary>
    public sealed class Store
    {
        private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
        private readonly object _lock = new();

        public Store(string root)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string PathOf(params string[] parts) => Path.Combine([Root, .. parts]);

        public void Append(string file, object value)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(file))!);
                File.AppendAllText(PathOf(file), JsonSerializer.Serialize(value) + "\n");
            }
        }

        /// <summary>Writes through a temporary file, so a reader never sees half a document.</summary>
        public void Write(string file, object value) => Save(file, JsonSerializer.SerializeToUtf8Bytes(value, Indented));

        public void Save(string file, byte[] bytes)
        {
            lock (_lock)
            {
                var path = PathOf(file);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path + ".tmp", bytes);
                File.Move(path + ".tmp", path, true);
            }
        }

        public T? Read<T>(string file)
        {
            lock (_lock)
            {
                return File.Exists(PathOf(file)) ? JsonSerializer.Deserialize<T>(File.ReadAllText(PathOf(file))) : default;
            }
        }
    }

    /// <summary>Plain pages for the web links the program opens in the browser.</summary>
    public static class Pages
    {
        public static IResult Html(string title, string text) => Results.Content(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{System.Net.WebUtility.HtmlEncode(title)}</title></head>" +
            $"<body><h1>{System.Net.WebUtility.HtmlEncode(title)}</h1><p>{System.Net.WebUtility.HtmlEncode(text)}</p></body></html>",
            "text/html");

        public static void Map(WebApplication app)
        {
            var user = app.Services.GetRequiredService<ServerState>().User;
            app.MapGet("/web", () => Html("Web application", $"Home page of {user}."));
            app.MapGet("/web/series/{sn}", (string sn) => Html($"Series {sn}", $"Information page of the series {sn}."));
            app.MapGet("/web/calibration-request/{sn}", (string sn) => Html($"Calibration request {sn}", $"Calibration request for the series {sn}."));
            app.MapGet("/web/jobs", () => Html("Jobs", $"Jobs of {user}."));
            app.MapGet("/web/profile", () => Html("Profile", $"Profile of {user}."));
            app.MapGet("/web/compatibility", () => Html("Compatibility", "Versions of the program this service supports."));
        }
    }
}
