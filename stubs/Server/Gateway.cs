// Stand-in for the cloud gateway API (the routes GatewayService and LogApiAppender call), its
// series data (versions, calibration dates, blacklist) and the catalogue of update archives served
// under /media. Operator routes: PUT /operator/compatibility, PUT /operator/series/{sn},
// POST /operator/updates?name=<update name> (body: the zip archive).
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HeartBeatAPI.Domain.Models.DTOs;
using LogAPI.Domain.Constants;
using LogAPI.Domain.Models.Dtos;
using UpdateAPI.Domain.Models.DTOs;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;
using Zalvimex.Services.Shared.Models.Requests.GeolocationsService;
using Zalvimex.Services.Shared.Models.Requests.JobsService;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using DevicesUpdateQuery = Zalvimex.Services.Shared.Models.Requests.UpdatesService.UpdateQuery;

namespace Server;

/// <summary>A series as the server keeps it in series.json.</summary>
public sealed class SerieRecord
{
    public int Id { get; set; }
    public string SerialNumber { get; set; } = "";
    public string? SoftwareVersion { get; set; }
    public string? DatabaseVersion { get; set; }
    public DateTime RegistrationDate { get; set; }
    /// <summary>Null: no calibration known (validity status None).</summary>
    public DateTime? LastCalibrationDate { get; set; }
    public bool Blacklisted { get; set; }
}

public static class Gateway
{
    public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static string UserOf(HttpContext context) => context.User.Identity!.Name!;

    public static string Sha512(byte[] bytes) => Convert.ToHexString(SHA512.HashData(bytes));

    public static void Map(WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var store = state.Store;
        var catalogue = app.Services.GetRequiredService<Catalogue>();
        var seriesLock = new object();
        lock (seriesLock)
        {
            var series = store.Read<Dictionary<string, SerieRecord>>("series.json") ?? new();
            foreach (var sn in state.Options.Blacklist)
                Serie(series, sn).Blacklisted = true;
            foreach (var (sn, date) in state.Options.Calibrations)
                Serie(series, sn).LastCalibrationDate = date == "none" ? null : DateTime.Parse(date);
            store.Write("series.json", series);
        }

        app.MapGet("/health", () => state.HealthUp ? Results.Text("Healthy") : Results.StatusCode(503));

        app.MapPost("/api/compatibility", (CompatibilityRequest request, HttpRequest http) =>
        {
            var signed = $"Zalvimex{request.ZalvimexOuid}var{request.WindowsVersion}/Valid/{request.OSLanguage}-{request.Architecture}Compatible";
            if (!string.Equals(Sha512(Encoding.UTF8.GetBytes(signed)), request.Sign, StringComparison.OrdinalIgnoreCase))
            {
                store.Append("compatibility.jsonl", new { Request = request, Refused = "Sign does not match" });
                return Results.BadRequest(new { Error = "Sign does not match" });
            }
            var rule = state.CompatibilityRules.FirstOrDefault(r => r.Versions.Contains(request.ZalvimexVersion) || r.Versions.Contains("*"));
            var response = new CompatibilityResponse { Message = [] };
            if (rule != null)
            {
                response.Action = rule.Action;
                response.Message = rule.Message ?? new() { ["EN"] = rule.Action == CompatibilityResponse.ErrorAction
                    ? $"Zalvimex {request.ZalvimexVersion} is no longer supported: please install the latest version."
                    : $"Zalvimex {request.ZalvimexVersion} will soon no longer be supported: please update it." };
                response.MessageLink = rule.MessageLink ?? BaseUrl(http) + "/web/compatibility";
            }
            store.Append("compatibility.jsonl", new { Request = request, Response = response });
            return Results.Json(response);
        });
        app.MapPut("/operator/compatibility", (List<CompatibilityRule> rules) => state.CompatibilityRules = rules);

        app.MapGet("/api/configurations/users", (HttpContext context) =>
        {
            var path = store.PathOf("users", UserOf(context), "configuration.json");
            return File.Exists(path) ? Results.Json(new { Content = JsonDocument.Parse(File.ReadAllBytes(path)) }) : Results.Json(new { });
        });
        app.MapMethods("/api/configurations/users", ["PATCH"], async (HttpContext context) =>
        {
            var file = (await context.Request.ReadFormAsync()).Files["ConfigurationFile"];
            if (file == null)
                return Results.BadRequest(new { Error = "ConfigurationFile missing" });
            var bytes = await ReadAll(file);
            try { JsonDocument.Parse(bytes).Dispose(); }
            catch (JsonException e) { return Results.BadRequest(new { Error = "ConfigurationFile is not JSON: " + e.Message }); }
            store.Save(Path.Combine("users", UserOf(context), "configuration.json"), bytes);
            return Results.NoContent();
        });

        app.MapPost("/api/geolocation", (DeviceGeolocationFormPost position, HttpContext context) =>
        {
            store.Append("geolocations.jsonl", new { User = UserOf(context), Received = DateTime.UtcNow, position.SerialNumber, position.X, position.Y });
            return Results.Ok();
        });

        app.MapPost("/api/heartbeats", (BaseHeartBeatDTO heartbeat, HttpContext context) =>
        {
            if (string.IsNullOrEmpty(heartbeat.SerialNumber))
                return Results.BadRequest(new { Error = "SerialNumber missing" });
            store.Append("heartbeats.jsonl", new { User = UserOf(context), Received = DateTime.UtcNow, heartbeat.SerialNumber, heartbeat.LastHeartBeat });
            return Results.Ok();
        });

        app.MapPost("/api/jobs/files", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var serialNumber = form["SerialNumber"].ToString();
            if (serialNumber.Length == 0)
                return Results.BadRequest(new { Error = "SerialNumber missing" });
            var result = new JobFilesPostResult();
            foreach (var file in form.Files.GetFiles("JobsFiles"))
            {
                result.TotalJobsFilesCount++;
                var name = Path.GetFileName(file.FileName);
                var bytes = await ReadAll(file);
                var path = store.PathOf("jobs", Path.GetFileName(serialNumber), name);
                if (File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(bytes))
                {
                    result.NotProcessedExistingJobsFiles.Add(name);
                    continue;
                }
                try
                {
                    using var reader = new MemoryStream(bytes);
                    XDocument.Load(reader);
                }
                catch (Exception e)
                {
                    result.ParsingErrorPerFilename[name] = e.Message;
                    continue;
                }
                try { store.Save(Path.Combine("jobs", Path.GetFileName(serialNumber), name), bytes); }
                catch (IOException e) { result.UploadErrorPerFilename[name] = e.Message; }
            }
            store.Append("job-uploads.jsonl", new { User = UserOf(context), Received = DateTime.UtcNow, SerialNumber = serialNumber, Result = result });
            return Results.Json(result);
        });

        app.MapPost("/api/jobs/JobGraphs", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var serialNumber = form["JobSerialNumber"].ToString();
            if (serialNumber.Length == 0 || !DateTime.TryParse(form["JobBeginDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out var begin))
                return Results.BadRequest(new { Error = "JobSerialNumber or JobBeginDate missing" });
            var folder = Path.Combine("graphs", Path.GetFileName(serialNumber), begin.ToString("yyyyMMddHHmmss"));
            var files = new List<string>();
            foreach (var file in form.Files.GetFiles("GraphsFiles"))
            {
                store.Save(Path.Combine(folder, Path.GetFileName(file.FileName)), await ReadAll(file));
                files.Add(Path.GetFileName(file.FileName));
            }
            store.Append("graph-uploads.jsonl", new { User = UserOf(context), Received = DateTime.UtcNow, JobSerialNumber = serialNumber, JobBeginDate = begin, Delimiter = form["Delimiter"].ToString(), Files = files });
            return Results.Ok();
        });

        app.MapPost("/api/logs", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var file = form.Files["LogsArchiveFile"];
            if (file == null)
                return Results.BadRequest(new { Error = "LogsArchiveFile missing" });
            var bytes = await ReadAll(file);
            if (!string.Equals(Sha512(bytes), form["Hash"].ToString(), StringComparison.OrdinalIgnoreCase))
                return Results.BadRequest(new { Error = "Hash does not match the archive" });
            store.Save(Path.Combine("logs", Path.GetFileName(file.FileName)), bytes);
            store.Append("logs.jsonl", new { User = UserOf(context), Received = DateTime.UtcNow, File = Path.GetFileName(file.FileName), Size = bytes.Length, Hash = form["Hash"].ToString() });
            return Results.Ok();
        });

        app.MapPost("/api/logentries", async (HttpContext context) =>
        {
            var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            if (body.Length > LogIngestionLimits.MaxBodyBytes)
                return Results.StatusCode(StatusCodes.Status413PayloadTooLarge);
            LogEntriesPost? batch;
            try { batch = JsonSerializer.Deserialize<LogEntriesPost>(body.ToArray(), JsonSerializerOptions.Web); }
            catch (JsonException e) { return Results.BadRequest(new { Error = e.Message }); }
            var errors = new List<ValidationResult>();
            if (batch == null || !Validator.TryValidateObject(batch, new ValidationContext(batch), errors, true)
                || batch.Entries.Any(e => !Validator.TryValidateObject(e, new ValidationContext(e), errors, true)
                    || (e.Context != null && !Validator.TryValidateObject(e.Context, new ValidationContext(e.Context), errors, true))))
                return Results.BadRequest(new { Errors = errors.Select(e => e.ErrorMessage) });
            store.Append("logentries.jsonl", new { User = context.User.Identity?.Name, Received = DateTime.UtcNow, Batch = JsonNode.Parse(body.ToArray()) });
            return Results.Accepted();
        });

        app.MapPost("/api/series/connected", (SeriesConnectedPostData posted, HttpRequest http) =>
        {
            SerieRecord serie;
            lock (seriesLock)
            {
                var series = store.Read<Dictionary<string, SerieRecord>>("series.json") ?? new();
                serie = Serie(series, posted.SerialNumber);
                serie.SoftwareVersion = posted.SoftwareVersion;
                serie.DatabaseVersion = posted.DatabaseVersion;
                store.Write("series.json", series);
            }
            var output = new SeriesConnectedOutputData
            {
                IsBlackListed = serie.Blacklisted,
                DeviceUpdates = catalogue.Match(BaseUrl(http), posted.SerialNumber, [posted.SoftwareVersion, posted.DatabaseVersion], false),
                DeviceValidity = Validity(serie),
            };
            store.Append("series-connected.jsonl", new { User = UserOf(http.HttpContext), Received = DateTime.UtcNow, Request = posted, Response = output });
            return Results.Json(output);
        });

        app.MapGet("/api/series/{sn}", (string sn) =>
        {
            var serie = store.Read<Dictionary<string, SerieRecord>>("series.json")?.GetValueOrDefault(sn);
            if (serie == null)
                return Results.NotFound(new { Error = $"Unknown series {sn}" });
            return Results.Json(new Serie
            {
                Id = serie.Id,
                SerialNumber = serie.SerialNumber,
                CurrentVersion = serie.SoftwareVersion,
                CurrentDBVersion = serie.DatabaseVersion,
                RegistrationDate = serie.RegistrationDate,
                ActivationDate = serie.RegistrationDate,
                BlacklistId = serie.Blacklisted ? serie.Id : null,
                Blacklist = serie.Blacklisted ? new Blacklist { Id = serie.Id, Username = state.User } : null,
            });
        });

        app.MapPut("/operator/series/{sn}", (string sn, JsonObject changes) =>
        {
            lock (seriesLock)
            {
                var series = store.Read<Dictionary<string, SerieRecord>>("series.json") ?? new();
                var serie = Serie(series, sn);
                if (changes.TryGetPropertyValue("LastCalibrationDate", out var date))
                    serie.LastCalibrationDate = date?.GetValue<DateTime>();
                if (changes.TryGetPropertyValue("Blacklisted", out var blacklisted))
                    serie.Blacklisted = blacklisted!.GetValue<bool>();
                store.Write("series.json", series);
                return Results.Json(new { Serie = serie, Validity = Validity(serie) });
            }
        });

        app.MapPost("/api/updates/updates", (DevicesUpdateQuery query, HttpRequest http) =>
            Results.Json(query.VersionsPerSerialNumber.SelectMany(p => catalogue.Match(BaseUrl(http), p.Key, p.Value, query.ForceUpdateToLatest)).ToList()));

        app.MapPost("/api/updates/UpdateHistory", (UpdateHistoryDTO line, HttpContext context) =>
        {
            var errors = new List<ValidationResult>();
            if (!Validator.TryValidateObject(line, new ValidationContext(line), errors, true))
                return Results.BadRequest(new { Errors = errors.Select(e => e.ErrorMessage) });
            line.PostedByUID = context.User.FindFirst("sub")?.Value;
            line.PostedDate = DateTime.UtcNow;
            store.Append("update-history.jsonl", line);
            return Results.Ok();
        });

        app.MapGet("/media/{**name}", (string name) =>
        {
            var path = Path.GetFullPath(store.PathOf("media", name));
            return path.StartsWith(store.PathOf("media")) && File.Exists(path) ? Results.File(path, "application/zip") : Results.NotFound();
        });
        app.MapPost("/operator/updates", async (string name, HttpRequest http) =>
        {
            var body = new MemoryStream();
            await http.Body.CopyToAsync(body);
            var error = catalogue.Add(name, body.ToArray());
            return error == null ? Results.Json(catalogue.Link(catalogue.Entries().First(e => e.Name == name), BaseUrl(http), null)) : Results.BadRequest(new { Error = error });
        });
    }

    private static SerieRecord Serie(Dictionary<string, SerieRecord> series, string sn)
    {
        if (!series.TryGetValue(sn, out var serie))
            series[sn] = serie = new SerieRecord { Id = series.Count + 1, SerialNumber = sn, RegistrationDate = DateTime.UtcNow, LastCalibrationDate = DateTime.UtcNow.Date };
        return serie;
    }

    /// <summary>A calibration stays valid a year; warnings start 60 and 30 days before its end.</summary>
    private static OwnedDeviceValidityDTO Validity(SerieRecord serie)
    {
        var validity = new OwnedDeviceValidityDTO { SerialNumber = serie.SerialNumber, ActivationDate = serie.RegistrationDate, OwnedDevice = true };
        if (serie.LastCalibrationDate is not { } calibration)
            return validity;
        var now = DateTime.UtcNow;
        validity.LastCalibrationDate = calibration;
        validity.EndOfValidityDate = calibration.AddYears(1);
        validity.UrgentWarningDate = validity.EndOfValidityDate.AddDays(-30);
        validity.SoftWarningDate = validity.EndOfValidityDate.AddDays(-60);
        validity.Status = now >= validity.EndOfValidityDate ? CalibrationStatus.Expired
            : now >= validity.UrgentWarningDate ? CalibrationStatus.Urgent
            : now >= validity.SoftWarningDate ? CalibrationStatus.Warning
            : CalibrationStatus.Ok;
        validity.DaysBeforeInvalidCalibration = Math.Max(0, (validity.EndOfValidityDate.Date - now.Date).Days);
        return validity;
    }

    private static async Task<byte[]> ReadAll(IFormFile file)
    {
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        return stream.ToArray();
    }
}

/// <summary>
/// The update archives in <data>/media. An update's name is its path there:
/// <c>&lt;serial number prefix&gt;/&lt;platform, 4 characters&gt;.../&lt;package&gt;</c>, the third
/// character of the package naming its kind (D database, A or F software) and the package name
/// ending with its version, e.g. <c>DS01/S2.1/DSA_2.2.0.zip</c>. Each is a zip holding a .cln entry.
/// </summary>
public sealed partial class Catalogue(ServerState state)
{
    public sealed record Entry(string Name, string DeviceType, char Kind, Version Version, string Hash, long Size, DateTime Released);

    /// <summary>Adds an archive to the catalogue; the reason it is refused, else null.</summary>
    public string? Add(string name, byte[] zip)
    {
        if (ParseName(name) == null)
            return "the name must be <serial prefix>/<platform>.../<package ending with its version>, the package's third character D, A or F";
        try
        {
            using var archive = new ZipArchive(new MemoryStream(zip));
            if (!archive.Entries.Any(e => e.FullName.EndsWith(".cln", StringComparison.OrdinalIgnoreCase)))
                return "the archive holds no .cln entry";
        }
        catch (InvalidDataException)
        {
            return "not a zip archive";
        }
        state.Store.Save(Path.Combine("media", name), zip);
        return null;
    }

    public List<Entry> Entries()
    {
        var root = state.Store.PathOf("media");
        if (!Directory.Exists(root))
            return [];
        var entries = new List<Entry>();
        foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
        {
            var name = Path.GetRelativePath(root, file).Replace('\\', '/');
            if (ParseName(name) is not { } parsed)
                continue;
            var bytes = File.ReadAllBytes(file);
            entries.Add(new Entry(name, parsed.DeviceType, parsed.Kind, parsed.Version, Gateway.Sha512(bytes), bytes.Length, File.GetLastWriteTimeUtc(file)));
        }
        return entries;
    }

    public DeviceUpdateDTO Link(Entry entry, string baseUrl, string? requestedVersion) => new()
    {
        MediaLink = baseUrl + "/media/" + string.Join('/', entry.Name.Split('/').Select(Uri.EscapeDataString)),
        RequestedVersion = requestedVersion,
        UpdateInfos = new UpdateDetailsDTO
        {
            Subject = entry.DeviceType,
            Name = entry.Name,
            Version = entry.Version.ToString(),
            Hash = entry.Hash,
            Size = (ulong)entry.Size,
            ReleaseDate = entry.Released.ToString("O"),
            ReleaseUser = state.User,
        },
    };

    /// <summary>
    /// For each version a device runs (the software version first, then database versions), the
    /// latest update of that kind for its serial number prefix that is newer (or any, when forced).
    /// </summary>
    public List<DeviceUpdateDTO> Match(string baseUrl, string serialNumber, List<string?> versions, bool force)
    {
        var entries = Entries();
        var updates = new List<DeviceUpdateDTO>();
        for (var i = 0; i < versions.Count; i++)
        {
            if (string.IsNullOrEmpty(versions[i]))
                continue;
            var current = VersionOf(versions[i]!);
            var best = entries
                .Where(e => serialNumber.StartsWith(e.DeviceType, StringComparison.OrdinalIgnoreCase) && (i == 0 ? e.Kind != 'D' : e.Kind == 'D'))
                .Where(e => force || current == null || e.Version > current)
                .MaxBy(e => e.Version);
            if (best != null)
                updates.Add(Link(best, baseUrl, versions[i]));
        }
        return updates;
    }

    private static (string DeviceType, char Kind, Version Version)? ParseName(string name)
    {
        var segments = name.Split('/');
        var package = Path.GetFileNameWithoutExtension(segments[^1]);
        if (segments.Length < 2 || segments[0].Length == 0 || name.Length < segments[0].Length + 5 || package.Length < 4
            || package[2] is not ('D' or 'A' or 'F') || VersionOf(package) is not { } version)
            return null;
        return (segments[0], package[2], version);
    }

    /// <summary>The dotted number a version string ends with ("S2.1.0" gives 2.1.0).</summary>
    private static Version? VersionOf(string text)
    {
        var match = TrailingVersion().Match(text);
        return match.Success ? Version.Parse(match.Value.Contains('.') ? match.Value : match.Value + ".0") : null;
    }

    [GeneratedRegex(@"\d+(\.\d+){0,3}$")]
    private static partial Regex TrailingVersion();
}
