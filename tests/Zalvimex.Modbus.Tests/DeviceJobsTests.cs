using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Zalvimex.Modbus.AtDevices;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;
using Zalvimex.Modbus.Shared.Models.Files;
using Zalvimex.Modbus.Shared.Models.Updates;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Modbus.Tests;

/// <summary>Each device job of 014 against the simulated device on a pseudo-terminal.</summary>
public class DeviceJobsTests
{
    private const string Serial = "DS02SIM00000001";

    private static (SimulatedDevice, DeviceLayer, IAtDevice) Plug(string serial = Serial, Action<Device.SimulatorOptions>? configure = null)
    {
        var simulated = new SimulatedDevice(serial, options =>
        {
            options.SoftwareVersion = "DS2-2.5.3";
            options.DatabaseVersions = ["DB-1.4", "DB-2.0"];
            configure?.Invoke(options);
        });
        var layer = new DeviceLayer(simulated);
        return (simulated, layer, layer.WaitForDevice());
    }

    private static string TempFile(string name, string content)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("zalvimex-files").FullName, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>What the program's sender does: read the local copies and report them all received.</summary>
    private static Func<string, Action<int, string>?, Task<FileSentStatus>> Sender(DeviceFileStore store, Dictionary<string, string> sent) => (_, _) =>
    {
        var status = new FileSentStatus();
        foreach (var file in store.EnumerateFiles())
            sent[file.Name] = File.ReadAllText(file.FullName);
        status.AddFileSent(sent.Keys.ToList());
        status.AddUploadResult(sent.Count, [], [], []);
        return Task.FromResult(status);
    };

    [Theory]
    [InlineData(Serial, typeof(Ds02AtDevice))]
    [InlineData("051200000000001", typeof(Bc512AtDevice))]
    [InlineData("DCTR00000000001", typeof(DctrAtDevice))]
    public void IdentifiesThePluggedDeviceBySerialNumber(string serial, Type expectedType)
    {
        var (simulated, layer, device) = Plug(serial);
        using (simulated) using (layer)
        {
            Assert.IsType(expectedType, device);
            Assert.Equal(serial, device.SerialNumber);
            Assert.Equal(simulated.Simulator.PortName, device.ProtocolId);
        }
    }

    [Fact]
    public void ReadinessSetsToolModeAndSynchronisationWritesDateAvailabilityAndValidity()
    {
        var (simulated, layer, device) = Plug();
        using (simulated) using (layer)
        {
            Assert.Null(DeviceLayer.Run(device, d => d.CheckReadyDeviceAsync()).Error);
            Assert.Equal(2, simulated.State.ToolMode);

            var validity = new DateValidityDto
            {
                SoftWarningDate = new DateDto { fDay = 1, fMonth = 5, fYear = 2031 },
                UrgentWarningDate = new DateDto { fDay = 15, fMonth = 5, fYear = 2031 },
                EndOfValidityDate = new DateDto { fDay = 1, fMonth = 6, fYear = 2031 }
            };
            var result = DeviceLayer.Run(device, d => d.SynchronizeToolAsync((serial, applyToDevice) =>
            {
                applyToDevice!(new UpdatesAvailableDto { lastSwVersion = 20600, lastDbVersion = 10500 }, validity);
                return Task.FromResult((serial == Serial, "unknown device"));
            }));

            Assert.Null(result.Error);
            Assert.Equal("DS2-2.5.3", device.SoftwareVersion);
            Assert.Equal("DB-1.4", device.FirstDatabaseVersion);
            Assert.StartsWith($"0 {DateTime.Now:yyyy-MM-dd}", simulated.State.SynchronizationDate);
            Assert.Equal([20600u, 10500u], simulated.State.UpdatesAvailable);
            Assert.Equal(["2031-05-01", "2031-05-15", "2031-06-01"], simulated.State.ValidityDates);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void JobsAreReadThenMarkedOrDeleted(bool deleteJobs)
    {
        var (simulated, layer, device) = Plug(configure: o => o.Jobs = [TempFile("JOB0001.CSV", "id;value\n1;42\n"), TempFile("JOB0002.CSV", new string('x', 450))]);
        using (simulated) using (layer)
        {
            layer.UserSettings.Jobs.DeleteJobs = deleteJobs;
            var sent = new Dictionary<string, string>();

            var result = DeviceLayer.Run(device, d => d.SynchronizeJobsAsync(Sender(new JobFile(Serial), sent)));

            Assert.Null(result.Error);
            Assert.Equal("id;value\n1;42\n", sent["JOB0001.CSV"]);
            Assert.Equal(450, sent["JOB0002.CSV"].Length);
            Assert.All(simulated.State.Files, f => Assert.True(deleteJobs ? f.Deleted : f.Synced && !f.Deleted));
        }
    }

    [Fact]
    public void GraphsOfThisDeviceAreSentTrimmedAndDeletedWhileForeignOnesStay()
    {
        var own = TempFile($"1_20240101120000_WF_{Serial}.csv", "t;p\n0;1\n\0\0\0");
        var foreign = TempFile("2_20240101120000_WF_DS02OTHER000001.csv", "t;p\n");
        var (simulated, layer, device) = Plug(configure: o => o.Graphs = [own, foreign]);
        using (simulated) using (layer)
        {
            var sent = new Dictionary<string, string>();

            var result = DeviceLayer.Run(device, d => d.SynchronizeGraphsAsync(Sender(new GraphFile(Serial), sent)));

            Assert.Equal("1 graph(s) recorded by another device were kept on the device.", result.SuccessMessage);
            Assert.Equal("t;p\n0;1\n", Assert.Single(sent).Value);
            Assert.Equal([true, false], simulated.State.Files.Select(f => f.Deleted));
        }
    }

    [Fact]
    public void SoftwareUpdateJumpsToBootFlashesAndComesBackInApplication()
    {
        var (simulated, layer, device) = Plug();
        using (simulated) using (layer)
        {
            DeviceLayer.Run(device, d => d.SynchronizeToolAsync((_, _) => Task.FromResult((true, ""))));
            var firmware = RandomNumberGenerator.GetBytes(300);
            var update = new UpdateFile { UpdateFileName = Guid.NewGuid() + ".zip", FromVersion = "DS2-2.5.3", ToVersion = "DS2-2.6.0" };
            using (var zip = ZipFile.Open(update.GetFullFileName(), ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("soft.cln").Open())
                entry.Write(firmware);
            var history = new List<bool>();

            var result = DeviceLayer.Run(device, d => d.UpdateDeviceAsync(
                (_, _, _) => Task.FromResult((true, new List<UpdateFile> { update })),
                (_, _, success, _) => { history.Add(success); return Task.FromResult(true); }));

            Assert.Null(result.Error);
            Assert.Equal([true], history);
            Assert.Equal((1, 1, false), (simulated.State.BootJumps, simulated.State.ApplicationJumps, simulated.State.InBoot));
            Assert.Equal(Convert.ToHexString(SHA1.HashData(firmware)), simulated.State.FlashSha1);
        }
    }

    [Fact]
    public void RawCommandIsSentAsIsAndItsReplyReturned()
    {
        var (simulated, layer, device) = Plug();
        using (simulated) using (layer)
        {
            var result = DeviceLayer.Run(device, d => d.ExecuteRawCommandAsync("FF 03 40 0B-00 01 F5 D6"));

            Assert.Null(result.Error);
            Assert.StartsWith("FF-03-02-0B-40-", result.SuccessMessage);
        }
    }

    [Fact]
    public void SerialNumberIsWrittenInBootModeAndTheDeviceComesBackUnderIt()
    {
        var (simulated, layer, device) = Plug();
        using (simulated) using (layer)
        {
            var result = DeviceLayer.Run(device, d => d.ChangeSerialNumberToolAsync("DS02SIM00000002"));

            Assert.Null(result.Error);
            Assert.Equal("DS02SIM00000002", simulated.State.SerialNumber);
            Assert.Equal("DS02SIM00000002", device.SerialNumber);
            Assert.Equal((1, 1), (simulated.State.BootJumps, simulated.State.ApplicationJumps));
        }
    }

    [Fact]
    public void RestartsInBootThenInApplicationMode()
    {
        var (simulated, layer, device) = Plug();
        using (simulated) using (layer)
        {
            Assert.Null(DeviceLayer.Run(device, d => d.RestartInBootMode(10_000)).Error);
            Assert.True(simulated.State.InBoot && device.IsInBoot);

            Assert.Null(DeviceLayer.Run(device, d => d.RestartInApplicationMode(10_000)).Error);
            Assert.False(simulated.State.InBoot || device.IsInBoot);
        }
    }

    [Fact]
    public void EjectPutsTheToolBackInStandby()
    {
        var (simulated, layer, device) = Plug();
        using (simulated) using (layer)
        {
            DeviceLayer.Run(device, d => d.CheckReadyDeviceAsync());

            Assert.True(device.ReleaseTool());
            Assert.Equal(0, simulated.State.ToolMode);
        }
    }
}
