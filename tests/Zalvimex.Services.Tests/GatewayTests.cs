using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using HeartBeatAPI.Domain.Models.DTOs;
using Microsoft.Extensions.DependencyInjection;
using UpdateAPI.Domain.Models.DTOs;
using Zalvimex.Authentication.Shared.Models;
using Zalvimex.Common.Shared.Exceptions;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Events;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;
using Zalvimex.Services.Shared.Models.Requests.Configuration;
using Zalvimex.Services.Shared.Models.Requests.GeolocationsService;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Services.Tests;

/// <summary>The gateway client (017) against the stand-in server, signed in as the program is.</summary>
public class GatewayTests
{
    public GatewayTests() => Desktop.NewRegistry();

    private static async Task<(StandInServer, ServiceProvider, IGatewayService)> SignedInAsync(params string[] serverArguments)
    {
        var server = new StandInServer("tester", serverArguments);
        var desktop = Desktop.Start(server);
        await desktop.LoginAsync();
        return (server, desktop, desktop.GetRequiredService<IGatewayService>());
    }

    [Fact]
    public async Task Compatibility_is_signed_and_answered_without_a_session()
    {
        using var server = new StandInServer("tester", "--refuse-versions", "1.0.0");
        using var desktop = Desktop.Start(server);
        var result = await desktop.GetRequiredService<IGatewayService>().GetCompatibility(new CompatibilityRequest
        {
            ZalvimexOuid = "0000-1111-2222-3333-4444-5555-6666-7777", ZalvimexVersion = "1.0.0", WindowsVersion = "10.0",
            WindowsType = "1", WindowsCaption = "Linux", Architecture = "X64", OSLanguage = "en"
        });

        Assert.True(result.IsSuccess());
        Assert.Equal(CompatibilityResponse.ErrorAction, result.data.Action);
    }

    [Fact]
    public async Task User_configuration_round_trips()
    {
        var (server, desktop, gateway) = await SignedInAsync();
        using (server) using (desktop)
        {
            Assert.True((await gateway.PatchUserConfigurationAsync(new LocalConfigurationDTO { Content = JsonDocument.Parse("""{"ZalvimexSettings":{"Language":"es"}}""") })).IsSuccess());

            var loaded = await gateway.GetUserConfigurationAsync();
            Assert.True(loaded.IsSuccess());
            Assert.Equal("es", loaded.data.Content.RootElement.GetProperty("ZalvimexSettings").GetProperty("Language").GetString());
        }
    }

    [Fact]
    public async Task Job_and_graph_files_are_uploaded()
    {
        var (server, desktop, gateway) = await SignedInAsync();
        using (server) using (desktop)
        {
            var jobs = await gateway.PostJobsFilesAsync("SN1", new() { ["a.xml"] = "<Job/>"u8.ToArray(), ["b.xml"] = "<Job/>"u8.ToArray() });
            Assert.True(jobs.IsSuccess());
            Assert.Equal(2, jobs.data.TotalJobsFilesCount);

            Assert.True((await gateway.PostJobGraphsAsync("SN1", new DateTime(2024, 5, 1, 8, 0, 0), new() { ["g.csv"] = "1,2"u8.ToArray() }, ",")).IsSuccess());
            await server.ReceivedAsync("graph-uploads.jsonl", "g.csv");
        }
    }

    [Fact]
    public async Task Geolocation_and_heartbeats_reach_the_server()
    {
        var (server, desktop, gateway) = await SignedInAsync();
        using (server) using (desktop)
        {
            Assert.True((await gateway.PostLocationAsync(new DeviceGeolocationFormPost { SerialNumber = "SN1", X = 2.35, Y = 48.85 })).IsSuccess());
            Assert.True((await gateway.PostHeartbeatAsync(new BaseHeartBeatDTO { SerialNumber = "SN1" })).IsSuccess());
            await server.ReceivedAsync("geolocations.jsonl", "48.85");
            await server.ReceivedAsync("heartbeats.jsonl", "SN1");
        }
    }

    [Fact]
    public async Task Connected_series_get_their_validity_and_a_blacklisted_series_is_seen()
    {
        var (server, desktop, gateway) = await SignedInAsync("--blacklist", "SN2", "--calibration", "SN1=2020-01-01");
        using (server) using (desktop)
        {
            var connected = await gateway.PostConnectDeviceAsync(new SeriesConnectedPostData { SerialNumber = "SN1", SoftwareVersion = "1.0", DatabaseVersion = "1.0", DevicesAudits = [] });
            Assert.True(connected.IsSuccess());
            Assert.Equal(CalibrationStatus.Expired, connected.data.DeviceValidity.Status);

            var serie = await gateway.GetSerieAsync("SN2");
            Assert.True(serie.IsSuccess());
            Assert.NotNull(serie.data.BlacklistId);
        }
    }

    [Fact]
    public async Task Update_list_and_history_line()
    {
        var (server, desktop, gateway) = await SignedInAsync();
        using (server) using (desktop)
        {
            var updates = await gateway.GetUpdateLinkAsync(new() { ["SN1"] = ["1.0"] });
            Assert.True(updates.IsSuccess());

            Assert.True((await gateway.PostUpdateHistoryLineAsync(new UpdateHistoryDTO
            {
                Subject = "SN1", UpdateDate = DateTime.Now, FromVersion = "1.0", ToVersion = "1.1", Success = true, Details = "Update success", Username = server.User
            })).IsSuccess());
            await server.ReceivedAsync("update-history.jsonl", "Update success");
        }
    }

    [Fact]
    public async Task Logs_archive_is_sent_with_its_hash()
    {
        var (server, desktop, gateway) = await SignedInAsync();
        using (server) using (desktop)
        {
            string folder = Directory.CreateTempSubdirectory().FullName, archive = Path.Combine(folder, "ouid.zip");
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                zip.CreateEntry("Zalvimex.log");

            Assert.True((await gateway.PostLogsArchiveAsync(archive)).IsSuccess());
            Assert.True(File.Exists(Path.Combine(server.DataDirectory, "logs", "ouid.zip")));
        }
    }

    [Fact]
    public async Task Routes_need_a_session()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);

        await Assert.ThrowsAsync<SessionExpiredException>(() => desktop.GetRequiredService<IGatewayService>().GetUserConfigurationAsync());
    }

    [Fact]
    public async Task An_unreachable_gateway_is_a_failed_result()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);
        server.Dispose();

        var result = await desktop.GetRequiredService<IGatewayService>().GetCompatibility(new CompatibilityRequest
        {
            ZalvimexOuid = "", ZalvimexVersion = "", WindowsVersion = "", WindowsType = "", WindowsCaption = "", Architecture = "", OSLanguage = ""
        });

        Assert.False(result.IsSuccess());
        Assert.IsType<HttpRequestException>(result.ResponseStatus.Exception);
        Assert.Null(result.data);
    }

    [Fact]
    public async Task The_connection_watcher_reports_the_gateway_down_and_back()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);
        var states = new List<ConnectionStateEventArgs>();
        var watcher = desktop.GetRequiredService<IMirelorConnectionWatcher>();
        watcher.OnConnectionStateChanged += (_, e) => { lock (states) states.Add(e); };

        await server.OperatorAsync(HttpMethod.Post, "/operator/health?up=false");
        watcher.Start();
        await Until(() => states.Count == 1);
        await server.OperatorAsync(HttpMethod.Post, "/operator/health?up=true");
        await Until(() => states.Count == 2);
        watcher.Stop();

        Assert.Equal([false, true], states.Select(s => s.Connected));
    }

    [Fact]
    public async Task A_proxy_asking_for_credentials_is_reported()
    {
        using var server = new StandInServer();
        using var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await proxy.AcceptTcpClientAsync();
                using var stream = client.GetStream();
                await stream.ReadAsync(new byte[4096]);
                await stream.WriteAsync("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
            }
        });
        string config = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(config, FileLocalOverrides.FileName), $$"""{"EnforceProxyURL":"http://127.0.0.1:{{((IPEndPoint)proxy.LocalEndpoint).Port}}"}""");
        using var desktop = Desktop.Start(server, services => services.AddSingleton<ILocalOverrides>(new FileLocalOverrides(config)));
        ConnectionStateEventArgs? state = null;
        var watcher = desktop.GetRequiredService<IMirelorConnectionWatcher>();
        watcher.OnConnectionStateChanged += (_, e) => state = e;

        var health = await desktop.GetRequiredService<IGatewayService>().GetHealthAsync();
        watcher.Start();
        await Until(() => state != null);
        watcher.Stop();

        Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, health.ResponseStatus.ResponseCode);
        Assert.IsType<ProxyAuthenticationRequiredException>(health.ResponseStatus.Exception);
        Assert.True(state!.NeedProxy);
    }

    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }
}
