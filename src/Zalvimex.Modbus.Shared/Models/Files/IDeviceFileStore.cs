/*
 * Declares a store of device files that tracks one current file by name. Its members act on that
 * current file, on a given FileInfo, or on the whole store, and one archives the store to a path.
 */
using System.Collections.Generic;
using System.IO;

namespace Zalvimex.Modbus.Shared.Models.Files
{
    public interface IDeviceFileStore
    {
        string CurrentFileName { get; }
        void StartSync();
        void StartFreshFile(string fileName);
        byte[] GetCurrentFileContent();
        byte[] GetFileContent(FileInfo file);
        void OverwriteContent(byte[] data);
        void AppendData(byte[] data);
        void DeleteCurrentFile();
        void DeleteAll();
        int GetFileCount();
        IEnumerable<FileInfo> EnumerateFiles();
        bool CreateLocalArchive(string path);
    }
}
