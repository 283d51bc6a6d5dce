/*
 * Backs a settings screen whose sidebar switches between five tabs: information, general, jobs,
 * logging and proxy. The constructor fills the general and jobs forms from the current user
 * configuration and snapshots them as the saved baseline. Every later edit compares the form
 * against that snapshot to show or hide the save bar. Saving patches the user configuration and
 * re-baselines only on success, while Cancel copies the snapshot back into the forms. Login,
 * logout, configuration-change and connection-state events switch the commands on or off through
 * UiPlatform.Invoke, and the proxy and log commands report their results as notifications.
 */
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Exceptions;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Helpers;
using Zalvimex.Logging.Helpers;
using Zalvimex.Models;
using Zalvimex.Models.Settings;
using Zalvimex.Services;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Events;
using Zalvimex.ViewModels.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GeneralSettings = Zalvimex.Models.Settings.GeneralSettings;
using JobsSettings = Zalvimex.Models.Settings.JobsSettings;

namespace Zalvimex.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly ILogger<SettingsViewModel> _logger;
    private readonly IStringLocalizer<Resources> _stringLocalizer;
    /// <summary>
    /// Read once in the constructor to seed the forms; its OnChange callback reloads them whenever
    /// the underlying configuration changes.
    /// </summary>
    private readonly IOptionsMonitor<UserSettings> _zalvimexSettings;
    private readonly IProxyClient _proxyClient;
    private readonly ITokensManager _tokensManager;
    private readonly IUsersManager _usersManager;
    private readonly IGatewayService _gatewayService;
    private readonly IMirelorConnectionWatcher _mirelorConnectionWatcher;
    private readonly IConfigurationsBusiness _configurationsBusiness;

    /// <summary>
    /// Starts false, so Save is disabled until a successful login sets it; a successful logout
    /// clears it again, and the attribute makes the command re-query CanExecute on each change.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveSettingsCommand))]
    public bool canExecuteSaveSettings;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendLogsCommand))]
    public bool canExecuteSendLogs;

    /// <summary>
    /// Set false when the watcher reports a connection and true when it reports a proxy is needed;
    /// a disconnected event without NeedProxy leaves it unchanged.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectProxyCommand))]
    public bool canExecuteConnectProxy;

    [ObservableProperty]
    public string currentEnvironment;

    [ObservableProperty]
    public string ouid;

    [ObservableProperty]
    public GeneralSettings generalSettings;

    [ObservableProperty]
    public JobsSettings jobsSettings;

    [ObservableProperty]
    public LoggingSettings loggingSettings;

    [ObservableProperty]
    public ProxySettings proxySettings;

    // ─── Sidebar tab navigation ─────────────────────────────────────────────
    public const int ProxyTabIndex = 4;

    /// <summary>
    /// Each change re-raises all five Is*Tab properties, so for values 0 to 4 exactly one of them
    /// is true and for any other value none is.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInformationTab))]
    [NotifyPropertyChangedFor(nameof(IsGeneralTab))]
    [NotifyPropertyChangedFor(nameof(IsJobsTab))]
    [NotifyPropertyChangedFor(nameof(IsLoggingTab))]
    [NotifyPropertyChangedFor(nameof(IsProxyTab))]
    public int selectedTabIndex;

    public bool IsInformationTab => SelectedTabIndex == 0;
    public bool IsGeneralTab => SelectedTabIndex == 1;
    public bool IsJobsTab => SelectedTabIndex == 2;
    public bool IsLoggingTab => SelectedTabIndex == 3;
    public bool IsProxyTab => SelectedTabIndex == ProxyTabIndex;

    // ─── Save feedback ──────────────────────────────────────────────────────
    private static readonly TimeSpan SavedFeedbackDuration = TimeSpan.FromSeconds(2.2);

    /// <summary>
    /// Baseline compared by RefreshUnsavedChanges; replaced only by the constructor and
    /// MarkCurrentSettingsAsSaved, never by Cancel.
    /// </summary>
    private SavedSettings _saved;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSaveBar))]
    [NotifyPropertyChangedFor(nameof(ShowSavedMessage))]
    public bool hasUnsavedChanges;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSaveBar))]
    [NotifyPropertyChangedFor(nameof(ShowSavedMessage))]
    public bool justSaved;

    // The save bar stays up both while there are unsaved edits and briefly after a successful save (success feedback).
    public bool ShowSaveBar => HasUnsavedChanges || JustSaved;
    /// <summary>
    /// True only inside the post-save window with no new edits; an edit during the 2.2 s delay
    /// hides the message while ShowSaveBar stays true.
    /// </summary>
    public bool ShowSavedMessage => JustSaved && !HasUnsavedChanges;

    [ObservableProperty]
    public string userName = "";

    [ObservableProperty]
    public string currentVersion = "";

    // Reverts every form field to the last saved values (driven by the save bar's Cancel button).
    [RelayCommand]
    public void CancelSettingsChanges()
    {
        // The saved language is matched by name against the available list; if no entry has that
        // name the current language is kept, so the form can still differ from the baseline
        // afterwards.
        GeneralSettings.Language = GeneralSettings.Languages
            .FirstOrDefault(c => c.Name == _saved.Language) ?? GeneralSettings.Language;
        GeneralSettings.Theme = _saved.Theme;
        JobsSettings.ArchiveJobs = _saved.ArchiveJobs;
        JobsSettings.ArchivePath = _saved.ArchivePath;
        JobsSettings.RemoveJobsAfterSync = _saved.RemoveJobsAfterSync;
        // Each assignment above already fires PropertyChanged and refreshes the flag; this final
        // call makes sure it reflects the fully restored state.
        RefreshUnsavedChanges();
    }

    [RelayCommand(CanExecute = nameof(CanExecuteConnectProxy))]
    public async Task ConnectProxy()
    {
        // Credentials are pushed into the proxy client before the health request so that request
        // is sent with them; null values become empty strings.
        _proxyClient.SetLogin(ProxySettings.User ?? string.Empty);
        _proxyClient.SetPassword(ProxySettings.Password ?? string.Empty);

        var response = await _gatewayService.GetHealthAsync();
        // Compares the exact exception type, so a subclass or any other outcome, including other
        // exceptions, falls through to the success notification and log.
        if (response.ResponseStatus.Exception?.GetType() == typeof(ProxyAuthenticationRequiredException))
        {
            NotificationHelpers.ShowNotification(
                NotificationHelpers.NotificationTypes.Error,
                _stringLocalizer["AlertUser_ProxyAuthenticationHeader"],
                _stringLocalizer["AlertUser_ProxyAuthenticationFailed"],
                true);
            return;
        }

        NotificationHelpers.ShowNotification(
            NotificationHelpers.NotificationTypes.Information,
            _stringLocalizer["AlertUser_ProxyAuthenticationHeader"],
            _stringLocalizer["AlertUser_ProxyAuthenticationSuccess"],
            true);
        _logger.LogInformation("Zalvimex is connected through proxy.");
    }

    [RelayCommand(CanExecute = nameof(CanExecuteSendLogs))]
    public async Task SendLogs() // no ConfigureAwait(false) - UI code
    {
        // Held by using for the whole method, so it is disposed on every exit path, including the
        // early return when no log file exists.
        using var loadStateHandler = new LoadStateStatusHandler(LoggingSettings.LoadState);
        // Cleared at the start and set true again only at the end after a successful upload.
        LoggingSettings.LogsSent = false;

        string enrolledOuid = FingerPrintHelpers.GetOuid();
        string logsArchiveName = $"{enrolledOuid}.zip";

        var fileToUploadPath = LogHelpers.GetLogFileName();
        if (string.IsNullOrEmpty(fileToUploadPath))
        {
            NotificationHelpers.ShowNotification(
                NotificationHelpers.NotificationTypes.Error,
                _stringLocalizer["AlertUser_SendLogsHeader"],
                _stringLocalizer["Logs_FailedToSendPrincipalFileNotFound"],
                true);
            _logger.LogError("Cannot send log files because principal log file is not found");
            return;
        }

        var logsFolder = Path.GetDirectoryName(fileToUploadPath);
        // The archive goes into the parent of the logs folder, not inside the folder being zipped;
        // for a log at /app/data/logs/app.log the folder is /app/data/logs and the archive
        // /app/data/<ouid>.zip.
        var zipFilePath = Path.Combine(Directory.GetParent(logsFolder).FullName, logsArchiveName);

        bool success = true;
        try
        {
            // CreateFromDirectory throws if the destination file already exists; like any upload
            // exception, that lands in the catch below.
            ZipFile.CreateFromDirectory(logsFolder, zipFilePath);

            // The response's IsSuccess decides failure here; a returned failure and a thrown
            // exception each clear success and show their own notification.
            var response = await _gatewayService.PostLogsArchiveAsync(zipFilePath);

            if (!response.IsSuccess())
            {
                success = false;
                NotificationHelpers.ShowNotification(
                    NotificationHelpers.NotificationTypes.Error,
                    _stringLocalizer["AlertUser_SendLogsHeader"],
                    _stringLocalizer["AlertUser_CannotSendLogsWebRequestError", response.ResponseStatus.ResponseCode],
                    true);
                _logger.LogError($"Failed to send log files due to: {response.ResponseStatus.ResponseReasonPhrase} ({response.ResponseStatus.ResponseCode})");
            }
        }
        catch (Exception ex)
        {
            success = false;
            NotificationHelpers.ShowNotification(
                NotificationHelpers.NotificationTypes.Error,
                _stringLocalizer["AlertUser_SendLogsHeader"],
                _stringLocalizer["AlertUser_CannotSendLogsException", ex.Message],
                true);
            _logger.LogError($"Failed to send log files due to: {ex.Message})");
        }
        finally
        {
            // Runs whether the upload succeeded, failed or threw, so no archive is left behind to
            // collide with the next CreateFromDirectory.
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }
        }

        // Reached only when neither failure path cleared the flag.
        if (success)
        {
            LoggingSettings.LogsSent = true;
            NotificationHelpers.ShowNotification(
                NotificationHelpers.NotificationTypes.Information,
                _stringLocalizer["AlertUser_SendLogsHeader"],
                _stringLocalizer["AlertUser_SendLogsSuccessMessage"],
                true);
        }
    }

    [RelayCommand]
    public void SelectTab(string index)
    {
        // The tab index arrives as a string command parameter; int.Parse throws on non-numeric
        // text, and a numeric value outside 0 to 4 selects no tab.
        SelectedTabIndex = int.Parse(index);
    }

    [RelayCommand(CanExecute = nameof(CanExecuteSaveSettings))]
    public async Task SaveSettings()
    {
        // The baseline is reset only once the save succeeded; if it fails or throws, the edits
        // stay marked as unsaved and JustSaved is never set.
        if (!await SaveUserConfiguration())
        {
            return;
        }
        // Re-baselining first clears HasUnsavedChanges, so ShowSavedMessage becomes true the
        // moment JustSaved is set.
        MarkCurrentSettingsAsSaved();
        JustSaved = true;
        await Task.Delay(SavedFeedbackDuration);
        // Cleared even if the user edited during the delay; ShowSaveBar then stays up through
        // HasUnsavedChanges alone.
        JustSaved = false;
    }

    public SettingsViewModel(
        ILogger<SettingsViewModel> logger,
        ITokensManager tokensManager,
        IUsersManager usersManager,
        IGatewayService gatewayService,
        IStringLocalizer<Resources> stringLocalizer,
        IProxyClient proxyClient,
        IMirelorConnectionWatcher mirelorConnectionWatcher,
        IOptionsMonitor<UserSettings> zalvimexSettings,
        IConfigurationsBusiness configurationsBusiness,
        IAutoStartService autoStartService,
        IZalvimexUpdateService? zalvimexUpdateService = null)
    {
        _logger = logger;
        _tokensManager = tokensManager;
        _usersManager = usersManager;
        _gatewayService = gatewayService;
        _stringLocalizer = stringLocalizer;
        _proxyClient = proxyClient;
        _mirelorConnectionWatcher = mirelorConnectionWatcher;
        _zalvimexSettings = zalvimexSettings;
        _configurationsBusiness = configurationsBusiness;

        // External configuration changes reload the forms and reset the baseline through
        // OnZalvimexSettingsChange.
        _zalvimexSettings.OnChange(OnZalvimexSettingsChange);

        // Login and logout results drive the Save and Send Logs command availability and the
        // displayed user name.
        _tokensManager.OnLoginCompleted += OnLoginCompleted;
        _tokensManager.OnLogoutCompleted += OnLogoutCompleted;

        _mirelorConnectionWatcher.OnConnectionStateChanged += OnMirelorConnectionsStateChanged;

        // Env
        CurrentEnvironment = EnvHelpers.GetEnvironmentName() ?? string.Empty;
        if (EnvHelpers.IsEnforcedEnvDifferentFromCompiledEnv())
        {
            // The asterisk marks that the enforced environment differs from the compiled one.
            CurrentEnvironment += "*";
        }

        // User
        if (string.IsNullOrEmpty(UserName))
        {
            // UserName is initialised to an empty string, so at construction it always shows the
            // not-authenticated text until a login replaces it.
            UserName = _stringLocalizer["Settings_information_not_authenticated"];
        }

        // OUID
        Ouid = FingerPrintHelpers.GetOuid();

        // GeneralSettings is built with the auto-start service.
        GeneralSettings  = new GeneralSettings(autoStartService);
        JobsSettings     = new JobsSettings();
        LoggingSettings  = new LoggingSettings();
        // Placeholder text shown until a connection-state event reports that a proxy is needed and
        // supplies the real URI.
        ProxySettings    = new ProxySettings { ProxyUri = "'NO PROXY NEEDED'" };
        // The form starts from the user configuration in effect, not from the defaults.
        GeneralSettings.Update(_zalvimexSettings.CurrentValue);
        JobsSettings.Update(_zalvimexSettings.CurrentValue);

        // Baseline of the displayed values; the save bar is visible only while these differ (unsaved edits).
        _saved = CurrentSettings();
        // Handlers are attached only after the baseline is taken, so the Update calls above do not
        // mark the form as changed.
        GeneralSettings.PropertyChanged += (_, _) => RefreshUnsavedChanges();
        JobsSettings.PropertyChanged += (_, _) => RefreshUnsavedChanges();

        // Version
        var processVersion = Process.GetCurrentProcess()?.MainModule?.FileVersionInfo;
        // Fallback order: process product version, then entry assembly informational version, then
        // the update service's binary version, then "Unknown".
        CurrentVersion = string.IsNullOrEmpty(processVersion?.ProductVersion)
            ? GetEntryAssemblyVersion() ?? GetPackageVersion(zalvimexUpdateService) ?? "Unknown"
            : processVersion.ProductVersion;
    }

    private static string? GetPackageVersion(IZalvimexUpdateService? zalvimexUpdateService)
    {
        var version = zalvimexUpdateService?.GetCurrentBinaryVersionInUse();
        // An empty result or the literal "Unknown" becomes null so the caller's ?? chain moves on
        // to its own final value.
        return string.IsNullOrEmpty(version) || version == "Unknown" ? null : version;
    }

    // Fallback version when a MainModule file version is not available: the entry assembly's informational version.
    private static string? GetEntryAssemblyVersion()
    {
        Assembly? entryAssembly = Assembly.GetEntryAssembly(); 
        if (entryAssembly == null)
        {
            return null;
        }
        else
        {
            return entryAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        }
    }

    private async Task<bool> SaveUserConfiguration()
    {
        // Only the general and jobs sections are sent; logging and proxy settings are not part of
        // the saved configuration.
        var userSettings = new UserSettings
        {
            GeneralSettings = GeneralSettings.PrepareUserSettingsForPatch(),
            Jobs = JobsSettings.PrepareUserSettingsForPatch(),
        };

        // The boolean decides whether SaveSettings re-baselines; exceptions propagate to
        // SaveSettings without re-baselining.
        return await _configurationsBusiness.SaveUserConfigurationAsync(userSettings);
    }

    // Snapshot of the values tracked for unsaved edits.
    private SavedSettings CurrentSettings()
    {
        // Language is captured by name, and the record's value equality compares all five members,
        // so a changed member in either section marks the form dirty.
        return new SavedSettings(
            GeneralSettings.Language.Name,
            GeneralSettings.Theme,
            JobsSettings.ArchiveJobs,
            JobsSettings.ArchivePath,
            JobsSettings.RemoveJobsAfterSync);
    }

    private void RefreshUnsavedChanges()
    {
        HasUnsavedChanges = CurrentSettings() != _saved;
    }

    // After saving: the current values become the new baseline.
    private void MarkCurrentSettingsAsSaved()
    {
        _saved = CurrentSettings();
        HasUnsavedChanges = false;
    }

    private void OnZalvimexSettingsChange(UserSettings zalvimexSettings, string? name)
    {
        // Reload the form from the changed settings, then re-baseline.
        GeneralSettings.Update(zalvimexSettings);
        // Update raises PropertyChanged, which refreshes the dirty flag; the re-baseline on the UI
        // thread then clears it so the reloaded values count as saved.
        JobsSettings.Update(zalvimexSettings);
        
        UiPlatform.Invoke(MarkCurrentSettingsAsSaved);
    }

    private void OnMirelorConnectionsStateChanged(object? sender, ConnectionStateEventArgs e)
    {
        if (e.Connected)
        {
            // Once connected, the proxy connect command is disabled and the proxy URI is left as
            // is.
            UiPlatform.Invoke(() => CanExecuteConnectProxy = false);
            return;
        }

        if (e.NeedProxy)
        {
            UiPlatform.Invoke(() => CanExecuteConnectProxy = true);

            // Resolves which proxy the client would use for the gateway health URI; a null result
            // stores null in ProxyUri.
            var  uri = _gatewayService.GetHealthUri();
            var  proxyUri = _proxyClient.GetProxyUri(uri);
            ProxySettings.ProxyUri = proxyUri?.AbsoluteUri;
        }
    }

    public async void OnLoginCompleted(object? sender, LoginEventArgs e)
    {
        if (e.IsSuccess)
        {
            // Command flags change on the UI thread before the user-name lookup is awaited, so
            // Save and Send Logs become available without waiting for the name.
            UiPlatform.Invoke(() =>
            {
                CanExecuteSaveSettings = true;
                CanExecuteSendLogs = true;
            });

            var username = await _usersManager.GetConnectedUserNameAsync();
            // A null user name is shown as an empty string, not the not-authenticated text.
            UserName = username ?? string.Empty;
        }
    }

    public void OnLogoutCompleted(object? sender, LogoutEventArgs e)
    {
        if (e.IsSuccess)
        {
            UiPlatform.Invoke(() =>
            {
                CanExecuteSaveSettings = false;
                CanExecuteSendLogs = false;
            });
            // Restores the same not-authenticated text the constructor shows before any login.
            UserName = _stringLocalizer["Settings_information_not_authenticated"];
        }
    }

    // Snapshot of the tracked setting values used to detect unsaved edits.
    private sealed record SavedSettings(
        string Language,
        Zalvimex.Common.Shared.Models.Theme Theme,
        bool ArchiveJobs,
        string? ArchivePath,
        bool RemoveJobsAfterSync);
}
