/*
 * Manages the local folder DataDirectory/rootFolder/serial that receives files pulled from one
 * device; subclasses fix the folder name and the archive label. A sync starts by wiping the folder
 * with StartSync. Each incoming file is then selected with StartFreshFile, after which the write,
 * read and delete methods act on that current file through a path check that keeps it inside the
 * folder. The folder's files can afterwards be counted, listed, cleared or zipped into a
 * timestamped archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Modbus.Shared.Models.Files;

public abstract class DeviceFileStore : IDeviceFileStore
{
    private readonly string _deviceSn;
    private readonly string _deviceDirectory;
    private readonly string _archiveLabel;

    public string CurrentFileName { get; private set; }

    protected DeviceFileStore(
        string deviceSN,
        string rootFolder,
        string archiveLabel)
    {
        _deviceSn = deviceSN;
        _archiveLabel = archiveLabel;
        _deviceDirectory = Path.Combine(ZalvimexPlatform.Paths.DataDirectory, rootFolder, deviceSN);
    }

    /// <summary>
    /// Deletes the folder and everything in it, then recreates it empty, so files from an earlier
    /// sync never mix with new ones.
    /// </summary>
    public void StartSync()
    {
        if (Directory.Exists(_deviceDirectory))
            Directory.Delete(_deviceDirectory, true);
        Directory.CreateDirectory(_deviceDirectory);
    }

    /// <summary>
    /// The name is stored before it is checked, so a null or empty name throws but still becomes
    /// CurrentFileName. Any existing file with that name is removed, so later appends start from an
    /// empty file.
    /// </summary>
    public void StartFreshFile(string fileName)
    {
        CurrentFileName = fileName;
        if (string.IsNullOrEmpty(fileName))
            throw new InvalidDataException("Empty filename provided by the device!");
        var filePath = GetCurrentFilePath();

        if (File.Exists(filePath))
            File.Delete(filePath);
    }

    public byte[] GetCurrentFileContent()
    {
        var filePath = GetCurrentFilePath();
        return File.ReadAllBytes(filePath);
    }

    public byte[] GetFileContent(FileInfo file)
    {
        if (file == null)
            throw new InvalidDataException("No file specified");
        var filePath = file.FullName;
        return File.ReadAllBytes(filePath);
    }

    public void OverwriteContent(byte[] data)
    {
        var filePath = GetCurrentFilePath();
        File.WriteAllBytes(filePath, data);
    }

    public void AppendData(byte[] data)
    {
        var filePath = GetCurrentFilePath();
        File.AppendAllBytes(filePath, data);
    }

    public void DeleteCurrentFile()
    {
        var filePath = GetCurrentFilePath();
        if (File.Exists(filePath))
            File.Delete(filePath);
    }

    /// <summary>
    /// Only top-level files are deleted; subfolders and the folder itself remain.
    /// </summary>
    public void DeleteAll()
    {
        if (!Directory.Exists(_deviceDirectory))
            return;

        var dirInfo = new DirectoryInfo(_deviceDirectory);
        foreach (var file in dirInfo.EnumerateFiles())
        {
            file.Delete();
        }
    }

    public int GetFileCount()
    {
        if (!Directory.Exists(_deviceDirectory))
            return 0;
        var dirInfo = new DirectoryInfo(_deviceDirectory);
        return dirInfo.GetFiles().Length;
    }

    public IEnumerable<FileInfo> EnumerateFiles()
    {
        return !Directory.Exists(_deviceDirectory)
            ? new List<FileInfo>() // Empty list
            : new DirectoryInfo(_deviceDirectory).EnumerateFiles();
    }

    /// <summary>
    /// Returns false when the folder is missing or when zipping fails for any reason, for instance
    /// when an archive with the same name already exists. The name is built as
    /// serial_label_yyyy-MM-dd_HH-mm-ss.zip from local time, so it is unique only to the second.
    /// </summary>
    public bool CreateLocalArchive(string path)
    {
        if (!Directory.Exists(_deviceDirectory))
            return false;

        var dateTime = DateTime.Now;
        var archiveName =
            $"{_deviceSn}_{_archiveLabel}_{dateTime:yyyy-MM-dd_HH-mm-ss}.zip";
        try
        {
            ZipFile.CreateFromDirectory(_deviceDirectory, Path.Combine(path, archiveName));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Resolves the combined path and requires it to begin with the folder's full path plus a
    /// separator, ignoring case on Windows. For example, with folder /data/Jobs/SN1 the name
    /// "../SN2/a" resolves to /data/Jobs/SN2/a and is rejected, as is "." because it resolves to
    /// the folder itself.
    /// </summary>
    private string GetCurrentFilePath()
    {
        if (CurrentFileName == null)
            throw new InvalidDataException("No file specified");

        var filePath = Path.Combine(_deviceDirectory, CurrentFileName);
        var baseDirectory = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_deviceDirectory))
                            + Path.DirectorySeparatorChar;
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
        if (!Path.GetFullPath(filePath).StartsWith(baseDirectory, comparison))
            throw new InvalidDataException("Invalid filename provided by the device!");

        return filePath;
    }
}
