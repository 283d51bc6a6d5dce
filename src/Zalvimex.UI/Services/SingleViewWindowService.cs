/*
 * Shows every secondary view by setting MainWindowViewModel.OverlayViewModel instead of opening
 * windows. Temporary overlays remember the overlay they replaced and restore it when they close,
 * but only if they are still the current one, so a newer overlay is never overwritten.
 * Confirmations hand back the Result task of their view model, and Closed handlers go through
 * UiPlatform.Invoke so the restore runs on the UI thread.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.ViewModels;
using System.Threading.Tasks;
using WebSocketAPI.Common;

namespace Zalvimex.Services;

/// <summary>
/// The presentation seam: every overlay - settings, device settings, qr scan and all
/// confirmations - lives over the single MainWindow, making the application single-window
/// and so usable on mobile, where one window at a time is all there can be.
/// </summary>
public class SingleViewWindowService : IWindowService
{
    private readonly IServiceProvider _serviceProvider;

    public SingleViewWindowService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Resolved from the container on every access rather than cached.
    /// </summary>
    protected MainWindowViewModel Main => _serviceProvider.GetRequiredService<MainWindowViewModel>();

    public virtual void ShowMainWindow()
    {
        Main.CloseOverlay();
    }

    public virtual void ShowSettings(int selectedTabIndex = 0)
    {
        var settings = _serviceProvider.GetRequiredService<SettingsViewModel>();

        // An index of 0 leaves the view model's current tab untouched.
        if (selectedTabIndex != 0)
        {
            settings.SelectedTabIndex = selectedTabIndex;
        }

        Main.OverlayViewModel = settings;
    }

    public virtual void ShowDeviceSettings(string serialNumber, string comPort)
    {
        // A match on either the serial number or the COM port counts as already open, and the call
        // does nothing.
        if (Main.OverlayViewModel is DeviceSettingsViewModel alreadyOpen
            && (alreadyOpen.SerialNumber == serialNumber || alreadyOpen.ComPort == comPort))
            return;

        var settings = _serviceProvider.GetRequiredService<DeviceSettingsViewModel>();
        settings.ResolveDeviceSettings(serialNumber, comPort);
        Main.OverlayViewModel = settings;
    }

    public virtual void CloseDeviceSettings(string comPort)
    {
        // Closes only an open device settings overlay for this same port; any other overlay stays.
        if (Main.OverlayViewModel is DeviceSettingsViewModel deviceSettings && deviceSettings.ComPort == comPort)
            Main.OverlayViewModel = null;
    }

    public virtual void ShowQrScan(Action<string> onScanned)
    {
        // With no camera registered the call returns quietly, and onScanned is never invoked.
        var camera = _serviceProvider.GetService<IQrCamera>();
        if (camera == null)
            return;

        var previous = Main.OverlayViewModel;
        // Declared first so the callback below can capture it and compare it with the current
        // overlay.
        QrScanViewModel? viewModel = null;

        viewModel = new QrScanViewModel(camera, text =>
        {
            if (ReferenceEquals(Main.OverlayViewModel, viewModel))
                Main.OverlayViewModel = previous;

            onScanned(text);
        });

        Main.OverlayViewModel = viewModel;
    }

    public virtual void ShowDeviceAuthorization(DeviceFlowLink link, string actingAsMessage)
    {
        var browser = _serviceProvider.GetService<IInAppBrowser>();
        var viewModel = new DeviceAuthorizationViewModel(link, actingAsMessage,
            url =>
            {
                if (browser != null)
                    browser.Open(url);
                else
                    UiPlatform.UrlLauncher.Open(url);
            });

        // A confirmation underneath is not restored; closing the authorization view then leaves no
        // overlay.
        var previous = Main.OverlayViewModel is ConfirmationViewModel
            ? (object?)null
            : Main.OverlayViewModel;

        viewModel.Closed += (_, _) => UiPlatform.Invoke(() =>
        {
            if (ReferenceEquals(Main.OverlayViewModel, viewModel))
                Main.OverlayViewModel = previous;
        });

        Main.OverlayViewModel = viewModel;
    }

    public virtual Task<bool> ConfirmAsync(string message)
    {
        return Show(new ConfirmationViewModel(message));
    }

    public virtual Task InformAsync(string message)
    {
        return Show(new ConfirmationViewModel(message, false, true));
    }

    public virtual async Task<bool> ConfirmThenAsync(string message, Func<Task> onConfirmed)
    {
        // keepOpenOnConfirm leaves the dialog up while onConfirmed runs; the finally block closes
        // it even if that throws, and the exception still reaches the caller.
        var viewModel = new ConfirmationViewModel(message, keepOpenOnConfirm: true);

        var confirmed = await Show(viewModel);
        if (confirmed)
        {
            try
            {
                await onConfirmed();
            }
            finally
            {
                viewModel.Close();
            }
        }

        // False means the user declined, and onConfirmed was not run.
        return confirmed;
    }

    private Task<bool> Show(ConfirmationViewModel viewModel)
    {
        var previous = Main.OverlayViewModel;

        // Restores the earlier overlay on close only while this dialog is still shown, so nested
        // dialogs unwind in order.
        viewModel.Closed += (_, _) => UiPlatform.Invoke(() =>
        {
            if (ReferenceEquals(Main.OverlayViewModel, viewModel))
                Main.OverlayViewModel = previous;
        });

        Main.OverlayViewModel = viewModel;

        return viewModel.Result;
    }
}
