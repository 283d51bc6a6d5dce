/*
 * Describes one downloaded update package stored under DataDirectory/Updates: its file name,
 * version range, source link and expected hash. It can check the file against that hash, open it
 * as a zip and parse the first .cln entry into a ZonesDevice, and delete it. The finalizer also
 * deletes the file, so the object must stay referenced for as long as the file is needed.
 */
using System;
using System.IO;
using System.IO.Compression;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Modbus.Shared.Models.Updates;

public class UpdateFile
{
    private static readonly string _updatesDirectory = "Updates";
    private string _currentDirectory { get; set; }

    /// <summary>
    /// Creates the Updates folder up front so that later downloads can write into it.
    /// </summary>
    public UpdateFile()
    {
        _currentDirectory = ZalvimexPlatform.Paths.DataDirectory;
        var updateDirPath = Path.Combine(_currentDirectory, _updatesDirectory);
        if (!Directory.Exists(updateDirPath)) Directory.CreateDirectory(updateDirPath);
    }

    public string UpdateFileName { get; set; }
    public string FromVersion { get; set; }
    public string ToVersion { get; set; }
    public Uri MediaLink { get; set; }
    public string ExpectedHash { get; set; }

    /// <summary>
    /// A blank ExpectedHash returns false without opening the file; otherwise the computed hash is
    /// compared with the trimmed expected value, ignoring letter case.
    /// </summary>
    public bool MatchesExpectedHash()
    {
        if (string.IsNullOrWhiteSpace(ExpectedHash))
            return false;
        using var stream = File.OpenRead(GetFullFileName());
        var computedHash = SHA.GenerateSHA512String(stream);
        return string.Equals(computedHash, ExpectedHash.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    ~UpdateFile()
    {
        DeleteUpdateFile();
    }

    public string GetFullFileName()
    {
        return Path.Combine(_currentDirectory, _updatesDirectory,
            UpdateFileName ?? throw new NullReferenceException());
    }

    /// <summary>
    /// Every exception is swallowed, so any failure quietly leaves the file in place; a null name
    /// does nothing.
    /// </summary>
    public void DeleteUpdateFile()
    {
        try
        {
            if (UpdateFileName != null)
            {
                var fi = new FileInfo(Path.Combine(_currentDirectory, _updatesDirectory, UpdateFileName));
                fi.Delete();
            }
        }
        catch (Exception)
        {
            //ignored
        }
    }

    /// <summary>
    /// Only the first entry ending in .cln, in any letter case, is read fully into memory. Returns
    /// false if there is no such entry or its parse fails; zonesDevice is never null.
    /// </summary>
    public bool GetZonesFromArchiveFile(out ZonesDevice zonesDevice)
    {
        var success = false;
        zonesDevice = new ZonesDevice();
        var fullFilename = GetFullFileName();
        using var zippedFile = ZipFile.OpenRead(fullFilename);

        foreach (var zipArchiveEntry in zippedFile.Entries)
        {
            if (!zipArchiveEntry.FullName.EndsWith(".cln", StringComparison.OrdinalIgnoreCase))
                continue;

            using (var stream = zipArchiveEntry.Open())
            {
                byte[] buffer;
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    buffer = memoryStream.ToArray();
                }

                success = zonesDevice.CreateFromData(buffer);
            }

            break;
        }

        return success;
    }
}
