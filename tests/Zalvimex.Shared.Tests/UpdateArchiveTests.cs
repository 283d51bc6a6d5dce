/*
 * Builds zip archives on disk around firmware images and checks how UpdateFile reads them into
 * zones and verifies them. The static constructor points the platform paths at one temporary
 * folder, so GetFullFileName resolves every archive there. Archive writes the zip, and
 * StructuredCln assembles a versioned image byte by byte. Each test reads its result back through
 * GetZonesFromArchiveFile or MatchesExpectedHash.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Models.Updates;

namespace Zalvimex.Shared.Tests;

public class UpdateArchiveTests
{
    /// <summary>
    /// Runs once before the first test of the class, so every archive created below lands under the
    /// same temporary root.
    /// </summary>
    static UpdateArchiveTests()
    {
        var root = Directory.CreateTempSubdirectory("zalvimex-tests").FullName;
        ZalvimexPlatform.Paths = new DefaultAppPaths(root, root);
    }

    private static UpdateFile Archive(byte[] cln, string? entryName = "soft.cln")
    {
        // A random name keeps the archives of different tests apart in that shared folder.
        var file = new UpdateFile { UpdateFileName = Guid.NewGuid() + ".zip" };
        using (var zip = ZipFile.Open(file.GetFullFileName(), ZipArchiveMode.Create))
        {
            // A null entry name produces a zip with no entry at all.
            if (entryName != null)
            {
                using var stream = zip.CreateEntry(entryName).Open();
                stream.Write(cln);
            }
        }
        return file;
    }

    /// <summary>
    /// Pads with zero bytes up to the field width. PadRight never shortens, so a text longer than
    /// the width would give more bytes than that.
    /// </summary>
    private static byte[] Fixed(string text, int length) => Encoding.ASCII.GetBytes(text.PadRight(length, '\0'));

    /// <summary>A V101 file: version, device header, zone headers, zone data, XOR checksum.</summary>
    private static byte[] StructuredCln(params (string name, uint address, byte[] data)[] zones)
    {
        // Each struct goes through RawSerialize, so the file layout follows the structs' own
        // layout, in the order version, device header, zone headers, zone bytes.
        var bytes = new List<byte>();
        bytes.AddRange(BytesHelpers.RawSerialize(new CLN_FILE_VERSION { fCodeFile = 0x1456, fVersion = 101 }));
        bytes.AddRange(BytesHelpers.RawSerialize(new CLN_HEADER_DEVICE_V101
        {
            fDeviceId = 7, fTypeDev = 3, fTargetDeviceName = Fixed("DS01", 20),
            fVersionBoot = Fixed("B1.0.0", 6), fVersionSoft = Fixed("S2.1.0", 6), fZonesCount = (byte)zones.Length,
        }));
        // fIndice counts from zero and fCodeZone from one, so the second zone gets code 2, which
        // the structured test reads back through GetCodeZone(1).
        for (var i = 0; i < zones.Length; i++)
            bytes.AddRange(BytesHelpers.RawSerialize(new CLN_HEADER_ZONE_V101
            {
                fIndice = (byte)i, fCodeZone = (byte)(i + 1), fZoneName = Fixed(zones[i].name, 20),
                fAddress = zones[i].address, fSize = (uint)zones[i].data.Length,
            }));
        foreach (var zone in zones)
            bytes.AddRange(zone.data);
        // The final byte is the XOR of every byte before it; for the bytes 1, 2 and 3 it would be
        // 1^2^3 = 0.
        bytes.Add(bytes.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
        return bytes.ToArray();
    }

    [Fact]
    public void StructuredArchiveGivesEachZoneItsAddressAndBytes()
    {
        // Two zones of 3 and 5 bytes, so the total data size is 8, and zone index 1 is the app
        // zone with its own address.
        var file = Archive(StructuredCln(("boot", 0x08000000, [1, 2, 3]), ("app", 0x08004000, [9, 8, 7, 6, 5])));

        Assert.True(file.GetZonesFromArchiveFile(out var zones));

        Assert.Equal(2, zones.GetZonesCount());
        // The software version comes back without the zero padding that Fixed added.
        Assert.Equal("S2.1.0", zones.SoftVersion);
        Assert.Equal(0x08004000u, zones.GetStartZone(1));
        Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, zones.GetDataZone(1));
        Assert.Equal(2, zones.GetCodeZone(1));
        Assert.Equal(8u, zones.GetTotalDataSize());
    }

    [Fact]
    public void PlainArchiveIsOneZoneAtAddressZero()
    {
        var plain = new byte[] { 1, 2, 4, 8 };
        // These four bytes are written as soft.cln with no header built by StructuredCln, and the
        // reader must take them as a single zone at address 0.
        var file = Archive(plain);

        Assert.True(file.GetZonesFromArchiveFile(out var zones));

        Assert.Equal(1, zones.GetZonesCount());
        Assert.Equal(0u, zones.GetStartZone(0));
        Assert.Equal(plain, zones.GetDataZone(0));
    }

    [Fact]
    public void StructuredFileOfUnknownVersionOrEmptyArchiveIsRefused()
    {
        var unknown = new byte[] { 0x56, 0x14, 0x66, 0x00 };
        // Appends the XOR of the four bytes, as StructuredCln does, so the trailing checksum
        // agrees with the bytes before it.
        unknown = [.. unknown, unknown.Aggregate((byte)0, (x, b) => (byte)(x ^ b))];

        Assert.False(Archive(unknown).GetZonesFromArchiveFile(out var zones));
        // Even when refused, the out parameter holds a zone set, and it has no zones.
        Assert.Equal(0, zones.GetZonesCount());
        // An archive whose only entry is named anything other than soft.cln is refused.
        Assert.False(Archive([1, 2, 3], "readme.txt").GetZonesFromArchiveFile(out _));
        // Empty data is refused directly by CreateFromData, with no archive involved.
        Assert.False(new ZonesDevice().CreateFromData([]));
    }

    [Fact]
    public void ArchiveIsAcceptedOnlyWithItsSha512()
    {
        var file = Archive([1, 2, 3]);
        // The expected value is the SHA-512 of the whole zip file, as upper-case hex from
        // Convert.ToHexString.
        var hash = Convert.ToHexString(SHA512.HashData(File.ReadAllBytes(file.GetFullFileName())));

        // Lower case plus a trailing space still matches, so the comparison ignores both.
        file.ExpectedHash = hash.ToLowerInvariant() + " ";
        Assert.True(file.MatchesExpectedHash());

        // Changes only the last hex digit ('0' becomes '1', anything else becomes '0'), so the
        // hash differs by exactly one character.
        file.ExpectedHash = hash[..^1] + (hash[^1] == '0' ? '1' : '0');
        Assert.False(file.MatchesExpectedHash());

        // With no expected hash the archive is refused.
        file.ExpectedHash = null;
        Assert.False(file.MatchesExpectedHash());
    }
}
