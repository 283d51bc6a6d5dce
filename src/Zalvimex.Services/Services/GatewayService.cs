/*
 * Sends the client's HTTP calls to the gateway API for configuration, compatibility, geolocation,
 * heartbeats, job files and graphs, logs, series and updates. Each method joins GatewayApiUrl with
 * a fixed path, wraps its payload as UTF-8 JSON or multipart form data, and passes it to the
 * inherited GetAsync, PostAsync or PatchAsync together with an authentication flag. The only state
 * is the settings monitor, which is read again on every call. As a result, a reloaded
 * GatewayApiUrl applies to the next request without rebuilding the service.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Services.Shared.Configuration;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;
using Zalvimex.Services.Shared.Models.Requests.Configuration;
using Zalvimex.Services.Shared.Models.Requests.GeolocationsService;
using Zalvimex.Services.Shared.Models.Requests.JobsService;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using Zalvimex.Services.Shared.Models.Requests.UpdatesService;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Services.Services;

public class GatewayService : BaseService, IGatewayService, IGeolocationsService, IHeartbeatsService, IJobsService, IGraphsService, ILogsService, ISeriesService, IUpdatesService, IConfigurationsService
{
    /// <summary>
    /// Held as a monitor rather than a fixed value so that each call reads CurrentValue and follows
    /// configuration reloads.
    /// </summary>
    private readonly IOptionsMonitor<ServicesSettings> _servicesSettings;
    private const string _configurationsBaseUrl = "/api/configurations";
    private const string _compatibilityBaseUrl = "/api/compatibility";
    private const string _geolocationsBaseUrl = "/api/geolocation";
    private const string _graphsUrl = "/api/jobs/JobGraphs";
    private const string _heartbeatsBaseUrl = "/api/heartbeats";
    private const string _jobsBaseUrl = "/api/jobs";
    private const string _logsBaseUrl = "/api/logs";
    private const string _seriesBaseUrl = "/api/series";
    private const string _updatesBaseUrl = "/api/updates";
    #region IGatewayService
    public async Task<ServiceCallResult> PatchUserConfigurationAsync(LocalConfigurationDTO configuration)
    {
        // The path resolves to "/api/configurations/users", the same endpoint that
        // GetUserConfigurationAsync reads from.
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_configurationsBaseUrl}/users");

        // GetRawText returns the element's JSON text unchanged. When Content is null, the upload
        // is an empty byte array instead of an exception.
        var fileBytes = Encoding.UTF8.GetBytes(configuration.Content?.RootElement.GetRawText() ?? string.Empty);
        MultipartFormDataContent content = new MultipartFormDataContent();
        // The form field and the file name are both "ConfigurationFile", so the server receives
        // the JSON as an uploaded file rather than as a request body.
        content.Add(new ByteArrayContent(fileBytes), "ConfigurationFile", $"ConfigurationFile");

        return await PatchAsync<NoOutputService>(endpoint, content);

    }
    public async Task<GenericCallResult<LocalConfigurationDTO>> GetUserConfigurationAsync()
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_configurationsBaseUrl}/users");
        // The second argument asks for an authenticated call, the same as the named
        // mustBeAuthenticated argument elsewhere.
        return await GetAsync<LocalConfigurationDTO>(endpoint, true);
    }

    #endregion IGatewayService
    /// <summary>
    /// The proxy client, logger and tokens manager go to the base class, which performs the
    /// requests. This class keeps only the settings.
    /// </summary>
    public GatewayService(
        ILogger<GatewayService> logger,
        IProxyClient proxyClient,
        ITokensManager tokensManager,
        IOptionsMonitor<ServicesSettings> servicesSettings
        ) : base(proxyClient, logger, tokensManager)
    {
        _servicesSettings = servicesSettings;
    }



    #region IGatewayService
    /// <summary>
    /// Build the uri to test gateway api health
    /// </summary>
    /// <returns>the uri created</returns>
    public Uri GetHealthUri()
    {
        // Public so that callers can obtain the health address without making the request. The
        // path here has no leading slash, unlike the other paths.
        return CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, "health");
    }
    /// <summary>
    /// Check gateway api health
    /// </summary>
    /// <returns>a ServiceCallResult to indicate succes or failure</returns>
    public async Task<GenericCallResult<NoOutputService>> GetHealthAsync()
    {
        var endpoint = GetHealthUri();
        // The health check is made with mustBeAuthenticated set to false.
        return await GetAsync<NoOutputService>(endpoint, mustBeAuthenticated: false);
    }
    public async Task<GenericCallResult<CompatibilityResponse>> GetCompatibility(CompatibilityRequest requestData)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_compatibilityBaseUrl}");
        // The text to sign places the OUID, Windows version, OS language and architecture in a
        // fixed order between literal fragments. Changing any field or fragment, or their order,
        // produces a different hash.
        var byteArray = Encoding.UTF8.GetBytes($"Zalvimex{requestData.ZalvimexOuid}var{requestData.WindowsVersion}/Valid/{requestData.OSLanguage}-{requestData.Architecture}Compatible");
        // The caller's requestData object is modified: Sign is set before serialization, so the
        // SHA-512 string is sent inside the JSON body.
        requestData.Sign = SHA.GenerateSHA512String(new MemoryStream(byteArray));
        // The final false argument sends this request without authentication.
        return await PostAsync<CompatibilityResponse>(endpoint,
            new StringContent(JsonSerializer.Serialize(requestData),
            Encoding.UTF8,
            "application/json"),
            false);
    }

    public async Task<GenericCallResult<NoOutputService>> PostLocationAsync(DeviceGeolocationFormPost deviceGeolocationFormPost)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_geolocationsBaseUrl}");
        return await PostAsync<NoOutputService>(
            uri: endpoint,
            payload: new StringContent(
                JsonSerializer.Serialize(deviceGeolocationFormPost),
                Encoding.UTF8,
                "application/json"),
            mustBeAuthenticated: true);
    }

    /// <summary>
    /// The fields are multipart text parts, and each graph becomes its own file part.
    /// </summary>
    public async Task<GenericCallResult<NoOutputService>> PostJobGraphsAsync(string serialNumber, DateTime jobBeginDate, Dictionary<string, byte[]> graphsBytesPerFilename, string delimiter)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_graphsUrl}");

        MultipartFormDataContent content = new MultipartFormDataContent()
        {
            { new StringContent(serialNumber), "JobSerialNumber" },
            { new StringContent(jobBeginDate.ToString("O", System.Globalization.CultureInfo.InvariantCulture)), "JobBeginDate" },
            { new StringContent(delimiter), "Delimiter" }
        };
        // Every entry becomes a part named "GraphsFiles" with the dictionary key as its file name.
        // An empty dictionary sends only the three text fields.
        foreach (var file in graphsBytesPerFilename)
        {
            content.Add(new ByteArrayContent(file.Value), "GraphsFiles", file.Key);
        }        
         
        return await PostAsync<NoOutputService>(endpoint, content, mustBeAuthenticated: true);
    }

    public async Task<GenericCallResult<NoOutputService>> PostHeartbeatAsync(HeartBeatAPI.Domain.Models.DTOs.BaseHeartBeatDTO heartbeat)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_heartbeatsBaseUrl}");
        // JsonSerializer runs with default options, so the JSON property names match the DTO's
        // property names exactly.
        return await PostAsync<NoOutputService>(
            uri: endpoint,
            payload: new StringContent(JsonSerializer.Serialize(heartbeat),
            Encoding.UTF8,
            "application/json"),
            mustBeAuthenticated: true);
    }

    public async Task<GenericCallResult<JobFilesPostResult>> PostJobsFilesAsync(string serialNumber, Dictionary<string, byte[]> jobsBytesPerFilename)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_jobsBaseUrl}/files");

        MultipartFormDataContent content = new MultipartFormDataContent()
        {
            { new StringContent(serialNumber), "SerialNumber" }
        };
        // Each job file is added under the shared field name "JobsFiles", using its dictionary key
        // as the file name. The typed JobFilesPostResult is returned to the caller.
        foreach (var file in jobsBytesPerFilename)
        {
            content.Add(new ByteArrayContent(file.Value), "JobsFiles", file.Key);
        }

        return await PostAsync<JobFilesPostResult>(endpoint, content, mustBeAuthenticated: true);
    }

    public async Task<GenericCallResult<NoOutputService>> PostLogsArchiveAsync(string logsArchivePath)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"{_logsBaseUrl}");
        // If the path is missing or unreadable, an exception is thrown here, before any request is
        // built.
        byte[] bytes = File.ReadAllBytes(logsArchivePath);
        var content = new MultipartFormDataContent();
        string sha = string.Empty;
        // The file is opened a second time only to compute its SHA-512, and the using block closes
        // that stream before the upload.
        using (FileStream fs = File.OpenRead(logsArchivePath))
        {
            sha = SHA.GenerateSHA512String(fs);
        }
        // The hash is sent as the text field "Hash" alongside the archive.
        content.Add(new StringContent(sha), "Hash");
        // Path.GetFileName removes the directory part, so only the archive's bare name reaches the
        // server.
        content.Add(new ByteArrayContent(bytes), "LogsArchiveFile", Path.GetFileName(logsArchivePath));

        return await PostAsync<NoOutputService>(endpoint, content, mustBeAuthenticated: true);
    }

    public async Task<GenericCallResult<SeriesConnectedOutputData>> PostConnectDeviceAsync(SeriesConnectedPostData seriesConnectedPostData)
    {
        // The inline path resolves to "/api/series/connected". The response is deserialized into
        // SeriesConnectedOutputData.
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, "/api/series/connected");
        return await PostAsync<SeriesConnectedOutputData>(
            endpoint,
            new StringContent(
                JsonSerializer.Serialize(seriesConnectedPostData),
                Encoding.UTF8,
                "application/json"),
            mustBeAuthenticated: true);
    }

    public async Task<GenericCallResult<Serie>> GetSerieAsync(string serialNumber)
    {
        // The serial number becomes the last path segment. For example, "ABC" gives
        // "/api/series/ABC".
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"/api/series/{serialNumber}");
        return await GetAsync<Serie>(endpoint, true);
    }

    /// <summary>
    /// Each serial number maps to a list of versions, for example {"SN1": ["1.0", "1.1"]}. The
    /// query is sent by POST as JSON, and the response is read as a list of update DTOs.
    /// </summary>
    public async Task<GenericCallResult<List<DeviceUpdateDTO>>> GetUpdateLinkAsync(Dictionary<string, List<string>> seriesSNVersion, bool ForceUpdateToLatest = false)
    {
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"/api/updates/updates");
        // Passing ForceUpdateToLatest through as false, its default, leaves the update choice to
        // the server's normal rules.
        var query = new UpdateQuery
        {
            ForceUpdateToLatest = ForceUpdateToLatest,
            VersionsPerSerialNumber = seriesSNVersion
        };
        return await PostAsync<List<DeviceUpdateDTO>>(
            endpoint,
            new StringContent(
                JsonSerializer.Serialize(
                    query), Encoding.UTF8,
                    "application/json"),
            mustBeAuthenticated: true);
    }

    public async Task<GenericCallResult<NoOutputService>> PostUpdateHistoryLineAsync(UpdateHistoryDTO historyLine)
    {
        // Each call uploads a single history line as JSON to "/api/updates/UpdateHistory",
        // authenticated.
        var endpoint = CreateUri(_servicesSettings.CurrentValue.GatewayApiUrl, $"/api/updates/UpdateHistory");
        return await PostAsync<NoOutputService>(endpoint,
            new StringContent(JsonSerializer.Serialize(historyLine),
            Encoding.UTF8,
            "application/json"),
            mustBeAuthenticated: true);
    }
    #endregion IGatewayService
}
