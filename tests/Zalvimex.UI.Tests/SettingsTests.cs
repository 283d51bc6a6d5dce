/*
 * Exercises each tab of the settings overlay of the running desktop program in a headless Avalonia
 * session. Each test first waits for the main view model to show a screen. OpenSettings then runs
 * the tray's settings command, selects a tab by its index string and hosts the SettingsView in a
 * new window, and Close closes both the overlay and that window. Changes to shared state such as
 * language, toggles, display mode, local overrides or login are put back in finally, and tests
 * that need the server sign in through LogInAsync.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Common;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Cultures;
using Zalvimex.Logging.Helpers;
using Zalvimex.Services.Services;
using Zalvimex.Tests.Shared;
using Zalvimex.ViewModels;
using Zalvimex.ViewModels.UserControls;
using Zalvimex.Views;
using Zalvimex.Views.UserControls.Settings;

namespace Zalvimex.UI.Tests;

/// <summary>
/// The settings overlay as the tray's Settings item opens it, one test per tab.
/// </summary>
public class SettingsTests
{
    /// <summary>
    /// The application's container, so the view models resolved here are the instances its views
    /// and tray use.
    /// </summary>
    private static IServiceProvider Services => ((App)Application.Current!).Services;

    [AvaloniaFact]
    public async Task Information_tab_shows_environment_installation_id_and_version_and_marks_an_enforced_environment()
    {
        // Waits for the program's start before any of its services are used.
        await Until(() => Application.Current is App { Services: not null } app && app.Services.GetService<MainWindowViewModel>() is { CurrentViewModel: not null });
        var (window, view) = await OpenSettings("0");

        // Read before the overlay closes. The first three values are checked against the
        // environment, the installation id and the not-signed-in text, and the fourth only for
        // being non-empty.
        var values = view.GetVisualDescendants().OfType<InformationSettingsView>().Single()
            .GetVisualDescendants().OfType<SelectableTextBlock>().Select(t => t.Text).ToList();
        var overrides = ZalvimexPlatform.LocalOverrides;
        // Swaps the process-wide overrides for a folder that enforces an environment; a
        // SettingsViewModel created now marks that environment with an asterisk.
        ZalvimexPlatform.LocalOverrides = new FileLocalOverrides(Folder("""{"EnforcedEnvironment":"staging"}"""));
        try
        {
            Assert.Equal("staging*", ActivatorUtilities.CreateInstance<SettingsViewModel>(Services).CurrentEnvironment);
        }
        finally
        {
            // Restored in finally, before the asserts that follow, so a failure cannot leave the
            // enforced environment for later tests.
            ZalvimexPlatform.LocalOverrides = overrides;
            Close(window);
        }

        // Without overrides the test program runs in the local environment and is not signed in.
        Assert.Equal(["local", FingerPrintHelpers.GetOuid(), Localizer.Instance["Settings_information_not_authenticated"]], values.Take(3));
        Assert.False(string.IsNullOrEmpty(values[3]));
    }

    [AvaloniaFact]
    public async Task General_tab_applies_the_language_at_once_and_sets_autostart_notifications_and_display()
    {
        await Until(() => Application.Current is App { Services: not null } app && app.Services.GetService<MainWindowViewModel>() is { CurrentViewModel: not null });
        var (window, view) = await OpenSettings("1");
        var general = view.GetVisualDescendants().OfType<GeneralSettingsView>().Single();
        var language = general.GetVisualDescendants().OfType<ComboBox>().Single();
        var toggles = general.GetVisualDescendants().OfType<ToggleSwitch>().ToList();
        var settings = Services.GetRequiredService<SettingsViewModel>();
        // Kept so that finally can restore the display mode; the language and the toggles are put
        // back through the controls themselves.
        var display = settings.GeneralSettings.Display.Mode;
        try
        {
            language.SelectedItem = settings.GeneralSettings.Languages.Single(c => c.Name == "es-ES");
            // By position, the first toggle drives autostart and the second notifications: the
            // asserts find --autostart in the file named by ZALVIMEX_REGISTRY_FILE and
            // notifications disabled.
            toggles[0].IsChecked = true;
            toggles[1].IsChecked = false;
            // The last button applies. Its command is run directly and the queue is pumped so the
            // language switch completes before the asserts.
            general.GetVisualDescendants().OfType<Button>().Last().Command!.Execute(null);
            Dispatcher.UIThread.RunJobs();

            // The tray entry is already translated without reopening anything.
            Assert.Equal("Configuración", Localizer.Instance.Entry("ContextMenu_Settings").Value);
            // The open view picks up the language too, with its jobs tab label changing.
            await Until(() => view.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Trabajos"));
            Assert.Contains("--autostart", File.ReadAllText(Environment.GetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE")!));
            Assert.False(LocalPreferences.Current.NotificationsEnabled);
            Assert.Equal(DevicesDisplayMode.Cards, LocalPreferences.Current.ChosenDevicesDisplayMode);
        }
        finally
        {
            // The controls are put back to English, autostart off and notifications on; the checks
            // after finally confirm the language and the removed flag.
            language.SelectedItem = settings.GeneralSettings.Languages.Single(c => c.Name == "en-US");
            toggles[0].IsChecked = false;
            toggles[1].IsChecked = true;
            settings.GeneralSettings.Display.Mode = display;
            Close(window);
        }

        Assert.Equal("Settings", Localizer.Instance.Entry("ContextMenu_Settings").Value);
        Assert.DoesNotContain("--autostart", File.ReadAllText(Environment.GetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE")!));
    }

    [AvaloniaFact]
    public async Task Jobs_tab_edits_show_the_save_bar_and_cancel_reverts_them()
    {
        await Until(() => Application.Current is App { Services: not null } app && app.Services.GetService<MainWindowViewModel>() is { CurrentViewModel: not null });
        var (window, view) = await OpenSettings("2");
        var settings = Services.GetRequiredService<SettingsViewModel>();
        var jobs = view.GetVisualDescendants().OfType<JobsSettingsView>().Single();
        // Kept to confirm that cancel restores it.
        var path = settings.JobsSettings.ArchivePath;

        // Turns on every toggle of the jobs tab; the patch shows that archiving and deleting are
        // among them.
        foreach (var toggle in jobs.GetVisualDescendants().OfType<ToggleSwitch>())
            toggle.IsChecked = true;
        jobs.GetVisualDescendants().OfType<TextBox>().Single().Text = "/archive/jobs";
        // Pumps the dispatcher so the edited text and toggles reach the view model before the
        // patch is prepared.
        Dispatcher.UIThread.RunJobs();
        // The patch and the save-bar state are captured before cancel, because cancel reverts the
        // same view model they read from.
        var patch = settings.JobsSettings.PrepareUserSettingsForPatch();
        var shownWhileEdited = settings.ShowSaveBar;
        settings.CancelSettingsChangesCommand.Execute(null);
        Close(window);

        Assert.True(shownWhileEdited);
        Assert.True(patch.ArchiveJobs && patch.DeleteJobs);
        // Archive paths are keyed by platform, so the edited path is stored under the current one.
        Assert.Equal("/archive/jobs", patch.JobsArchivePaths[Common.Shared.Configuration.JobsSettings.CurrentPlatform]);
        Assert.False(settings.ShowSaveBar);
        Assert.Equal(path, settings.JobsSettings.ArchivePath);
    }

    [AvaloniaFact]
    public async Task Save_sends_the_configuration_and_the_server_one_is_loaded_at_the_next_login()
    {
        await Until(() => Application.Current is App { Services: not null } app && app.Services.GetService<MainWindowViewModel>() is { CurrentViewModel: not null });
        var settings = Services.GetRequiredService<SettingsViewModel>();
        // The server keeps a configuration file per user in its data folder, and the program
        // writes a local copy; finally deletes both.
        var server = Path.Combine(TestApplication.Server.DataDirectory, "users", TestApplication.Server.User, "configuration.json");
        var local = Path.Combine(ZalvimexPlatform.Paths.ConfigDirectory, "appsettings.user.json");
        await LogInAsync();
        try
        {
            Assert.Equal(TestApplication.Server.User, settings.UserName);
            settings.JobsSettings.ArchiveJobs = true;
            settings.JobsSettings.ArchivePath = "/archive/saved";
            // Saving must write the path into both the server copy and the local copy.
            await settings.SaveSettingsCommand.ExecuteAsync(null);

            Assert.Contains("/archive/saved", File.ReadAllText(server));
            Assert.Contains("/archive/saved", File.ReadAllText(local));

            await Services.GetRequiredService<ITokensManager>().LogoutAsync();
            // Edited while logged out, so the next login has to bring the server's value back into
            // the settings.
            File.WriteAllText(server, File.ReadAllText(server).Replace("/archive/saved", "/archive/from-server"));
            await LogInAsync();
            // Polled rather than asserted at once, since the configuration arrives after the login
            // call returns.
            await Until(() => settings.JobsSettings.ArchivePath == "/archive/from-server");
        }
        finally
        {
            await Services.GetRequiredService<ITokensManager>().LogoutAsync();
            File.Delete(server);
            File.Delete(local);
            // With both files gone and the user logged out, archiving must return to off before
            // the next test.
            await Until(() => !settings.JobsSettings.ArchiveJobs);
        }
    }

    [AvaloniaFact]
    public async Task Logging_tab_debug_switch_shows_the_banner_and_send_logs_posts_the_archive()
    {
        await Until(() => Application.Current is App { Services: not null } app && app.Services.GetService<MainWindowViewModel>() is { CurrentViewModel: not null });
        var (window, view) = await OpenSettings("3");
        var settings = Services.GetRequiredService<SettingsViewModel>();
        // The in-window notifications, where the debug banner has the name log_debug.
        var banners = Services.GetRequiredService<InWindowNotificationViewModel>().Notifications;
        var debug = view.GetVisualDescendants().OfType<LoggingSettingsView>().Single().GetVisualDescendants().OfType<ToggleSwitch>().Single();
        // Sending logs needs a signed-in user; LogInAsync waits until the send command can run.
        await LogInAsync();
        try
        {
            // Checking the switch makes the root logger debug at once and adds the banner, and
            // unchecking it removes the banner.
            debug.IsChecked = true;
            Assert.True(LogHelpers.IsRootDebug());
            Assert.Contains(banners, n => n.Name == "log_debug");
            debug.IsChecked = false;
            Assert.DoesNotContain(banners, n => n.Name == "log_debug");

            await settings.SendLogsCommand.ExecuteAsync(null);
            Assert.True(settings.LoggingSettings.LogsSent);
            // The server stores the uploaded archive under the installation id.
            Assert.True(File.Exists(Path.Combine(TestApplication.Server.DataDirectory, "logs", FingerPrintHelpers.GetOuid() + ".zip")));
        }
        finally
        {
            await Services.GetRequiredService<ITokensManager>().LogoutAsync();
            Close(window);
        }
    }

    [AvaloniaFact]
    public async Task Proxy_tab_connects_through_a_proxy_asking_for_credentials()
    {
        await Until(() => Application.Current is App { Services: not null } app && app.Services.GetService<MainWindowViewModel>() is { CurrentViewModel: not null });
        using var proxy = new CredentialsProxy("bob:secret");
        // The proxy client is built outside the container with overrides that force the proxy's
        // address. The gateway, the watcher and the view model are built around it, so only this
        // test goes through the proxy.
        var proxyClient = new ProxyClient(NullLogger<ProxyClient>.Instance, new FileLocalOverrides(Folder($$"""{"EnforceProxyURL":"{{proxy.Url}}"}""")));
        var gateway = ActivatorUtilities.CreateInstance<GatewayService>(Services, proxyClient);
        var watcher = new MirelorConnectionWatcher(NullLogger<MirelorConnectionWatcher>.Instance, gateway);
        var settings = ActivatorUtilities.CreateInstance<SettingsViewModel>(Services, proxyClient, gateway, watcher);
        var view = new ProxySettingsView { DataContext = settings };
        var window = new Window { Content = view };
        window.Show();
        var toasts = Environment.GetEnvironmentVariable("ZALVIMEX_TOASTS_FILE")!;

        // The watcher runs until the view model allows connecting, then is stopped before the
        // credentials are entered.
        watcher.Start();
        await Until(() => settings.CanExecuteConnectProxy);
        watcher.Stop();
        // Found by name; setting Text and pumping the dispatcher passes the credentials through
        // the bindings.
        view.FindControl<TextBox>("ProxyUser")!.Text = "bob";
        view.FindControl<TextBox>("ProxyPassword")!.Text = "wrong";
        Dispatcher.UIThread.RunJobs();
        await settings.ConnectProxyCommand.ExecuteAsync(null);
        // The toasts written so far; only the lines after these are searched for the success
        // message.
        var refused = File.ReadAllLines(toasts);
        view.FindControl<TextBox>("ProxyPassword")!.Text = "secret";
        Dispatcher.UIThread.RunJobs();
        await settings.ConnectProxyCommand.ExecuteAsync(null);
        Close(window);

        // The enforced address comes back with a trailing slash, as Uri prints an address that has
        // no path.
        Assert.Equal(proxy.Url + "/", settings.ProxySettings.ProxyUri);
        Assert.Contains("Unable to authenticate to proxy.", refused.Last());
        // On failure the message lists the toasts from the last refusal onward.
        Assert.True(File.ReadAllLines(toasts).Skip(refused.Length).Any(t => t.Contains("Proxy authentication successful")), string.Join("\n", File.ReadAllLines(toasts).Skip(refused.Length - 1)));
    }

    /// <summary>
    /// The tray's Settings item on the given tab, shown in the program's main window.
    /// </summary>
    private static async Task<(Window, SettingsView)> OpenSettings(string tab)
    {
        // The tray command places a SettingsViewModel as the main view model's overlay, which the
        // next line asserts.
        Services.GetRequiredService<NotifyIconViewModel>().ShowSettingsCommand.Execute(null);
        var settings = Assert.IsType<SettingsViewModel>(Services.GetRequiredService<MainWindowViewModel>().OverlayViewModel);
        // Tabs are chosen by index string; the tests use 0 for information, 1 general, 2 jobs and
        // 3 logging.
        settings.SelectTabCommand.Execute(tab);
        var window = new Window { Width = 1000, Height = 700, Content = new SettingsView { DataContext = settings } };
        window.Show();
        // Waits until the view is in the window's visual tree before returning it.
        await Until(() => window.GetVisualDescendants().OfType<SettingsView>().Any());
        return (window, window.GetVisualDescendants().OfType<SettingsView>().Single());
    }

    private static void Close(Window window)
    {
        // Clears the overlay as well, so the next OpenSettings starts with none.
        Services.GetRequiredService<MainWindowViewModel>().CloseOverlay();
        window.Close();
    }

    /// <summary>
    /// Signs in through the stand-in browser (stubs/bin/xdg-open) and waits until the settings know it.
    /// </summary>
    private static async Task LogInAsync()
    {
        var bin = Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin");
        // Prepends the stub folder once, using the platform path separator, so the login's browser
        // launch reaches it.
        if (!Environment.GetEnvironmentVariable("PATH")!.StartsWith(bin))
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Assert.True(await Services.GetRequiredService<ITokensManager>().LoginAsync());
        // Login counts as finished once the send-logs command can run.
        await Until(() => Services.GetRequiredService<SettingsViewModel>().CanExecuteSendLogs);
    }

    /// <summary>
    /// Writes the given JSON as the overrides file of a new temporary folder, which
    /// FileLocalOverrides then reads.
    /// </summary>
    private static string Folder(string overrides)
    {
        var folder = Directory.CreateTempSubdirectory("zalvimex-overrides").FullName;
        File.WriteAllText(Path.Combine(folder, FileLocalOverrides.FileName), overrides);
        return folder;
    }

    /// <summary>
    /// Uses the same polling and dispatcher pumping as the devices tests, with one timeout message
    /// for every settings wait.
    /// </summary>
    private static Task Until(Func<bool> condition) => DevicesScreenTests.WaitAsync(condition, "the settings");
}
