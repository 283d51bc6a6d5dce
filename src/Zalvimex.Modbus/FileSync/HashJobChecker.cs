using System.Security.Cryptography;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.Files;

namespace Zalvimex.Modbus.FileSync;

/// <summary>
/// Compares each file pulled from the device with the SHA-1 the device gives for the selected file.
/// A differing file is extracted again when the checker was built to do so, up to
/// MaxExtractions times; a file that still differs is listed as invalid, and so kept on the device.
/// </summary>
public class HashJobChecker
{
    private const int MaxExtractions = 3;

    private readonly IJobHashAtInterface _jobHashItf;
    private readonly bool _extractAgainOnMismatch;
    private readonly List<string> _invalidFiles = new();
    private IDeviceFileStore? _fileStore;
    private int _extractions;

    public HashJobChecker(IJobHashAtInterface jobHashItf, bool extractAgainOnMismatch = false)
    {
        _jobHashItf = jobHashItf;
        _extractAgainOnMismatch = extractAgainOnMismatch;
    }

    public void SetFileHandler(IDeviceFileStore fileStore)
    {
        _fileStore = fileStore;
    }

    public void StartNewFile()
    {
        _extractions = 0;
    }

    public bool ShouldExtractAgain(uint fileSize)
    {
        _extractions++;
        // An empty digest means the device gave none: there is nothing to compare.
        if (_fileStore == null || !_jobHashItf.GetSha1(out var deviceSha1) || string.IsNullOrEmpty(deviceSha1))
        {
            return false;
        }

        var content = _fileStore.GetCurrentFileContent();
        if (content.Length == fileSize && string.Equals(Convert.ToHexString(SHA1.HashData(content)), deviceSha1, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (_extractAgainOnMismatch && _extractions < MaxExtractions)
        {
            return true;
        }

        _invalidFiles.Add(_fileStore.CurrentFileName);
        return false;
    }

    public List<string> GetInvalidFileRetrieved()
    {
        return _invalidFiles;
    }

    public static byte[] RemoveTrailingEndOfString(byte[] content)
    {
        var length = content.Length;
        while (length > 0 && content[length - 1] == 0)
        {
            length--;
        }
        return content[..length];
    }
}
