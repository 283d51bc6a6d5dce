using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Options;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Modbus.AtDevices;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Business.Tests;

/// <summary>Each device job of 001 with a plugged simulated device and the stand-in server.</summary>
[Collection(nameof(Desktop))]
public class DeviceJobsTests(Desktop desktop)
{
    /// <summary>
    /// Each call makes its own temporary folder, so files of the same name, such as JOB0001.XML in
    /// two tests, never overwrite each other.
    /// </summary>
    private static string TempFile(string name, string content)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("zalvimex-files").FullName, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>A software update for the devices whose serial number starts with DS02UPD.</summary>
    public const string Update = "DS02UPD/DS2-/DSA_2.6.0.zip";

    [Fact]
    public async Task PluggedDeviceIsIdentifiedMadeReadyAndSynchronised()
    {
        using var device = await desktop.PlugAsync("DS02BUS00000001", o => o.DatabaseVersions = ["DB-1.4"]);

        // ReceivedAsync polls for about 10 seconds until the file mentions the serial; the version
        // checks below run on the whole file.
        var connected = await desktop.Server.ReceivedAsync("series-connected.jsonl", "DS02BUS00000001");
        Assert.Contains("\"SoftwareVersion\":\"DS2-2.5.3\"", connected);
        Assert.Contains("\"DatabaseVersion\":\"DB-1.4\"", connected);
        Assert.Equal(2, device.State.ToolMode);
        // Both checks compare only yyyy-MM-dd date parts: the synchronisation date against the
        // local date after a leading "0 ", and the third validity date against the UTC date a year
        // ahead.
        Assert.StartsWith($"0 {DateTime.Now:yyyy-MM-dd}", device.State.SynchronizationDate);
        Assert.Equal($"{DateTime.UtcNow.Date.AddYears(1):yyyy-MM-dd}", device.State.ValidityDates![2]);
        var registered = desktop.Get<IDevicesManager>().GetDeviceBySerialNumber("DS02BUS00000001");
        Assert.Equal(Services.Shared.Models.Requests.SeriesService.CalibrationStatus.Ok, registered.DeviceValidity.Status);
        Assert.Equal("DS02BUS00000001", registered.Serie.SerialNumber);
        Assert.NotNull((await desktop.Server.HubStateAsync())["devices"]!["DS02BUS00000001"]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task JobsAreUploadedThenMarkedOrDeletedOnTheDevice(bool deleteJobs)
    {
        // Set on the desktop's current settings before the plug, so the job synchronisation this
        // plug starts runs with it.
        desktop.Get<IOptionsMonitor<UserSettings>>().CurrentValue.Jobs.DeleteJobs = deleteJobs;
        var serial = deleteJobs ? "DS02JOB00000002" : "DS02JOB00000001";

        var mark = desktop.Mark;

        // Two well-formed jobs and one malformed job, plus, only when jobs are kept, an empty
        // fourth added through the spread of an empty or one-file array.
        using var device = await desktop.PlugAsync(serial, o => o.Jobs = [TempFile("JOB0001.XML", "<Job><Id>1</Id></Job>"), TempFile("JOB0002.XML", "<Job><Id>2</Id></Job>"), TempFile("JOB0003.XML", "broken <job"), .. deleteJobs ? [] : new[] { TempFile("JOB0004.XML", "") }]);

        await desktop.Server.ReceivedAsync("job-uploads.jsonl", serial);
        Assert.Equal("<Job><Id>2</Id></Job>", File.ReadAllText(Path.Combine(desktop.Server.DataDirectory, "jobs", serial, "JOB0002.XML")));
        // Read-only, the job the cloud refused and an empty one stay on the device, unmarked.
        Assert.Equal(deleteJobs ? $"New job found on device {serial} are all correctly sent to cloud. Mirelor will now be able to process them." : $"Some logs file are missing on device {serial}.",
            (await desktop.CompletedAsync(serial, BackgroundTaskType.SynchronizeJobs, mark)).Success);
        // The conditional binds last. When deleting, every file must be deleted. When keeping,
        // JOB0001 and JOB0002 must be synced, JOB0003 and JOB0004 unsynced, and none deleted.
        Assert.All(device.State.Files, f => Assert.True(deleteJobs ? f.Deleted : f.Synced == (f.Name is not ("JOB0003.XML" or "JOB0004.XML")) && !f.Deleted));
    }

    [Theory]
    [InlineData("DS02SIM00000001", typeof(Ds02AtDevice))]
    [InlineData("051200000000001", typeof(Bc512AtDevice))]
    [InlineData("DCTR00000000001", typeof(DctrAtDevice))]
    public async Task PluggedDeviceIsRecognisedByItsSerialNumber(string serial, Type expected)
    {
        // Plug does not wait for a task; the loop polls 100 times at 100 ms, about 10 seconds, and
        // IsType then fails on null if the serial never registered.
        using var device = desktop.Plug(serial);
        var manager = desktop.Get<IDevicesManager>();
        for (var i = 0; i < 100 && manager.GetDeviceBySerialNumber(serial) == null; i++)
            await Task.Delay(100);

        Assert.IsType(expected, manager.GetDeviceBySerialNumber(serial)?.AtDevice);
    }

    [Fact]
    public async Task GraphsAreUploadedPerJobThenDeletedOnTheDeviceWhileForeignOnesStay()
    {
        const string serial = "DS02GRA00000001";
        var mark = desktop.Mark;
        using var device = desktop.Plug(serial, o => o.Graphs = [TempFile($"1_20240101120000_WF_{serial}.csv", "t;p\n0;1\n\0\0\0"), TempFile("2_20240101120000_WF_DS02OTHER000001.csv", "t;p\n")]);

        Assert.Equal("1 graph(s) recorded by another device were kept on the device.", (await desktop.CompletedAsync(serial, BackgroundTaskType.SynchronizeGraphs, mark)).Success);
        var uploads = await desktop.Server.ReceivedAsync("graph-uploads.jsonl", serial);
        Assert.Contains("\"JobBeginDate\":\"2024-01-01T12:00:00", uploads);
        // The trailing NUL characters of the file are absent from the uploaded copy, which the
        // server files under the timestamp taken from the file name.
        Assert.Equal("t;p\n0;1\n", File.ReadAllText(Path.Combine(desktop.Server.DataDirectory, "graphs", serial, "20240101120000", $"1_20240101120000_WF_{serial}.csv")));
        Assert.Equal([true, false], device.State.Files.Select(f => f.Deleted));
        static bool Sending(JsonNode? t) => (string?)t!["serialNumber"] == serial && (string?)t["task"]!["additionalInformation"] == "Sending graphs to server (1/1)";
        // HubStateAsync polls until the progress text, counting only the one graph sent, appears
        // among the reported tasks.
        Assert.Contains((await desktop.Server.HubStateAsync(state => state["tasks"]!.AsArray().Any(Sending)))["tasks"]!.AsArray(), Sending);
    }

    [Fact]
    public async Task PositionIsPostedForTheDeviceSeries()
    {
        using var device = await desktop.PlugAsync("DS02GEO00000001");

        var positions = await desktop.Server.ReceivedAsync("geolocations.jsonl", "DS02GEO00000001");
        // ZALVIMEX_GEOPOSITION is "48.8566,2.3522", so the posted X is its second number and Y its
        // first.
        Assert.Contains("\"X\":2.3522,\"Y\":48.8566", positions);
    }

    [Fact]
    public async Task HeartbeatsAreSentForTheConnectedDevices()
    {
        using var device = await desktop.PlugAsync("DS02HRT00000001");

        await desktop.Get<IHeartbeatsBusiness>().SendHeartbeatsAsync();

        await desktop.Server.ReceivedAsync("heartbeats.jsonl", "DS02HRT00000001");
    }

    [Fact]
    public async Task BlacklistedSeriesUploadsNeitherJobsNorGraphs()
    {
        const string serial = "DS02BLK00000001";
        await desktop.Server.OperatorAsync(HttpMethod.Put, $"/operator/series/{serial}", """{"Blacklisted":true}""");
        var mark = desktop.Mark;

        // Built directly rather than through Plug, so SoftwareVersion keeps the simulator's
        // default instead of DS2-2.5.3; PortsFolder is still the folder the desktop lists.
        using var device = new Zalvimex.Tests.Shared.SimulatedDevice(serial, o =>
        {
            o.PortsFolder = Environment.GetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS");
            o.Jobs = [TempFile("JOB0001.XML", "<Job/>")];
            o.Graphs = [TempFile($"1_20240101120000_WF_{serial}.csv", "t;p\n")];
        });
        // The synchronisation itself must finish without error; the ThrowsAsync below then gives
        // the jobs step 2 seconds in which it must not complete.
        Assert.Null((await desktop.CompletedAsync(serial, BackgroundTaskType.SynchronizeDevice, mark)).Error);
        // Meanwhile the synchronisation's follow-up fetches the series, then asks for the jobs.
        await Assert.ThrowsAsync<TimeoutException>(() => desktop.CompletedAsync(serial, BackgroundTaskType.SynchronizeJobs, mark, 2));

        Assert.NotNull(desktop.Get<IDevicesManager>().GetDeviceBySerialNumber(serial).Serie.BlacklistId);
        Assert.False(Directory.Exists(Path.Combine(desktop.Server.DataDirectory, "jobs", serial)));
        Assert.All(device.State.Files, f => Assert.False(f.Deleted || f.Synced));
    }

    [Fact]
    public async Task UpdateFromTheCatalogueIsFlashedAndItsHistoryPosted()
    {
        const string serial = "DS02UPD00000001";
        await desktop.Server.PublishUpdateAsync(Update);
        using var device = await desktop.PlugAsync(serial);
        Assert.Equal([20600u, 0u], device.State.UpdatesAvailable);
        var mark = desktop.Mark;

        await desktop.Get<IUpdatesBusiness>().UpdateDeviceByProtocolIdAsync(device.Simulator.PortName);

        Assert.Null((await desktop.CompletedAsync(serial, BackgroundTaskType.UpdateDevice, mark)).Error);
        // The flashed image must hash like Firmware, so every byte reached the device unchanged.
        Assert.Equal(Convert.ToHexString(SHA1.HashData(StandInServer.Firmware)), device.State.FlashSha1);
        Assert.Equal((1, 1, false), (device.State.BootJumps, device.State.ApplicationJumps, device.State.InBoot));
        var history = await desktop.Server.ReceivedAsync("update-history.jsonl", serial);
        Assert.Contains("\"Success\":true", history);
        Assert.Contains($"\"Username\":\"{desktop.Server.User}\"", history);
        // With the mark taken after the plug's own chain, this needs a SynchronizeGraphs completed
        // after the update.
        await desktop.CompletedAsync(serial, BackgroundTaskType.SynchronizeGraphs, mark);
    }

    [Fact]
    public async Task UpdateWhoseArchiveDoesNotMatchItsHashIsRefused()
    {
        const string serial = "DS02UPD00000002";
        var link = await desktop.Server.PublishUpdateAsync(Update);
        using var device = await desktop.PlugAsync(serial);
        var mark = desktop.Mark;

        // The $$ raw string takes {{...}} as interpolation, so single braces stay literal JSON;
        // the hash of 128 '0' characters is not the archive's.
        await desktop.Server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnSpecificUpdateDevice",
            $$"""[{"serialNumber":"{{serial}}"},{"mediaLink":"{{link["mediaLink"]}}","name":"{{link["updateInfos"]!["name"]}}","version":"2.6.0","hash":"{{new string('0', 128)}}"}]""");

        Assert.NotNull((await desktop.CompletedAsync(serial, BackgroundTaskType.UpdateDevice, mark)).Error);
        // Nothing was written to the device, and it never jumped to boot or application.
        Assert.Equal((0, 0, 0), (device.State.FlashedBytes, device.State.BootJumps, device.State.ApplicationJumps));
        // The downloaded archive must be gone; GetFiles throws if the Updates folder does not
        // exist, so the folder itself must remain.
        Assert.Empty(Directory.GetFiles(Path.Combine(Zalvimex.Common.Shared.Platform.ZalvimexPlatform.Paths.DataDirectory, "Updates")));
    }

    [Fact]
    public async Task TaskEventsReachListenersThatSubscribeAfterThePlug()
    {
        using var device = await desktop.PlugAsync("DS02LAT00000001");
        var mark = desktop.Mark;
        var started = new TaskCompletionSource<BackgroundTaskType>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<BackgroundTaskProgressDataEventArgs> handler = (_, e) => started.TrySetResult(e.BackgroundTaskType);
        var manager = desktop.Get<IDevicesManager>();
        manager.OnBackgroundTaskStarted += handler;
        try
        {
            await desktop.Get<IDevicesBusiness>().ExecuteRawModbusCommandAsync("DS02LAT00000001", "FF 03 40 0B 00 01 F5 D6");

            Assert.Equal(BackgroundTaskType.ExecuteRawModbusCommand, await started.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            await desktop.CompletedAsync("DS02LAT00000001", BackgroundTaskType.ExecuteRawModbusCommand, mark);
        }
        finally
        {
            // Removed in finally so the shared manager stops calling this test's handler.
            manager.OnBackgroundTaskStarted -= handler;
        }
    }
}
