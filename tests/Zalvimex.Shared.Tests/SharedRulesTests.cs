/*
 * Unit checks for shared rules: matching serial-number prefixes to device types, deriving the
 * installation id from a machine fingerprint, reading task descriptions from resources, and
 * choosing which sent files may be removed after an upload result.
 */
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Files;

namespace Zalvimex.Shared.Tests;

public class SharedRulesTests
{
    /// <summary>
    /// The rows cover a matching prefix, the same serial with another type, a twelve-character
    /// serial with the right prefix, and an unknown prefix; only the first is accepted.
    /// </summary>
    [Theory]
    [InlineData("DS01000000000001", DeviceTypes.DSONE, true)]
    [InlineData("DS01000000000001", DeviceTypes.BC512, false)]
    [InlineData("DS0100000000", DeviceTypes.DSONE, false)]
    [InlineData("XXXX000000000001", DeviceTypes.DSONE, false)]
    public void SerialNumberPrefixGivesTheDeviceType(string serialNumber, DeviceTypes type, bool expected)
    {
        Assert.Equal(expected, DevicesHelpers.IsDeviceType(type, serialNumber));
    }

    private sealed class FixedFingerprint : IMachineFingerprint
    {
        public string GetHardwareDescription() => "abc";
    }

    [Fact]
    public void InstallationIdIsTheGroupedMd5OfTheHardwareDescription()
    {
        // GetOuid reads the fingerprint through ZalvimexPlatform, so replacing it pins the
        // hardware description to a known text, and the result is the upper-case digest grouped in
        // fours.
        ZalvimexPlatform.Fingerprint = new FixedFingerprint();

        // MD5("abc") = 900150983cd24fb0d6963f7d28e17f72
        Assert.Equal("9001-5098-3CD2-4FB0-D696-3F7D-28E1-7F72", FingerPrintHelpers.GetOuid());
    }

    [Fact]
    public void TaskTypeDescriptionComesFromTheResources()
    {
        Assert.Equal("synchronizing graphs", BackgroundTaskType.SynchronizeGraphs.GetDescription());
        Assert.Equal("checking ready status", BackgroundTaskType.CheckReadyStatus.GetDescription());
    }

    [Fact]
    public void OnlyFilesSentWithoutErrorOrBadHashAreRemoved()
    {
        var status = new FileSentStatus();
        status.AddFileSent(["a", "b", "c", "d"]);
        // Four files are reported received, and b and c each come back with an error message keyed
        // by file name.
        status.AddUploadResult(4, new() { ["b"] = "parse" }, new() { ["c"] = "upload" }, []);

        // The argument drops d from the result, while null drops nothing; Order makes the second
        // comparison independent of the order returned.
        Assert.Equal(["a"], status.ComputeFilesToRemove(["d"]));
        Assert.Equal(["a", "d"], status.ComputeFilesToRemove(null).Order());
        Assert.Equal(4, status.GetFilesReceived());
    }
}
