using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Business.Tests;

/// <summary>Each command the web application sends through the operator routes, run on a plugged device.</summary>
[Collection(nameof(Desktop))]
public class RemoteCommandsTests(Desktop desktop)
{
    /// <summary>
    /// Each row has its own serial number. The argument is appended after the serial object in the
    /// posted array: an empty string adds nothing, and the sentinel "update" is replaced at run
    /// time.
    /// </summary>
    [Theory]
    [InlineData("DS02UPD00000011", "devices/OnUpdateDevice", "", BackgroundTaskType.UpdateDevice)]
    [InlineData("DS02UPD00000012", "devices/OnSpecificUpdateDevice", "update", BackgroundTaskType.UpdateDevice)]
    [InlineData("DS02UPD00000013", "devices/OnChangeSerialNumber", "\"DS02UPD00000099\"", BackgroundTaskType.ChangeSerialNumber)]
    [InlineData("DS02UPD00000014", "devices/OnRawModbusCommandReceived", """{"rawCommand":"FF 03 40 0B 00 01 F5 D6","timeoutMs":1000}""", BackgroundTaskType.ExecuteRawModbusCommand)]
    [InlineData("DS02UPD00000017", "devices/OnRawModbusCommandReceived", """{"rawCommand":"FF 10 D0 3D 00 02 04 02 00 02 00 9B D4","timeoutMs":1000}""", BackgroundTaskType.ExecuteRawModbusCommand)]
    [InlineData("DS02UPD00000015", "devices/OnRestartInBootMode", """{"timeoutMs":20000}""", BackgroundTaskType.RestartInBootMode)]
    [InlineData("DS02UPD00000016", "devices/OnRestartInApplicationMode", """{"timeoutMs":20000}""", BackgroundTaskType.RestartInApplicationMode)]
    public async Task DeviceCommandRunsItsTaskOnTheDevice(string serial, string route, string argument, BackgroundTaskType task)
    {
        // Every row publishes the update, whatever its command; only the specific-update row reads
        // the returned link.
        var link = await desktop.Server.PublishUpdateAsync(DeviceJobsTests.Update);
        using var device = await desktop.PlugAsync(serial);
        // Taken after plugging and before the command, and passed to each CompletedAsync below, so
        // the waits are tied to tasks after this point.
        var mark = desktop.Mark;
        // Turns the sentinel into the object the specific-update route takes: the published
        // mediaLink, plus the name and hash from updateInfos, with version 2.6.0.
        if (argument == "update")
            argument = $$"""{"mediaLink":"{{link["mediaLink"]}}","name":"{{link["updateInfos"]!["name"]}}","version":"2.6.0","hash":"{{link["updateInfos"]!["hash"]}}"}""";

        // Example: serial DS02UPD00000015 with {"timeoutMs":20000} posts
        // [{"serialNumber":"DS02UPD00000015"},{"timeoutMs":20000}]. An empty argument posts the
        // one-element array.
        await desktop.Server.OperatorAsync(HttpMethod.Post, "/operator/" + route, $$"""[{"serialNumber":"{{serial}}"}{{(argument == "" ? "" : "," + argument)}}]""");

        // A serial change completes under the new number DS02UPD00000099, so the wait uses that
        // number rather than the plugged one.
        var (error, success) = await desktop.CompletedAsync(task == BackgroundTaskType.ChangeSerialNumber ? "DS02UPD00000099" : serial, task, mark);
        Assert.Null(error);
        switch (task)
        {
            case BackgroundTaskType.UpdateDevice:
                Assert.Equal(Convert.ToHexString(SHA1.HashData(StandInServer.Firmware)), device.State.FlashSha1);
                // An update is also written to the server's update history and followed by a graph
                // synchronisation.
                await desktop.Server.ReceivedAsync("update-history.jsonl", serial);
                await desktop.CompletedAsync(serial, BackgroundTaskType.SynchronizeGraphs, mark);
                break;
            case BackgroundTaskType.ChangeSerialNumber:
                // The device itself now reports the new number, and the desktop re-synchronises,
                // reports the connection and lists the device in the hub under that number.
                Assert.Equal("DS02UPD00000099", device.State.SerialNumber);
                await desktop.CompletedAsync("DS02UPD00000099", BackgroundTaskType.SynchronizeGraphs, mark);
                await desktop.Server.ReceivedAsync("series-connected.jsonl", "DS02UPD00000099");
                Assert.NotNull((await desktop.Server.HubStateAsync())["devices"]!["DS02UPD00000099"]);
                break;
            case BackgroundTaskType.ExecuteRawModbusCommand:
                // A read returns its words; a write, the 8-byte acknowledgement.
                Assert.Matches(argument.Contains("FF 03") ? "^FF-03-02-0B-40-..-..$" : "^FF-10-D0-3D-00-02-..-..$", success);
                // A task entry counts only when both its serial number and its event match.
                bool Reported(JsonNode t) => (string?)t["serialNumber"] == serial && (string?)t["event"] == "Completed";
                // The predicate form of HubStateAsync is given the same test. The last matching
                // entry is read, since the list may hold earlier completions.
                var reported = (await desktop.Server.HubStateAsync(state => state["tasks"]!.AsArray().Any(t => Reported(t!))))["tasks"]!.AsArray().Last(t => Reported(t!))!;
                // The success text the desktop received must equal what the hub was told, e.g.
                // FF-03-02-0B-40 plus two CRC bytes for the read.
                Assert.Equal(success, reported["task"]!["success"]!.GetValue<string>());
                break;
            case BackgroundTaskType.RestartInBootMode:
                // Restarting in boot mode leaves the device in boot.
                Assert.True(device.State.InBoot);
                break;
            case BackgroundTaskType.RestartInApplicationMode:
                // Restarting in application mode leaves boot with exactly one recorded jump to the
                // application.
                Assert.Equal((1, false), (device.State.ApplicationJumps, device.State.InBoot));
                break;
        }
    }

    [Fact]
    public async Task EjectReleasesTheToolAndReportsTheDeviceGone()
    {
        const string serial = "DS02EJE00000001";
        using var device = await desktop.PlugAsync(serial);

        // Ejecting sends only the serial-number object.
        await desktop.Server.OperatorAsync(HttpMethod.Post, "/operator/zalvimex/OnEjectDevice", $$"""[{"serialNumber":"{{serial}}"}]""");

        // The hub hears of it once the port is closed; unplugging earlier would stall the close.
        for (var i = 0; i < 100 && (await desktop.Server.HubStateAsync())["devices"]![serial] != null; i++)
            await Task.Delay(100);
        // After the poll (up to 100 tries, 100 ms apart) the device must be gone from both the hub
        // and the desktop's device manager, with tool mode back to 0.
        Assert.Null((await desktop.Server.HubStateAsync())["devices"]![serial]);
        Assert.Null(desktop.Get<IDevicesManager>().GetDeviceBySerialNumber(serial));
        Assert.Equal(0, device.State.ToolMode);

        // Logging in again finds the device still plugged and makes it ready once more.
        var mark = desktop.Mark;
        // Stopping and then starting discovery lets the desktop find the still-plugged device; its
        // ready check must pass and raise tool mode to 2.
        var discover = desktop.Get<IDevicesDiscoverService>();
        discover.StopDiscover();
        discover.StartDiscover();
        Assert.Null((await desktop.CompletedAsync(serial, BackgroundTaskType.CheckReadyStatus, mark)).Error);
        Assert.Equal(2, device.State.ToolMode);
    }

    [Fact]
    public async Task ProgramUpdateCommandIsPassedOnToItsListener()
    {
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
        // thread that raises the event.
        var requested = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        desktop.Get<IZalvimexManager>().OnZalvimexUpdateRequested += (_, _) => requested.TrySetResult();

        await desktop.Server.OperatorAsync(HttpMethod.Post, "/operator/zalvimex/OnUpdateZalvimex", "[]");

        // Throws a TimeoutException if the event is not raised within 10 seconds.
        await requested.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task GetConnectedDevicesReplaysEachDeviceWithItsUpdates()
    {
        const string serial = "DS02UPD00000021";
        await desktop.Server.PublishUpdateAsync(DeviceJobsTests.Update);
        using var device = await desktop.PlugAsync(serial);
        // Taken before the request, so a connected time at or after it shows the entry was
        // replayed rather than left over from plugging.
        var before = DateTime.UtcNow;

        await desktop.Server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnGetConnectedDevices", "[]");

        var replayed = (await desktop.Server.HubStateAsync())["devices"]![serial]!;
        // Polls up to 100 times, 100 ms apart, until the entry has a fresh connected time and at
        // least one update. The delay runs in the iterator, after each re-read.
        for (var i = 0; i < 100 && (replayed["connected"]!.GetValue<DateTime>() < before || replayed["updates"]!.AsArray().Count == 0); i++, await Task.Delay(100))
            replayed = (await desktop.Server.HubStateAsync())["devices"]![serial]!;
        Assert.True(replayed["connected"]!.GetValue<DateTime>() >= before);
        // The replayed updates carry version 2.6.0, the same version the update command above
        // uses.
        Assert.Equal("2.6.0", replayed["updates"]![0]!["version"]!.GetValue<string>());
    }
}
