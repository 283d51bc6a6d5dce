/*
 * Drives the program's tray commands and notification paths through the running App's services
 * while a MainWindow is shown. Each test first waits for the start to reach a view and shows a
 * window on the MainWindowViewModel. It then acts through the services and polls the visual tree
 * with DevicesScreenTests.WaitAsync. One test signs in with the tray's LoginCommand, ends the
 * session from a pool thread, and checks that the login screen returns and the tray commands swap.
 * The other makes the server warn about a version, runs the compatibility check, closes the banner
 * and counts the new toast lines for that version.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Tests.Shared;
using Zalvimex.ViewModels;
using Zalvimex.ViewModels.UserControls;
using Zalvimex.Views;

namespace Zalvimex.UI.Tests;

[CollectionDefinition(nameof(TrayAndNotificationsTests), DisableParallelization = true)]
public sealed class TrayAndNotificationsCollection;

/// <summary>
/// The tray's commands (the tray itself needs a StatusNotifier host, which these machines lack),
/// the session they follow, and the notifications the program raises.
/// </summary>
[Collection(nameof(TrayAndNotificationsTests))]
public sealed class TrayAndNotificationsTests
{
    /// <summary>
    /// Resolves from the running App; Services must already be set, which ShowMainWindowAsync waits
    /// for first.
    /// </summary>
    private static T Get<T>() where T : notnull => ((App)Application.Current!).Services.GetRequiredService<T>();

    private static Task Until(Func<bool> condition, string what) => DevicesScreenTests.WaitAsync(condition, what);

    private static async Task<MainWindow> ShowMainWindowAsync()
    {
        await Until(() => ((App)Application.Current!).Services?.GetService<MainWindowViewModel>() is { CurrentViewModel: not null }, "the program's start");
        var window = new MainWindow { DataContext = Get<MainWindowViewModel>() };
        window.Show();
        return window;
    }

    [AvaloniaFact]
    public async Task Tray_login_shows_the_devices_screen_and_a_session_ended_off_the_UI_thread_returns_to_login()
    {
        // Puts stubs/bin at the front of PATH so the sign-in's browser launch finds the
        // repository's programs first; the StartsWith check keeps it from being added again by a
        // later run in the same process.
        var browser = Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin");
        if (Environment.GetEnvironmentVariable("PATH")?.StartsWith(browser) != true)
            Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));
        var window = await ShowMainWindowAsync();
        var tray = Get<NotifyIconViewModel>();
        try
        {
            await tray.LoginCommand.ExecuteAsync(null);
            await Until(() => window.GetVisualDescendants().OfType<ConnectedDevicesView>().Any(), "the devices screen");
            // While signed in, only LogoutCommand can run; the pair flips back once the session
            // ends.
            Assert.False(tray.LoginCommand.CanExecute(null));
            Assert.True(tray.LogoutCommand.CanExecute(null));

            // An expired or refused session is reported from the thread that asked for a token.
            var ended = Task.Run(() => Get<ITokensManager>().LogoutAsync());
            // A true result from LogoutAsync means the session ended; the login screen must then
            // appear even though the end came from a thread other than the UI thread.
            await Until(() => ended.IsCompleted, "the session's end");
            Assert.True(await ended);
            await Until(() => window.GetVisualDescendants().OfType<LoginView>().Any(), "the login screen");
            Assert.True(tray.LoginCommand.CanExecute(null));
            Assert.False(tray.LogoutCommand.CanExecute(null));
        }
        finally
        {
            window.Close();
        }
    }

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Compatibility_warning_shows_a_closable_banner_and_a_toast_only_when_notifications_are_on(bool enabled)
    {
        var window = await ShowMainWindowAsync();
        var server = TestApplication.Server;
        var toasts = Environment.GetEnvironmentVariable("ZALVIMEX_TOASTS_FILE")!;
        // Counts the toast lines already written so that only this run's lines are checked; zero
        // when no toast has been written yet.
        var before = File.Exists(toasts) ? File.ReadAllLines(toasts).Length : 0;
        // The preference is process-wide, so its value is kept here and put back in finally.
        var notificationsEnabled = LocalPreferences.Current.NotificationsEnabled;
        LocalPreferences.Current.NotificationsEnabled = enabled;
        try
        {
            // Tells the server to answer version 0.8.0 with a Warning; CheckCompatibility is then
            // asked about that same version.
            await server.OperatorAsync(HttpMethod.Put, "/operator/compatibility", """[{"Action":"Warning","Versions":["0.8.0"]}]""");
            await Get<IZalvimexBusiness>().CheckCompatibility(ZalvimexPlatform.SystemInformation.GetSystemDetails(), "0.8.0");

            var banners = Get<InWindowNotificationViewModel>().Notifications;
            await Until(() => window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text?.Contains("0.8.0") == true), "the warning banner");
            // The close button is the visible one bound to CloseNotificationCommand with the
            // compatibility_warning parameter; Single fails if there are none or several.
            var close = window.GetVisualDescendants().OfType<Button>()
                .Single(b => b.IsEffectivelyVisible && b.Command == Get<InWindowNotificationViewModel>().CloseNotificationCommand && (string?)b.CommandParameter == "compatibility_warning");
            close.Command!.Execute(close.CommandParameter);
            Assert.DoesNotContain(banners, n => n.Name == "compatibility_warning");

            var raised = (File.Exists(toasts) ? File.ReadAllLines(toasts) : []).Skip(before).Where(t => t.Contains("0.8.0"));
            Assert.Equal(enabled ? 1 : 0, raised.Count());
        }
        finally
        {
            LocalPreferences.Current.NotificationsEnabled = notificationsEnabled;
            // Empties the server's compatibility list so later tests get no warning.
            await server.OperatorAsync(HttpMethod.Put, "/operator/compatibility", "[]");
            window.Close();
        }
    }
}
