/*
 * Parses a firmware image into zones. CreateFromData checks whether the last byte equals the XOR
 * of all earlier bytes. If it does, the data is read as a CLN container that starts with a
 * file-version header, and only version 101 is decoded, into device details and one zone per zone
 * header. If it does not, the whole buffer becomes a single raw zone. Zones are added to the
 * inherited list, which is never cleared, so calling CreateFromData twice on one object keeps the
 * zones from both calls.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Zalvimex.Modbus.Shared.Helpers;

namespace Zalvimex.Modbus.Shared.Models.Updates;

public class ZonesDevice : ZonesArray
{
    private static readonly ushort CLN_CODE_FILE = 0x1456;
    private static readonly ushort CLN_FILE_VERSION_V100 = 100;
    private static readonly ushort CLN_FILE_VERSION_V101 = 101;
    private CLN_FILE_VERSION _fileVersion;

    public ushort DeviceId { get; private set; }
    public ushort TypeDev { get; private set; }
    public string DeviceName { get; private set; }
    public string BootVersion { get; private set; }
    public string SoftVersion { get; private set; }

    /// <summary>
    /// XORs at most length bytes from the start of src onto start; for example, {0x12,0x34} with
    /// start 0 gives 0x26.
    /// </summary>
    private byte CalcCheckSum(byte[] src, int length, byte start = 0)
    {
        var checkSum = start;
        var local_length = length;

        foreach (var t in src)
        {
            if (local_length == 0)
                break;
            checkSum ^= t;
            local_length--;
        }

        return checkSum;
    }

    /// <summary>
    /// Version 100 is recognised but always reported as a failure.
    /// </summary>
    private bool DecodeZoneV100(byte[] data)
    {
        return false;
    }

    /// <summary>
    /// The layout is a version header, a device header, then zonesCount zone headers, then all zone
    /// data back to back in header order. For example, with two zones of sizes 10 and 4, zone 0's
    /// data starts right after the last zone header and zone 1's data starts 10 bytes later.
    /// </summary>
    private bool DecodeZoneV101(byte[] data)
    {
        var headerDeviceBuffer =
            data.Skip(Marshal.SizeOf(_fileVersion))
                .Take(Marshal.SizeOf<CLN_HEADER_DEVICE_V101>())
                .ToArray();
        var headerDevice = BytesHelpers.ByteArrayToStructure<CLN_HEADER_DEVICE_V101>(headerDeviceBuffer);
        DeviceId = headerDevice.fDeviceId;
        TypeDev = headerDevice.fTypeDev;
        // Encoding.Default is UTF-8 here, and any padding bytes in these fixed arrays remain in
        // the strings.
        DeviceName = Encoding.Default.GetString(headerDevice.fTargetDeviceName);
        BootVersion = Encoding.Default.GetString(headerDevice.fVersionBoot);
        SoftVersion = Encoding.Default.GetString(headerDevice.fVersionSoft);
        var zonesCount = headerDevice.fZonesCount;
        var startZonesData = Marshal.SizeOf(_fileVersion)
                             + Marshal.SizeOf<CLN_HEADER_DEVICE_V101>();
        var startData = startZonesData
                        + zonesCount * Marshal.SizeOf<CLN_HEADER_ZONE_V101>();

        // Decode zones graph's structures
        for (byte i = 0; i < zonesCount; i++)
        {
            //Read zone header
            var headerZoneBuffer =
                data.Skip(startZonesData + i * Marshal.SizeOf<CLN_HEADER_ZONE_V101>())
                    .Take(Marshal.SizeOf<CLN_HEADER_ZONE_V101>()).ToArray();
            var headerZone = BytesHelpers.ByteArrayToStructure<CLN_HEADER_ZONE_V101>(headerZoneBuffer);

            //Read zone data
            AddZone(i, headerZone.fCodeZone, data
                    .Skip(startData)
                    .Take(Convert.ToInt32(headerZone.fSize))
                    .ToArray(),
                Convert.ToInt32(headerZone.fSize),
                headerZone.fAddress,
                Encoding.Default.GetString(headerZone.fZoneName));
            startData += Convert.ToInt32(headerZone.fSize);
        }

        return true;
    }

    public bool CreateFromData(byte[] data)
    {
        if (!data.Any())
            return false;

        var success = false;

        //Is crc at the end ?
        var checkSum = data[^1];
        var calculatedCheckSum = CalcCheckSum(data, data.Length - 1);
        // On a mismatch the whole buffer, final byte included, becomes one zone with code 0,
        // address 0 and an empty name, and the call reports success.
        if (checkSum == calculatedCheckSum)
        {
            var fileVersionBuffer = data.Take(Marshal.SizeOf(_fileVersion)).ToArray();
            _fileVersion = BytesHelpers.ByteArrayToStructure<CLN_FILE_VERSION>(fileVersionBuffer);

            // A matching checksum with the wrong file code, or a version other than 100 or 101,
            // leaves success false.
            if (_fileVersion.fCodeFile == CLN_CODE_FILE)
            {
                if (_fileVersion.fVersion == CLN_FILE_VERSION_V100)
                    success = DecodeZoneV100(data);
                else if (_fileVersion.fVersion == CLN_FILE_VERSION_V101)
                    success = DecodeZoneV101(data);
            }
        }
        else
        {
            //code zone 0 = simple graph
            AddZone(0, 0, data, data.Length, 0, "");
            success = true;
        }

        return success;
    }
}
