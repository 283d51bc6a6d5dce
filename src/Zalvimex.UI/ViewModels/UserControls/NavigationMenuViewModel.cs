using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Logging.Helpers;
using Zalvimex.Services;
using Zalvimex.ViewModels.Helpers;
using System;

namespace Zalvimex.ViewModels.UserControls
{
    public partial class NavigationMenuViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private readonly ILogger<NavigationMenuViewModel> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IStringLocalizer<Resources> _stringLocalizer;
        private readonly IOptionsMonitor<MirelorSettings> _mirelorSettings;
        private readonly ITokensManager _tokensManager;
        private readonly IUsersManager _usersManager;

        /// <summary>
        /// Status bar tray area opens the notify-icon context menu.
        /// </summary>
        public object? NotifyIconDataContext { get; set; }

        /// <summary>True on Linux, where the user picker is shown inline.</summary>
        public static bool UseInlineUserMenu => OperatingSystem.IsLinux();

        /// <summary>
        /// Changing this also raises change notices for both flyout flags, since each is derived
        /// from it and the layout mode.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        [CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedFor(nameof(IsRightUserMenuOpen))]
        [CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedFor(nameof(IsLeftUserMenuOpen))]
        public bool isUserMenuOpen = false;

        /// <summary>
        /// Desktop user picker flyout is open. False whenever split menu is showing full width, Avalonia releases FlyoutPresenter.Host and the flyout tears down, so the binding must not stay true then.
        /// </summary>
        public bool IsRightUserMenuOpen => IsUserMenuOpen && !IsMobileLayout;

        /// <summary>
        /// Mobile user picker flyout is open. Two drawers fighting for the same width lose overlay behavior on Linux, only open when split menu is collapsed.
        /// </summary>
        public bool IsLeftUserMenuOpen => IsUserMenuOpen && IsMobileLayout;

        [RelayCommand]
        public void ToggleUserMenu()
        {
            // Flips the shared flag. Which flyout actually opens is decided by IsMobileLayout
            // through the two derived properties.
            IsUserMenuOpen = !IsUserMenuOpen;
        }

        [RelayCommand]
        public void CloseUserMenu()
        {
            IsUserMenuOpen = false;
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string userName = "";

        /// <summary>
        /// Initials are recomputed on every name change, and the QR entry visibility is
        /// re-announced because it depends on the name being non-empty.
        /// </summary>
        partial void OnUserNameChanged(string value)
        {
            UserInitials = ComputeInitials(value);
            OnPropertyChanged(nameof(ShowAuthenticateDevice));
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string userInitials = "";

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public bool useTouchMenu = OperatingSystem.IsAndroid();

        #region Constructor
        /// <summary>
        /// Subscribes to token events for the life of this instance, and nothing here unsubscribes.
        /// The notify-icon view model is resolved optionally and may stay null.
        /// </summary>
        public NavigationMenuViewModel(IServiceProvider serviceProvider,
            ILogger<NavigationMenuViewModel> logger,
            IStringLocalizer<Resources> stringLocalizer,
            IOptionsMonitor<MirelorSettings> mirelorSettings,
            ITokensManager tokensManager,
            IUsersManager usersManager)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
            _stringLocalizer = stringLocalizer;
            _mirelorSettings = mirelorSettings;
            _tokensManager = tokensManager;
            _usersManager = usersManager;

            NotifyIconDataContext = _serviceProvider.GetService(typeof(NotifyIconViewModel));

            _tokensManager.OnLoginCompleted += OnLoginCompleted;
            _tokensManager.OnLogoutCompleted += OnLogoutCompleted;
        }
        #endregion

        #region Authentication events
        /// <summary>
        /// Async void event handler. Only a successful login refreshes the name, and a null name
        /// from the users manager becomes an empty string so the initials and the QR entry clear.
        /// </summary>
        public async void OnLoginCompleted(object? sender, LoginEventArgs e)
        {
            if (e.IsSuccess)
            {
                string? connectedUserName = await _usersManager.GetConnectedUserNameAsync();
                UserName = connectedUserName ?? string.Empty;
            }
        }

        /// <summary>
        /// A failed logout leaves the displayed user in place.
        /// </summary>
        public void OnLogoutCompleted(object? sender, LogoutEventArgs e)
        {
            if (e.IsSuccess)
            {
                UserName = string.Empty;
            }
        }

        /// <summary>
        /// Show the QR authenticate entry only when there is a user to badge in for and a QR camera can be wired for the platform.
        /// </summary>
        public bool ShowAuthenticateDevice => !string.IsNullOrEmpty(UserName) && _serviceProvider.GetService<IQrCamera>() != null;

        public bool IsMobileLayout => UiPlatform.IsMobileLayout;

        [RelayCommand]
        public void AuthenticateDevice()
        {
            // Delegates to the connected devices view model so the QR flow is driven from one
            // place.
            _serviceProvider.GetRequiredService<ConnectedDevicesViewModel>().AuthenticateDeviceCommand.Execute(null);
        }

        private static readonly char[] separator = { ' ', '.', '-' };

        /// <summary>
        /// Up to two letters, first letter of the first two name parts. One-part names take the first two letters of that part, an empty name yields an empty string so the flyout falls back to the person icon.
        /// </summary>
        private static string ComputeInitials(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // Spaces, dots and hyphens all separate parts, and empty parts are dropped. For
            // example, "jean-luc picard" gives "JL".
            string[] parts = name.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length >= 2)
            {
                return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
            }

            // A name of separators only, such as "..", yields no parts, so this falls back to the
            // raw name and returns ".." as is.
            string single = parts.Length == 1 ? parts[0] : name;

            return single.Length switch
            {
                >= 2 => single[..2].ToUpperInvariant(),
                1 => single.ToUpperInvariant(),
                _ => string.Empty
            };
        }

        [RelayCommand]
        public void OpenMirelor()
        {
            OpenMirelorPage(_mirelorSettings.CurrentValue.MirelorRootUrl);
        }

        [RelayCommand]
        public void OpenJobs()
        {
            OpenMirelorPage(_mirelorSettings.CurrentValue.MirelorJobsUrl);
        }

        /// <summary>
        /// Prefers the in-app browser when one is registered. If none is registered, or it throws,
        /// the system default handler is used instead.
        /// </summary>
        private void OpenMirelorPage(string uri)
        {
            var browser = _serviceProvider.GetService<IInAppBrowser>();

            if (browser == null)
            {
                OpenWebBrowserUri(uri);
                return;
            }

            try
            {
                browser.Open(uri);
            }
            catch (Exception ex)
            {
                LogHelpers.ErrorMessage(nameof(OpenMirelorPage), $"Cannot open: {uri}\nException: {ex}");

                // Default browser app is the fallback
                OpenWebBrowserUri(uri);
            }
        }

        [RelayCommand]
        public void OpenProfile()
        {
            // The profile page always goes to the system browser, never the in-app one.
            string uri = _mirelorSettings.CurrentValue.MirelorProfileUrl;

            OpenWebBrowserUri(uri);
        }

        /// <summary>
        /// When no application can handle the link, the failure is logged and the URL is shown in a
        /// notification so the user can open it by hand.
        /// </summary>
        public void OpenWebBrowserUri(string uri)
        {
            try
            {
                UiPlatform.UrlLauncher.Open(uri);
            }
            catch (Exception ex)
            {
                LogHelpers.ErrorMessage("Hyperlink_RequestNavigate", $"System does not provide application for: {uri}\nException: {ex}");

                NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error,
                    _stringLocalizer["Warning_NoCompatibleApp_Header"],
                    _stringLocalizer["Warning_PleaseUseThisURL", uri]);
            }
        }

        [RelayCommand]
        public void OpenSettings()
        {
            MainWindowHelpers.ShowSettingsWindow(_serviceProvider);
        }
        #endregion
    }
}
