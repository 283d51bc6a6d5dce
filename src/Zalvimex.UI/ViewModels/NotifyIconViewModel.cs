/*
 * Tray-icon view model that enables or disables login, logout, profile and exit according to
 * authentication results, device activity and compatibility errors. The constructor subscribes its
 * handlers to events from the token manager, device activity and Zalvimex manager. Each handler
 * only sets observable flags, and the attributes on those flags raise CanExecuteChanged on the
 * matching commands. The commands themselves pass work to the token manager, to the window helpers
 * through the service provider, or to the platform shutdown. IsCompatibilityError is the shared
 * state between handlers: the compatibility handler sets it and the logout handler reads it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Common.Shared.Configuration;
using System;
using System.Threading.Tasks;
using Zalvimex.ViewModels.Helpers;
using Microsoft.Extensions.Options;
using Zalvimex.Services;

namespace Zalvimex.ViewModels;

public partial class NotifyIconViewModel : ObservableObject
{
    private readonly ILogger<NotifyIconViewModel> _logger;
    private readonly ITokensManager _tokenManager;
    private readonly IDevicesManager _devicesManager;
    private readonly IDeviceActivity _deviceActivity;
    private readonly IServiceProvider _serviceProvider;
    private readonly IZalvimexManager _zalvimexManager;

    /// <summary>
    /// True while no device is busy, so exiting wouldn't interrupt any device activity. Mirrors <see cref="CanExecuteExit"/>.
    /// </summary>
    public bool CanInterruptDevices => CanExecuteExit;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    public bool canExecuteLogin = true;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LogoutCommand))]
    public bool canExecuteLogout;
    /// <summary>
    /// A plain property with no change notification; nothing here resets it to false, so once set
    /// it blocks login for the rest of the view model's life.
    /// </summary>
    public bool IsCompatibilityError { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExitApplicationCommand))]
    [NotifyPropertyChangedFor(nameof(CanInterruptDevices))]
    public bool canExecuteExit = true;

    [ObservableProperty]
    public bool canExecuteProfile;

    public NotifyIconViewModel(ILogger<NotifyIconViewModel> logger, ITokensManager tokenManager, IServiceProvider serviceProvider, IDevicesManager devicesManager,
                               IDeviceActivity deviceActivity, IZalvimexManager zalvimexManager, IOptionsMonitor<MirelorSettings> mirelorSettings)
    {
        _logger = logger;
        _tokenManager = tokenManager;
        _serviceProvider = serviceProvider;
        _devicesManager = devicesManager;
        _deviceActivity = deviceActivity;
        _zalvimexManager = zalvimexManager;

        // Starting state comes from the field initializers: login and exit enabled, logout and
        // profile disabled until these events change them.
        _tokenManager.OnLoginCompleted += OnLoginCompleted;
        _tokenManager.OnLogoutCompleted += OnLogoutCompleted;
        _deviceActivity.Changed += OnDeviceActivityChanged;
        _zalvimexManager.OnZalvimexCompatibilityError += OnCompatibilityError;
    }

    /// <summary>
    /// Available until a successful login or a compatibility error; a successful logout turns it
    /// back on unless a compatibility error was recorded.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteLogin))]
    public async Task Login() => await _tokenManager.LoginAsync();

    [RelayCommand(CanExecute = nameof(CanExecuteLogout))]
    public async Task Logout() => await _tokenManager.LogoutAsync();

    [RelayCommand]
    public void ShowSettings()
        => MainWindowHelpers.ShowSettingsWindow(_serviceProvider, 0);

    public void OnLoginCompleted(object? sender, LoginEventArgs e)
    {
        // A failed login changes no flag, so the login command stays available for a retry.
        if (e.IsSuccess)
        {
            this.CanExecuteLogin = false;
            this.CanExecuteLogout = true;
            this.CanExecuteProfile = true;
        }
    }

    public void OnLogoutCompleted(object? sender, LogoutEventArgs e)
    {
        if (e.IsSuccess)
        {
            // A compatibility error keeps login disabled even after a successful logout; otherwise
            // logout would re-enable a login that was blocked. An expired session is reported off
            // the UI thread, so the flags are set on it.
            UiPlatform.Invoke(() =>
            {
                this.CanExecuteLogin = !this.IsCompatibilityError;
                this.CanExecuteLogout = false;
                this.CanExecuteProfile = false;
            });
        }
    }

    private void OnDeviceActivityChanged(object? sender, EventArgs e)
        => UiPlatform.Invoke(() =>
        {
            // AnyBusy is read inside the dispatched delegate, so it reflects device state when the
            // update runs, not when the event was raised.
            var free = !this._deviceActivity.AnyBusy;

            // Logout and exit are both blocked while any device is busy, and come back together
            // once none is; logout only while signed in.
            this.CanExecuteLogout = free && this._tokenManager.HasSession();
            this.CanExecuteExit = free;
        });

    public void OnCompatibilityError(object? sender, ZalvimexCompatibilityCheckEventArgs e)
    {
        // Set before dispatching rather than inside the delegate, so a later logout reads it
        // whenever the dispatched flag update runs.
        IsCompatibilityError = true;

        UiPlatform.Invoke(() =>
        {
            this.CanExecuteLogin = false;
        });
    }

    /// <summary>
    /// Disabled while any device is busy, because OnDeviceActivityChanged clears CanExecuteExit
    /// until none is.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteExit))]
    public void ExitApplication()
        => UiPlatform.Shutdown();

    [RelayCommand]
    public void ShowWindow()
        => MainWindowHelpers.ShowMainWindow(_serviceProvider);
}
