/*
 * Holds the options for deleting and archiving jobs, and picks the directory where archived jobs
 * go on the operating system that is running.
 */
using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Common.Shared.Configuration;

public class JobsSettings
{
    public bool DeleteJobs { get; set; }
    
    public bool ArchiveJobs { get; set; }

    public string JobsArchivePath { get; set; } = Path.GetTempPath();

    public Dictionary<string, string> JobsArchivePaths { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public static string CurrentPlatform =>
        OperatingSystem.IsWindows() ? "Windows" :
        OperatingSystem.IsAndroid() ? "Android" :
        OperatingSystem.IsMacOS() ? "MacOS" :
        OperatingSystem.IsLinux() ? "Linux" :
        "Other";

    public static string DefaultArchivePath =>
        Path.Combine(ZalvimexPlatform.Paths.DataDirectory, "JobsArchive");

    /// <summary>
    /// A non-empty JobsArchivePaths entry keyed by CurrentPlatform wins, and the key is matched
    /// case-insensitively. Otherwise Windows falls back to JobsArchivePath, which defaults to the
    /// temp directory, and every other platform uses DefaultArchivePath.
    /// </summary>
    public string GetArchivePath()
    {
        if (JobsArchivePaths.TryGetValue(CurrentPlatform, out var path) && !string.IsNullOrEmpty(path))
        {
            return path;
        }

        return OperatingSystem.IsWindows() ? JobsArchivePath : DefaultArchivePath;
    }
}
