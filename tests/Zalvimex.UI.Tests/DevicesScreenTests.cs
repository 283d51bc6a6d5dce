/*
 * Drives the signed-in desktop program through its Avalonia views in a headless session, using
 * simulated devices placed in a temporary port folder that the program is pointed at through an
 * environment variable. SignInAsync waits for the program to start, logs in if needed, and shows a
 * new main window bound to the shared main view model. Each test then plugs devices, presses row
 * buttons through their commands, and polls with WaitAsync while pumping the UI dispatcher. Every
 * test signs out in finally, so the next one starts again from the login screen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Device;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Models.DeviceSettings;
using Zalvimex.Tests.Shared;
using Zalvimex.ViewModels;
using Zalvimex.Views;
using Zalvimex.Views.UserControls;

namespace Zalvimex.UI.Tests;

/// <summary>
/// The collection does not run alongside others, since its tests share the application instance,
/// the process environment and the port folder.
/// </summary>
[CollectionDefinition(nameof(DevicesScreenTests), DisableParallelization = true)]
public sealed class DevicesScreenCollection;

/// <summary>
/// The devices screen of the signed-in program, driven through its views, with simulated devices
/// plugged in the simulated-port folder the program watches.
/// </summary>
[Collection(nameof(DevicesScreenTests))]
public sealed class DevicesScreenTests
{
    /// <summary>
    /// One folder per test run, shared by every test: SignInAsync hands it to the program and Plug
    /// creates each simulated device in it.
    /// </summary>
    private static readonly string PortsFolder = Directory.CreateTempSubdirectory("zalvimex-ui-ports").FullName;

    /// <summary>
    /// Resolves from the running application's container, so the tests see the same instances the
    /// views are bound to.
    /// </summary>
    private static T Get<T>() where T : notnull => ((App)Application.Current!).Services!.GetRequiredService<T>();

    /// <summary>
    /// Polls every 50 ms for up to 60 seconds and runs queued dispatcher jobs on each pass, so
    /// bindings and posted work move forward while the test waits. On timeout the message names
    /// what was awaited.
    /// </summary>
    internal static async Task WaitAsync(Func<bool> condition, string what)
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException(what);
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
        // One more pump after the condition holds lets work queued by the last change run before
        // the caller asserts.
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Signs in through the stand-in browser and shows the main window on the devices screen.</summary>
    internal static async Task<(Window Window, MainWindowViewModel Main, ConnectedDevicesViewModel Devices)> SignInAsync()
    {
        var browser = Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin");
        // Puts the stub browser folder first on PATH so the login's browser launch reaches it; the
        // check keeps later sign-ins from prepending it again.
        if (Environment.GetEnvironmentVariable("PATH")?.StartsWith(browser) != true)
            Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS", PortsFolder);
        // Waits until the test application's program has services and its main view model shows a
        // screen.
        await WaitAsync(() => ((App)Application.Current!).Services?.GetService<MainWindowViewModel>() is { CurrentViewModel: not null }, "the program's start");
        var main = Get<MainWindowViewModel>();
        // Logs in only when no session exists, and a login that reports failure fails the test.
        if (!Get<ITokensManager>().IsAuthenticated())
            Assert.True(await Get<ITokensManager>().LoginAsync());
        await WaitAsync(() => main.CurrentViewModel is ConnectedDevicesViewModel, "the devices screen");

        // The new window shares the main view model, so its views render whatever state the
        // program is in.
        var window = new MainWindow { DataContext = main };
        window.Show();
        return (window, main, (ConnectedDevicesViewModel)main.CurrentViewModel!);
    }

    internal static async Task SignOutAsync(Window window)
    {
        window.Close();
        await Get<ITokensManager>().LogoutAsync();
        await WaitAsync(() => Get<MainWindowViewModel>().CurrentViewModel is LoginViewModel, "the login screen");
    }

    /// <summary>
    /// The folder is set first and the optional action runs after it, adjusting options such as the
    /// software version.
    /// </summary>
    internal static SimulatedDevice Plug(string serialNumber, Action<SimulatorOptions>? configure = null) =>
        new(serialNumber, o => { o.PortsFolder = PortsFolder; configure?.Invoke(o); });

    /// <summary>
    /// A device counts as synchronised once its series are fetched and its background task has
    /// stopped. While it is not yet listed the lookup gives null and the pattern does not match.
    /// </summary>
    internal static Task WaitSynchronisedAsync(ConnectedDevicesViewModel devices, string serialNumber) =>
        WaitAsync(() => devices.Devices.FirstOrDefault(d => d.SerialNumber == serialNumber) is { IsSeriesFetched: true, BackgroundTask.InProgress: false },
            serialNumber + " synchronised");

    /// <summary>The action buttons of a device's list row (update, calibration, settings, eject).</summary>
    private static List<Button> RowActions(Window window, string serialNumber) => window.GetVisualDescendants().OfType<ConnectedDevicesView>().Single()
        .GetVisualDescendants().OfType<DeviceActionButtons>().Single(b => b.DataContext is Models.Device { } d && d.SerialNumber == serialNumber)
        .GetLogicalDescendants().OfType<Button>().ToList();

    private static void Click(Button button)
    {
        // Goes through the command instead of a pointer event; asserting CanExecute first makes a
        // disabled button fail the test rather than be ignored.
        Assert.True(button.Command!.CanExecute(button.CommandParameter));
        button.Command.Execute(button.CommandParameter);
    }

    [AvaloniaFact]
    public async Task PluggedDeviceIsListedThenShownAsCardUntilUnplugged()
    {
        var (window, _, devices) = await SignInAsync();
        // Remembers the chosen display mode, which may be null, so that finally can restore it.
        var chosen = LocalPreferences.Current.ChosenDevicesDisplayMode;
        try
        {
            using (Plug("DS02UIL00000001"))
            {
                // Waits for the reported software version, not just the entry, so the device has
                // been read before the views are checked.
                await WaitAsync(() => devices.Devices.Any(d => d.SoftwareVersion == "SIM-1.0.0"), "the device listed with its versions");
                var view = window.GetVisualDescendants().OfType<ConnectedDevicesView>().Single();
                devices.Display.ShowSyntheticCommand.Execute(null);
                await WaitAsync(() => view.GetVisualDescendants().OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == "DS02UIL00000001"), "the list row");

                // The last button with the viewMode class switches to cards, and the choice is
                // saved in the local preferences, as the assert below shows.
                Click(view.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains("viewMode")).Last());
                await WaitAsync(() => view.GetVisualDescendants().OfType<DeviceCard>().Any(c => c.IsEffectivelyVisible), "the device card");
                Assert.Equal(DevicesDisplayMode.Cards, LocalPreferences.Current.ChosenDevicesDisplayMode);
            }

            // Disposing the simulated device at the end of the using block is what this wait
            // expects to remove it from the list.
            await WaitAsync(() => devices.Devices.Count == 0 && devices.IsConnectedDeviceListEmpty, "the device removed");

            // With no device only the no-device message fills the row, in either display mode.
            var shown = window.GetVisualDescendants().OfType<ConnectedDevicesView>().Single();
            // The mode is still Cards here, and with nothing connected the carousel is hidden.
            Assert.False(shown.GetVisualDescendants().OfType<DeviceCardsCarousel>().Single().IsVisible);
            devices.Display.ShowSyntheticCommand.Execute(null);
            // Runs the queued jobs so the switch away from cards is applied before visibility is
            // checked.
            Dispatcher.UIThread.RunJobs();
            Assert.False(shown.GetVisualDescendants().OfType<ItemsControl>().Single(i => i.Name == "connectedDevicesList").IsEffectivelyVisible);
            Assert.True(shown.GetVisualDescendants().OfType<Grid>().Single(g => g.Name == "noDeviceMessage").IsEffectivelyVisible);
        }
        finally
        {
            // Falls back to the default when no mode had been chosen before the test.
            devices.Display.Mode = chosen ?? LocalPreferences.DefaultDevicesDisplayMode;
            await SignOutAsync(window);
        }
    }

    [AvaloniaFact]
    public async Task ConfirmedUpdateFlashesTheDeviceAndRecordsIt()
    {
        // The package is published before sign-in, and the device below reports an older software
        // version, so an update is offered once it synchronises.
        await TestApplication.Server.PublishUpdateAsync("DS02UIU/DS2-/DSA_2.6.0.zip");

        var (window, main, devices) = await SignInAsync();
        try
        {
            using var device = Plug("DS02UIU00000001", o => o.SoftwareVersion = "DS2-2.5.3");
            await WaitSynchronisedAsync(devices, "DS02UIU00000001");
            Assert.True(devices.Devices.Single().IsUpdateAvailable);

            // The first row action is the update button, which asks for confirmation in an overlay
            // before flashing.
            Click(RowActions(window, "DS02UIU00000001")[0]);
            await WaitAsync(() => main.OverlayViewModel is ConfirmationViewModel, "the confirmation");
            ((ConfirmationViewModel)main.OverlayViewModel!).ConfirmCommand.Execute(null);

            // The history file on the server appears once the update result is recorded; by then
            // the device must have received the whole firmware.
            await WaitAsync(() => File.Exists(Path.Combine(TestApplication.Server.DataDirectory, "update-history.jsonl")), "the update history line");
            Assert.Equal(StandInServer.Firmware.Length, device.State.FlashedBytes);
            Assert.Contains("\"Success\":true", File.ReadAllText(Path.Combine(TestApplication.Server.DataDirectory, "update-history.jsonl")));
        }
        finally
        {
            await SignOutAsync(window);
        }
    }

    [AvaloniaFact]
    public async Task SavedDeviceSettingsAreWrittenToTheDeviceAndCloseWithIt()
    {
        var (window, main, devices) = await SignInAsync();
        try
        {
            using (var device = Plug("DCTRUIS00000001"))
            {
                // A trolley starts in boot mode: it synchronises once the cloud restarts it in application mode.
                await WaitAsync(() => devices.Devices.Any(d => d.SerialNumber == "DCTRUIS00000001" && d.HasSettings && !d.BackgroundTask.InProgress), "the trolley listed");
                // Called on the business service directly rather than through a view, with the
                // wait after it requiring a full synchronisation.
                await Get<IDevicesBusiness>().RestartInApplicationModeAsync("DCTRUIS00000001", 30000);
                await WaitSynchronisedAsync(devices, "DCTRUIS00000001");

                // The third row action opens the settings overlay.
                Click(RowActions(window, "DCTRUIS00000001")[2]);
                await WaitAsync(() => main.OverlayViewModel is DeviceSettingsViewModel, "the settings overlay");
                var settings = (DeviceSettingsViewModel)main.OverlayViewModel!;
                var wifi = Assert.IsType<DctrSettings>(settings.DeviceSettings);
                // The simulated trolley starts on channel 1, so the change to 6 is visible on the
                // device.
                Assert.Equal(1, wifi.SelectedWifiChannel);
                wifi.SelectedWifiChannel = 6;
                await WaitAsync(() => window.GetVisualDescendants().OfType<DeviceSettingsView>().Any(), "the settings view");
                // The last button of the settings view saves, and the new channel must then be at
                // index 5 of the device's stored Wi-Fi settings.
                Click(window.GetVisualDescendants().OfType<DeviceSettingsView>().Single().GetVisualDescendants().OfType<Button>().Last());

                Assert.Equal(6, device.State.WifiSettings[5]);
            }

            // Unplugging the trolley while its settings are open must close the overlay.
            await WaitAsync(() => main.OverlayViewModel is null, "the settings overlay closed");
        }
        finally
        {
            await SignOutAsync(window);
        }
    }

    [AvaloniaFact]
    public async Task CalibrationLinkOpensTheSeriesPageInTheBrowser()
    {
        var (window, _, devices) = await SignInAsync();
        // The wait below reads the addresses the stub browser opened from the file this variable
        // names.
        var browser = Environment.GetEnvironmentVariable("ZALVIMEX_BROWSER_LOG")!;
        try
        {
            using var device = Plug("DS02UIW00000001");
            await WaitSynchronisedAsync(devices, "DS02UIW00000001");

            // The second row action is the calibration link.
            Click(RowActions(window, "DS02UIW00000001")[1]);

            await WaitAsync(() => File.Exists(browser) && File.ReadAllText(browser).Contains("/web/calibration-request/DS02UIW00000001"), "the calibration page opened");
        }
        finally
        {
            await SignOutAsync(window);
        }
    }

    [AvaloniaFact]
    public async Task EjectReleasesTheDeviceAndRemovesIt()
    {
        var (window, _, devices) = await SignInAsync();
        try
        {
            using var device = Plug("DS02UIE00000001");
            await WaitSynchronisedAsync(devices, "DS02UIE00000001");
            // Synchronising leaves the device in tool mode 2, and ejecting must bring it back to
            // 0.
            Assert.Equal(2, device.State.ToolMode);

            // The last row action ejects.
            Click(RowActions(window, "DS02UIE00000001").Last());

            await WaitAsync(() => devices.Devices.Count == 0, "the device removed");
            Assert.Equal(0, device.State.ToolMode);
        }
        finally
        {
            await SignOutAsync(window);
        }
    }

    [AvaloniaFact]
    public async Task ExitReleasesEveryConnectedDevice()
    {
        var (window, _, devices) = await SignInAsync();
        try
        {
            using var first = Plug("DS02UIX00000001");
            using var second = Plug("DS02UIX00000002");
            await WaitSynchronisedAsync(devices, "DS02UIX00000001");
            await WaitSynchronisedAsync(devices, "DS02UIX00000002");

            // What the desktop lifetime runs once the tray's or the user menu's Exit shut it down.
            ((App)Application.Current!).StopHost();

            // Both devices must be back in tool mode 0 after StopHost alone, before their using
            // blocks unplug them.
            Assert.Equal((0, 0), (first.State.ToolMode, second.State.ToolMode));
        }
        finally
        {
            await SignOutAsync(window);
        }
    }
}
