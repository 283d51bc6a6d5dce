/*
 * Holds the job settings page's state. Update copies stored values in, including a per-platform
 * map of archive paths, and the current platform's path is shown as ArchivePath.
 * PrepareUserSettingsForPatch writes ArchivePath back under the current platform's key and keeps
 * the other platforms' entries. The single legacy path is overwritten only on Windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Common.Shared.Configuration;

namespace Zalvimex.Models.Settings;

public partial class JobsSettings : ObservableObject
{
    [ObservableProperty]
    public bool removeJobsAfterSync;
    
    [ObservableProperty]
    public bool archiveJobs;
    
    [ObservableProperty]
    public string? archivePath;

    public void Update(UserSettings userSettings)
    {
        ArchiveJobs = userSettings.Jobs.ArchiveJobs;
        _historicalArchivePath = userSettings.Jobs.JobsArchivePath;
        // Copies the map with case-insensitive keys, so the later write replaces an existing entry
        // whatever its casing.
        _archivePaths = new Dictionary<string, string>(userSettings.Jobs.JobsArchivePaths, StringComparer.OrdinalIgnoreCase);
        ArchivePath = userSettings.Jobs.GetArchivePath();
        RemoveJobsAfterSync = userSettings.Jobs.DeleteJobs;
    }

    public Common.Shared.Configuration.JobsSettings PrepareUserSettingsForPatch()
    {
        // A null ArchivePath falls back to the shared default path.
        var winArchivePath = ArchivePath ?? Common.Shared.Configuration.JobsSettings.DefaultArchivePath;
        var archivePaths = new Dictionary<string, string>(_archivePaths, StringComparer.OrdinalIgnoreCase)
        {
            [Common.Shared.Configuration.JobsSettings.CurrentPlatform] = winArchivePath
        };

        return new()
        {
            ArchiveJobs = ArchiveJobs,
            JobsArchivePath = OperatingSystem.IsWindows() ? winArchivePath : _historicalArchivePath,
            JobsArchivePaths = archivePaths,
            DeleteJobs = RemoveJobsAfterSync
        };
    }
    
    /// <summary>
    /// Defaults used if PrepareUserSettingsForPatch runs before Update: the temp directory and an
    /// empty map.
    /// </summary>
    string _historicalArchivePath = Path.GetTempPath();
    Dictionary<string, string> _archivePaths = new(StringComparer.OrdinalIgnoreCase);
}
