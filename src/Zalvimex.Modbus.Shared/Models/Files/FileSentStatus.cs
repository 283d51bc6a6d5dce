/*
 * Tallies the outcome of sending device files for upload: the names sent, the names that failed
 * and the count reported as received. From these the caller works out which sent files can be
 * removed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvimex.Modbus.Shared.Models.Files;

public class FileSentStatus
{
    private readonly HashSet<string> _fileNameSent = new HashSet<string>();
    private readonly HashSet<string> _fileNameInError = new HashSet<string>();
    private int _filesReceived;

    public void AddFileSent(List<string> fileNameSent)
    {
        fileNameSent.ForEach(item => _fileNameSent.Add(item));
    }

    public void AddAllFileAsError(List<string> fileNameSent)
    {
        fileNameSent.ForEach(item => _fileNameInError.Add(item));
    }

    public void AddUploadResult(
        int totalFilesCount,
        Dictionary<string, string> parsingErrorPerFilename,
        Dictionary<string, string> uploadErrorPerFilename,
        List<string> notProcessedExistingFiles)
    {
        // This count accumulates across calls, while the error set holds each distinct name only
        // once.
        _filesReceived += totalFilesCount;

        // Only the dictionary keys are used and the error texts are ignored; the parsing, upload
        // and not-processed lists must not be null.
        foreach (var fileName in parsingErrorPerFilename.Select(t => t.Key))
            _fileNameInError.Add(fileName);

        foreach (var fileName in uploadErrorPerFilename.Select(t => t.Key))
            _fileNameInError.Add(fileName);

        notProcessedExistingFiles.ForEach(fileName => _fileNameInError.Add(fileName));
    }

    public int GetFilesReceived()
    {
        return _filesReceived;
    }

    public int GetErroneousFiles()
    {
        return _fileNameInError.Count;
    }

    /// <summary>
    /// For example, sent {a,b,c}, errors {b} and invalidHashedFiles [c] give {a}; a null
    /// invalidHashedFiles is skipped.
    /// </summary>
    public HashSet<string> ComputeFilesToRemove(
        List<string> invalidHashedFiles)
    {
        // Files To Remove = sentFiles - (erroneousFiles + invalidHashedFiles)
        var filesToRemove = new HashSet<string>(_fileNameSent);
        filesToRemove.ExceptWith(_fileNameInError);
        if (invalidHashedFiles != null)
            filesToRemove.ExceptWith(invalidHashedFiles);

        return filesToRemove;
    }
}
