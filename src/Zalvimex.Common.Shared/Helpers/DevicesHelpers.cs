/*
 * Classifies devices by serial number. A serial counts only when it is non-empty and at least 15
 * characters long. Its first four characters are then looked up in a prefix table to find the
 * device type. Each Is...Device method asks IsDeviceType about one fixed type, so a short serial
 * or an unknown prefix gives false instead of an exception.
 */
namespace Zalvimex.Common.Shared.Helpers;

using DeviceType = DeviceTypes;

public static class DevicesHelpers {
    #region Constants
    /// <summary>
    /// Length of the prefix read from each serial; slicing with it is safe only because
    /// IsValidSerialNumber has already required 15 characters.
    /// </summary>
    public const int DeviceTypeSize = 4;

    private const string DsOne = @"DS01";
    private const string Remote = @"DCRE";
    private const string DcbsTrolley = @"DCTR";
    private const string DmobTrolley = @"DMBU";
    private const string Bc512 = @"0512";
    private const string Bc1012 = @"1012";
    private const string DsTwo = @"DS02";

    /// <summary>
    /// Keys are exact, case-sensitive four-character prefixes, so a serial starting with "ds01"
    /// finds no entry.
    /// </summary>
    public static Dictionary<string, DeviceType> SNPerDeviceType = new() {
        { DsOne, DeviceType.DSONE },
        { Remote, DeviceType.DCBS_REMOTE },
        { DcbsTrolley, DeviceType.DCBS_TROLLEY },
        { DmobTrolley, DeviceType.DMOB_TROLLEY },
        { Bc512, DeviceType.BC512 },
        { DsTwo, DeviceType.DSTWO },
        { Bc1012, DeviceType.BC1012 }
    };
    #endregion

    #region Public Methods
    public static bool IsValidSerialNumber(string serialNumber) {
        if (string.IsNullOrEmpty(serialNumber)) {
            return false;
        }

        // Only the length is checked here; the characters themselves are not.
        if (serialNumber.Length < 15) {
            return false;
        }

        return true;
    }

    public static bool IsDeviceType(DeviceType deviceType, string serialNumber) {
        if (!IsValidSerialNumber(serialNumber)) {
            return false;
        }

        // For example, a 15-character serial beginning "DS02" gives the slice "DS02", which maps
        // to DSTWO, so only a DSTWO query returns true.
        if (SNPerDeviceType.TryGetValue(serialNumber[0..DeviceTypeSize], out var devType)) {
            return devType == deviceType;
        }

        return false;
    }

    public static bool IsDSONEDevice(string serialNumber) {
        return IsDeviceType(DeviceType.DSONE, serialNumber);
    }

    public static bool IsBC512Device(string serialNumber) {
        return IsDeviceType(DeviceType.BC512, serialNumber);
    }

    public static bool IsBC1012Device(string serialNumber) {
        return IsDeviceType(DeviceType.BC1012, serialNumber);
    }

    public static bool IsDCBSRemoteDevice(string serialNumber) {
        return IsDeviceType(DeviceType.DCBS_REMOTE, serialNumber);
    }

    public static bool IsDCBSTrolleyDevice(string serialNumber) {
        return IsDeviceType(DeviceType.DCBS_TROLLEY, serialNumber);
    }

    public static bool IsDMOBTrolleyDevice(string serialNumber) {
        return IsDeviceType(DeviceType.DMOB_TROLLEY, serialNumber);
    }

    public static bool IsDSTWODevice(string serialNumber) {
        return IsDeviceType(DeviceType.DSTWO, serialNumber);
    }
    #endregion
}
