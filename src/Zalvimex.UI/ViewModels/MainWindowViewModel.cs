/*
 * Acts as the main window's view model: it ties sign-in, server connection state and application
 * updates to user notifications and to the window's bindable state. A successful login loads the
 * user configuration and then starts the devices and zalvimex clients, and a successful logout
 * stops them. Connection-state changes from the watcher raise notifications and can open the proxy
 * settings page. Two flags carry intent across events: one re-runs an update check after a
 * proxy-related reconnect, and one holds an update request until NotifyIconViewModel reports that
 * devices can be interrupted. Overlay state drives the derived HasOverlay and OverlayTitle values.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Services;
using Zalvimex.ViewModels.UserControls;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Events;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Common.Shared;
using Zalvimex.Cultures;
using Zalvimex.Helpers;
using Zalvimex.Logging.Helpers;
using Zalvimex.ViewModels.Helpers;
using System.Diagnostics.CodeAnalysis;

using System.ComponentModel;

namespace Zalvimex.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        #region ## --- Dependencies

        private readonly ILogger<MainWindowViewModel> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IStringLocalizer<Resources> _stringLocalizer;
        private readonly ITokensManager _tokenManager;
        private readonly IUsersManager _usersManager;
        /// <summary>
        /// Started at the end of the constructor once its handler is attached, and stopped in the
        /// finalizer.
        /// </summary>
        private readonly IMirelorConnectionWatcher _mirelorConnectionWatcher;
        private readonly IProxyClient _proxyClient;
        private readonly IConfigurationsBusiness _configurationsBusiness;
        private readonly IZalvimexUpdateService _zalvimexUpdateService;
        private readonly IZalvimexManager _zalvimexManager;

        #endregion

        #region ## --- Clients

        /// <summary>
        /// Both clients are started in OnLoginCompleted and stopped in OnLogoutCompleted.
        /// </summary>
        private readonly IDevicesClient _devicesSignalRClient;
        private readonly IZalvimexClient _zalvimexSignalRClient;

        #endregion

        #region ## --- ObservableProperty

        [ObservableProperty]
        public object ?currentViewModel;

        [ObservableProperty]
        public NotifyIconViewModel notifyIconViewModel;

        [ObservableProperty]
        public bool isSingleView;

        /// <summary>
        /// Null means no overlay is shown; each change also raises notifications for HasOverlay and
        /// OverlayTitle, because both are computed from this value.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasOverlay))]
        [NotifyPropertyChangedFor(nameof(OverlayTitle))]
        public object ? overlayViewModel;

        #endregion

        #region ## --- Constructor and destructor

        /// <summary>
        /// The watcher is started only on the last line, after every handler is attached, so a
        /// state change raised by Start reaches OnMirelorConnectionsStateChanged.
        /// </summary>
        public MainWindowViewModel(ILogger<MainWindowViewModel> logger,
            IStringLocalizer<Resources> stringLocalizer,
            ITokensManager tokenManager,
            IUsersManager usersManager,
            IMirelorConnectionWatcher mirelorConnectionWatcher,
            IDevicesClient devicesSignalRClient,
            IDevicesReceiver devicesSignalRReceiver,
            IZalvimexClient zalvimexSignalRClient,
            IZalvimexReceiver zalvimexSignalRReceiver,
            IServiceProvider serviceProvider,
            IZalvimexUpdateService zalvimexUpdateService,
            NavigationMenuViewModel navigationMenuViewModel,
            InWindowNotificationViewModel inWindowNotificationViewModel,
            FooterViewModel footerViewModel,
            IProxyClient proxyClient,
            IConfigurationsBusiness configurationsBusiness,
            IZalvimexManager zalvimexManager,
            NotifyIconViewModel notifyIconViewModel)
        {
            // Set dependencies
            _logger = logger;
            _tokenManager = tokenManager;
            _usersManager = usersManager;
            _mirelorConnectionWatcher = mirelorConnectionWatcher;
            _stringLocalizer = stringLocalizer;
            _devicesSignalRClient = devicesSignalRClient;
            _zalvimexSignalRClient = zalvimexSignalRClient;
            _serviceProvider = serviceProvider;
            _zalvimexUpdateService = zalvimexUpdateService;

            // Set view Models SubViews
            NavigationMenuViewModel = navigationMenuViewModel;
            InWindowNotificationViewModel = inWindowNotificationViewModel;
            FooterViewModel = footerViewModel;

            // Register view Models components
            NotifyIconViewModel = notifyIconViewModel;
            // Subscribed so an update deferred in OnZalvimexUpdateRequested can run once devices
            // become interruptible.
            NotifyIconViewModel.PropertyChanged += OnNotifyIconPropertyChanged;
            _proxyClient = proxyClient;
            _configurationsBusiness = configurationsBusiness;
            _zalvimexManager = zalvimexManager;

            // Set global logging context
            LogHelpers.SetGlobalContext(LogHelpers.GlobalContextKeys.ENV, EnvHelpers.GetCompiledEnv() ?? string.Empty);

            // Register events
            _tokenManager.OnLoginCompleted += OnLoginCompleted;
            _tokenManager.OnLogoutCompleted += OnLogoutCompleted;

            // Both outcomes of an update check are forwarded to the server through the zalvimex
            // client.
            _zalvimexUpdateService.OnNewUpdateAvailable += OnNewZalvimexVersionAvailable;
            _zalvimexUpdateService.OnNoUpdateAvailable += OnNoZalvimexVersionAvailable;
            // Update requests go through OnZalvimexUpdateRequested, which may defer them while
            // devices are busy.
            _zalvimexManager.OnZalvimexUpdateRequested += OnZalvimexUpdateRequested;

            // Register Receivers as device events will be received from server
            _devicesSignalRClient.RegisterReceiver(devicesSignalRReceiver);
            // Receivers are registered here, before either client is started on login.
            _zalvimexSignalRClient.RegisterReceiver(zalvimexSignalRReceiver);

            _mirelorConnectionWatcher.OnConnectionStateChanged += OnMirelorConnectionsStateChanged;
            // The overlay title is computed, so it is re-read when the language changes.
            Localizer.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(OverlayTitle));
            _mirelorConnectionWatcher.Start();
        }

        /// <summary>
        /// Runs whenever the garbage collector finalizes the instance, on the finalizer thread, so
        /// the watcher's Stop is not tied to any UI event.
        /// </summary>
        ~MainWindowViewModel()
        {
            _mirelorConnectionWatcher.Stop();
        }

        #endregion Constructor

        #region ## --- Members

        public NavigationMenuViewModel NavigationMenuViewModel { get; }
        public InWindowNotificationViewModel InWindowNotificationViewModel { get; }
        public FooterViewModel FooterViewModel { get; }
        /// <summary>
        /// Recomputed on every OverlayViewModel change through its NotifyPropertyChangedFor
        /// attribute.
        /// </summary>
        public bool HasOverlay => OverlayViewModel != null;

        /// <summary>
        /// Exposes the platform-specific layout mode to the XAML layer.
        /// </summary>
        public bool IsMobileLayout => UiPlatform.IsMobileLayout;

        /// <summary>
        /// Returns a human-readable title for the current overlay view model type.
        /// </summary>
        public string OverlayTitle => OverlayViewModel switch
        {
            SettingsViewModel => _stringLocalizer["Settings_section_title"],
            DeviceSettingsViewModel => _stringLocalizer["Open_device_settings"],
            DeviceAuthorizationViewModel => Localizer.Instance["DeviceAuth_page_title"],
            QrScanViewModel => Localizer.Instance["Nav_authenticate"],
            _ => "ZALVIMEX"
        };

        /// <summary>
        /// An empty string means no update is known; each assignment also notifies
        /// IsZalvimexUpdateAvailable.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsZalvimexUpdateAvailable))]
        public string zalvimexUpdateMessage= string.Empty;
        /// <summary>
        /// For example, it is false while the message is empty and becomes true once
        /// OnNewZalvimexVersionAvailable stores the localized text for a version.
        /// </summary>
        public bool IsZalvimexUpdateAvailable => !string.IsNullOrEmpty(ZalvimexUpdateMessage);
        #endregion Members

        #region ## --- Events

        /// <summary>
        /// Filled from the logged-in user, cleared on successful logout, and copied into the global
        /// log context each time.
        /// </summary>
        [ObservableProperty]
        public string username = string.Empty;
        #endregion

        #region ## --- Methods

        /// <summary>
        /// On success the username is set and logged, and a notification is shown. The
        /// configuration load and both client starts are then awaited in order. On failure the
        /// error text is formatted with whatever Username the last successful login or logout left.
        /// </summary>
        public async void OnLoginCompleted(object? sender, LoginEventArgs e)
        {
            if (e.IsSuccess)
            {
                Username = UserHelpers.ExtractUsername(e.User);
                LogHelpers.SetGlobalContext(LogHelpers.GlobalContextKeys.USER, Username);
                NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information, _stringLocalizer["AlertUser_LoginSuccessTitle"], _stringLocalizer["AlertUser_LoginSuccessMessage", Username]);

                // User configuration is loaded before either channel starts. The channels are
                // started one after the other, so the zalvimex channel starts only once the devices
                // channel has.
                await _configurationsBusiness.LoadUserConfigurationAsync();

                // CreateWebProxy is called once per client, so each client gets its own proxy
                // object.
                await _devicesSignalRClient.StartAsync(_proxyClient.CreateWebProxy());
                await _zalvimexSignalRClient.StartAsync(_proxyClient.CreateWebProxy());
            }
            else
            {
                NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error, _stringLocalizer["AlertUser_LoginFailedTitle"], _stringLocalizer["AlertUser_LoginFailedMessage", Username]);
            }
        }

        /// <summary>
        /// Only a successful logout changes state. SessionExpired picks a warning instead of the
        /// normal confirmation, and both clients are then told to stop.
        /// </summary>
        public void OnLogoutCompleted(object? sender, LogoutEventArgs e)
        {
            if (e.IsSuccess)
            {
                Username = string.Empty;
                LogHelpers.SetGlobalContext(LogHelpers.GlobalContextKeys.USER, Username);

                if (e.SessionExpired)
                {
                    NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning, _stringLocalizer["AlertUser_SessionExpiredTitle"], _stringLocalizer["AlertUser_SessionExpiredMessage"]);
                }
                else
                {
                    NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information, _stringLocalizer["AlertUser_LogoutSuccessTitle"], _stringLocalizer["AlertUser_LogoutSuccessMessage"]);
                }

                // The stop tasks are discarded rather than awaited, so the handler returns without
                // waiting for either client, and the second stop does not wait for the first.
                _ = _devicesSignalRClient.StopAsync();
                _ = _zalvimexSignalRClient.StopAsync();
            }
            else
            {
                NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error, _stringLocalizer["AlertUser_LogoutFailedTitle"], _stringLocalizer["AlertUser_LogoutFailedMessage", Username]);
            }
        }

        /// <summary>
        /// Set when the connection is lost because a proxy is needed; the next successful
        /// connection uses it to run one update check.
        /// </summary>
        private bool _shouldGetUpdatesAfterProxyConnected = false;

        private async void OnMirelorConnectionsStateChanged(object? sender, ConnectionStateEventArgs e)
        {
            if (e.Connected)
            {
                NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information,
                                                    _stringLocalizer["AlertUser_MirelorConnectionTitle"],
                                                    _stringLocalizer["AlertUser_MirelorConnectionRestoredMessage"]);

                // For example, if a NeedProxy loss sets the flag and the user then configures the
                // proxy, the next connected event awaits CheckUpdateAsync and clears the flag
                // afterwards; later reconnects skip the check.
                if (_shouldGetUpdatesAfterProxyConnected)
                {
                    await _zalvimexUpdateService.CheckUpdateAsync();
                    _shouldGetUpdatesAfterProxyConnected = false;
                }
            }
            else
            {
                // A proxy-related loss opens the settings window on the proxy tab and arms the
                // deferred update check; any other loss only warns.
                if (e.NeedProxy)
                {
                    // Open settings window and navigate to proxy page
                    MainWindowHelpers.ShowSettingsWindow(_serviceProvider, SettingsViewModel.ProxyTabIndex);

                    NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning,
                                                    _stringLocalizer["AlertUser_MirelorConnectionTitle"],
                                                    _stringLocalizer["AlertUser_ProxyConfigurationRequiredMessage"]);

                    _shouldGetUpdatesAfterProxyConnected = true;
                }
                else
                {
                    NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning, _stringLocalizer["AlertUser_MirelorConnectionTitle"],
                                                                                                        _stringLocalizer["AlertUser_MirelorConnectionLostMessage"]);
                }
            }
        }

        /// <summary>
        /// Set by OnZalvimexUpdateRequested when devices are busy and consumed by
        /// OnNotifyIconPropertyChanged once they become interruptible.
        /// </summary>
        bool _updateRequestedWhileBusy = false;

        /// <summary>
        /// The server is told about the version first; the bound message is set only after that
        /// awaited call returns.
        /// </summary>
        public async void OnNewZalvimexVersionAvailable(object? sender, ZalvimexUpdateEventArgs e)
        {
            await _zalvimexSignalRClient.ZalvimexUpdateAvailable(new ZalvimexUpdateDTO { Version = e.Version});

            // The message is assigned through UiPlatform.Invoke. It raises property change
            // notifications for the bound view, and may be invoked off the UI thread.
            UiPlatform.Invoke(() =>
            {
                return ZalvimexUpdateMessage = _stringLocalizer["AlertUser_NewZalvimexVersionAvailableMessage", e.Version];
            });
        }

        /// <summary>
        /// Relays the no-update result to the server; no local state changes.
        /// </summary>
        public async void OnNoZalvimexVersionAvailable(object? sender, ZalvimexUpdateEventArgs e)
        {
            await _zalvimexSignalRClient.ZalvimexNoUpdateAvailable();
        }

        /// <summary>
        /// A ConfirmationViewModel overlay is cancelled through its own Cancel before it is
        /// dropped; any other overlay is simply cleared.
        /// </summary>
        [RelayCommand]
        public void CloseOverlay()
        {
            if (OverlayViewModel is ConfirmationViewModel confirmationVm)
                confirmationVm.Cancel();

            OverlayViewModel = null;
        }

        [RelayCommand]
        public async Task UpdateZalvimex()
        {
            // The command does nothing while devices cannot be interrupted. Unlike
            // OnZalvimexUpdateRequested, it does not set the deferred flag, so the click is not
            // replayed later.
            if (!NotifyIconViewModel.CanInterruptDevices)
                return;

            // Reached only when CanInterruptDevices is true at the moment of the click.
            await _zalvimexUpdateService.UpdateAsync();
        }

        /// <summary>
        /// Runs any update that OnZalvimexUpdateRequested deferred while devices were busy.
        /// </summary>
        private async void OnNotifyIconPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // All three conditions are needed: the change must be to CanInterruptDevices, the new
            // value must be true, and a request must be pending. Other property changes are
            // ignored.
            if (e.PropertyName == nameof(NotifyIconViewModel.CanInterruptDevices) && NotifyIconViewModel.CanInterruptDevices && _updateRequestedWhileBusy)
            {
                // The flag is cleared before the await, so another CanInterruptDevices
                // notification raised during the update does not start a second one.
                _updateRequestedWhileBusy = false;
                await _zalvimexUpdateService.UpdateAsync();
            }
        }
        /// <summary>
        /// If devices cannot be interrupted, the request is only recorded and replayed later by
        /// OnNotifyIconPropertyChanged; otherwise the update starts at once.
        /// </summary>
        public async void OnZalvimexUpdateRequested(object? sender, ZalvimexUpdateRequestedEventArgs e)
        {
            if (!NotifyIconViewModel.CanInterruptDevices)
            {
                // Repeated requests while busy leave a single pending update, because this is a
                // boolean rather than a count.
                _updateRequestedWhileBusy = true;
                return;
            }

            await _zalvimexUpdateService.UpdateAsync();
        }
        #endregion Methods
    }
}
