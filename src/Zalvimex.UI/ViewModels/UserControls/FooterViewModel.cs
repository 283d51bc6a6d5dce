/*
 * Tracks two connection indicators for the footer: one real-time flag shared by the devices and
 * Zalvimex SignalR clients, and one flag copied from the Mirelor connection watcher. The SignalR
 * open and close handlers are attached only after a successful login and detached after a
 * successful logout. Both clients share one pair of handlers, so SignalRConnectionStatus reflects
 * the latest open or close event from either client, and a toast appears only when that flag
 * actually flips.
 */
namespace Zalvimex.ViewModels.UserControls;

using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Common.Shared;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Events;
using Zalvimex.ViewModels.Helpers;
using WebSocketAPI.Client.Shared.Interfaces.Clients;

public partial class FooterViewModel : ObservableObject {
    private readonly ILogger<FooterViewModel> _logger;
    private readonly IStringLocalizer<Resources> _stringLocalizer;
    private readonly ITokensManager _tokensManager;

    private readonly IMirelorConnectionWatcher _mirelorConnectionWatcher;
    private readonly IDevicesClient _devicesSignalRClient;
    private readonly IZalvimexClient _zalvimexSignalRClient;

    /// <summary>
    /// The generated SignalRConnectionStatus property raises change notifications for the view and
    /// stays false until a successful login.
    /// </summary>
    [ObservableProperty]
    public bool signalRConnectionStatus;

    /// <summary>
    /// Starts true, so the footer shows Mirelor as connected until the watcher reports a change.
    /// </summary>
    [ObservableProperty]
    public bool mirelorConnectionStatus = true;

    public FooterViewModel(
        ILogger<FooterViewModel> logger,
        IMirelorConnectionWatcher mirelorConnectionWatcher,
        IDevicesClient devicesSignalRClient,
        IZalvimexClient zalvimexSignalRClient,
        ITokensManager tokensManager,
        IStringLocalizer<Resources> stringLocalizer) {
        _logger = logger;
        _mirelorConnectionWatcher = mirelorConnectionWatcher;
        _devicesSignalRClient = devicesSignalRClient;
        _zalvimexSignalRClient = zalvimexSignalRClient;
        _tokensManager = tokensManager;
        _stringLocalizer = stringLocalizer;

        _tokensManager.OnLoginCompleted += OnLoginCompleted;
        _tokensManager.OnLogoutCompleted += OnLogoutCompleted;
        _mirelorConnectionWatcher.OnConnectionStateChanged += OnMirelorConnectionsStateChanged;
    }

    public void OnLoginCompleted(object? sender, LoginEventArgs e) {
        if (e.IsSuccess) {
            // Set before subscribing, so open events right after login find the flag already true
            // and show no "restored" toast.
            SignalRConnectionStatus = true;
            _devicesSignalRClient.OnConnectionOpened += OnSignalRConnectionOpened;
            _devicesSignalRClient.OnConnectionClosed += OnSignalRConnectionClosed;
            _zalvimexSignalRClient.OnConnectionOpened += OnSignalRConnectionOpened;
            _zalvimexSignalRClient.OnConnectionClosed += OnSignalRConnectionClosed;
        }
    }

    public void OnLogoutCompleted(object? sender, LogoutEventArgs e) {
        if (e.IsSuccess) {
            // Cleared before detaching, so a close event that still arrives finds the flag false
            // and raises no warning.
            SignalRConnectionStatus = false;
            _devicesSignalRClient.OnConnectionOpened -= OnSignalRConnectionOpened;
            _devicesSignalRClient.OnConnectionClosed -= OnSignalRConnectionClosed;
            _zalvimexSignalRClient.OnConnectionOpened -= OnSignalRConnectionOpened;
            _zalvimexSignalRClient.OnConnectionClosed -= OnSignalRConnectionClosed;
        }
    }

    private void OnSignalRConnectionOpened(object? sender, EventArgs e) {
        // The toast fires only on a false-to-true change: if both clients report opening, the
        // second call finds the flag true and does nothing.
        if (!SignalRConnectionStatus) {
            SignalRConnectionStatus = true;
            NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information, _stringLocalizer["AlertUser_RealTimeConnectionTitle"], _stringLocalizer["AlertUser_RealTimeConnectionRestoredMessage"], true);
        }
    }

    private void OnSignalRConnectionClosed(object? sender, EventArgs e) {
        // With both clients closing, only the first close event flips the flag and shows the
        // warning.
        if (SignalRConnectionStatus) {
            SignalRConnectionStatus = false;
            NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning, _stringLocalizer["AlertUser_RealTimeConnectionTitle"], _stringLocalizer["AlertUser_RealTimeConnectionClosedMessage"], true);
        }
    }
    private void OnMirelorConnectionsStateChanged(object? sender, ConnectionStateEventArgs e) {
        // No toast here; the flag just follows the watcher's latest state.
        MirelorConnectionStatus = e.Connected;
    }
}
