/*
 * Boots an Avalonia client: it sets up a window, view or activity for the current application
 * lifetime on the UI thread, then builds a generic host on a worker thread from embedded
 * deployment JSON, in-memory overrides and an optional user file, and registers services and view
 * models. Once the host exists, the main view model is attached to the window and to any views
 * already made, the culture is applied, the host starts, compatibility is checked, and login state
 * picks the first view. Later login and logout events switch views. Shutdown goes through
 * RaiseExiting and StopHost, each guarded by an interlocked flag so its work runs once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Business.Businesses;
using Zalvimex.Business.Helpers;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Helpers;
using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Cultures;
using Zalvimex.Helpers;
using Zalvimex.Logging.Helpers;
using Zalvimex.Models;
using Zalvimex.Models.Settings;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Services;
using Zalvimex.Services.Helpers;
using Zalvimex.Services.Shared;
using Zalvimex.Services.Shared.Configuration;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;
using Zalvimex.ViewModels;
using Zalvimex.ViewModels.Helpers;
using Zalvimex.Views;
using Zalvimex.WebSocket.SignalR.Helpers;

namespace Zalvimex
{
    public class App : Application
    {
        /// <summary>
        /// Assigned in BuildHost; it holds null until the worker thread in InitializeAsync has run
        /// that method.
        /// </summary>
        public IConfiguration Configuration { get; private set; } = null!;

        /// <summary>
        /// Read in OnFrameworkInitializationCompleted, BuildHost and StartAsync, so values must be
        /// in place before the framework finishes initializing.
        /// </summary>
        public static AppStartupOptions Options { get; set; } = new();

        private IHost? _host;
        private IServiceProvider? _serviceProvider;
        private ITokensManager? _tokensManager;
        private IZalvimexBusiness? _zalvimexBusiness;
        private TrayIcon? _trayIcon;
        /// <summary>
        /// Set to 1 by RaiseExiting through Interlocked.Exchange; only the call that moves it from
        /// 0 raises the event.
        /// </summary>
        private int _exiting;
        /// <summary>
        /// Set to 1 by the first StopHost call, which makes later calls return at once.
        /// </summary>
        private int _hostStopped;
        /// <summary>
        /// Returns null until BuildHost has run; the ! only silences the nullable warning.
        /// </summary>
        public IServiceProvider Services => _serviceProvider!;
        /// <summary>
        /// Views created before the main view model exists; InitializeAsync later gives each of
        /// them that view model as DataContext.
        /// </summary>
        private readonly List<MainView> _mainViews = new();
        private MainWindowViewModel? _mainWindowViewModel;
        /// <summary>
        /// Only set under the classic desktop lifetime; it stays null for activity and single-view
        /// lifetimes.
        /// </summary>
        public MainWindow? DesktopMainWindow { get; private set; }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Runs on a thread-pool thread from InitializeAsync, so anything it touches must not need
        /// the UI thread.
        /// </summary>
        private void BuildHost()
        {
            using Stream baseDeploymentConfigurationStream = EnvHelpers.GetBaseDeploymentConfiguration();

            // GeneralError throws, so a missing stream never reaches AddJsonStream.
            if (baseDeploymentConfigurationStream == null)
            {
                GeneralError("general");
            }

            using Stream envDeploymentConfigurationStream = EnvHelpers.GetEnvDeploymentConfiguration();

            if (envDeploymentConfigurationStream == null)
            {
                GeneralError("env");
            }

            // Later sources win for the same key: base JSON, then environment JSON, then startup
            // overrides, then the optional user file, which is reloaded when it changes. A key set
            // in both the base JSON and the user file takes the user file's value. The streams are
            // read during Build, before the using declarations dispose them at method end.
            Configuration = new ConfigurationBuilder()
                .SetBasePath(ZalvimexPlatform.Paths.ConfigDirectory)
                .AddJsonStream(baseDeploymentConfigurationStream)
                .AddJsonStream(envDeploymentConfigurationStream)
                .AddInMemoryCollection(Options.ConfigurationOverrides)
                .AddJsonFile(ConfigurationsBusiness.UserConfigurationFile, optional: true, reloadOnChange: true)
                .Build();

            // log4net is configured first because the logging provider below is added with
            // ExternalConfigurationSetup and relies on this setup.
            LogHelpers.ConfigureLog4Net(ZalvimexPlatform.Paths.LogsDirectory);

            _host = Host.CreateDefaultBuilder()
                .ConfigureServices((hostContext, services) =>
                {
                    // The settings factory gets the service provider, so gateway URL and version
                    // are read when the appender settings are built; trailing slashes are trimmed
                    // first, so a URL ending in "/" still gives one slash before api/logentries.
                    // The token delegate is called each time a token is needed rather than
                    // capturing one value.
                    Logging.Helpers.StartupHelpers.RegisterLogging(services, sp => new Logging.Appenders.LogApiAppenderSettings()
                    {
                        EndpointUri = new Uri($"{sp.GetRequiredService<IOptions<ServicesSettings>>().Value.GatewayApiUrl.TrimEnd('/')}/api/logentries"),
                        AppVersion = sp.GetRequiredService<IZalvimexUpdateService>().GetCurrentBinaryVersionInUse(),
                        Environment = EnvHelpers.GetEnvironmentName() ?? "unknown",
                        InstallationId = FingerPrintHelpers.GetOuid(),
                        AccessTokenProvider = () => sp.GetRequiredService<ITokensManager>().GetCurrentAccessToken()
                    });

                    services.RegisterCommonServices(Configuration);
                    services.RegisterAuthenticationServices(Configuration);
                    services.RegisterModbusServices();
                    services.RegisterApiServicesServices(Configuration);
                    services.RegisterBusinessServices((sp) => sp.GetRequiredService<IZalvimexUpdateService>().GetCurrentBinaryVersionInUse());

                    services.AddSingleton<IDeviceActivity, DeviceActivity>();
                    services.AddSingleton<NotifyIconViewModel>();
                    services.AddSingleton<ViewModels.UserControls.NavigationMenuViewModel>();
                    services.AddSingleton<ViewModels.UserControls.InWindowNotificationViewModel>();
                    services.AddSingleton<ViewModels.UserControls.FooterViewModel>();
                    services.AddSingleton<ConnectedDevicesViewModel>();
                    services.AddSingleton<LoginViewModel>();
                    services.AddSingleton<MainWindowViewModel>();
                    services.AddSingleton<CompatibilityErrorViewModel>();
                    services.AddSingleton<SettingsViewModel>();
                    services.AddTransient<Models.DeviceSettings.DefaultSettings>();
                    services.AddTransient<Models.DeviceSettings.DctrSettings>();
                    // Chooses the settings model per serial number: DctrSettings when
                    // IsDCBSTrolleyDevice matches, DefaultSettings otherwise. Both are transient,
                    // so each call returns a new instance.
                    services.AddTransient<Models.DeviceSettings.DeviceSettingsResolver>((serviceProvider) =>
                    {
                        Func<string, Models.DeviceSettings.IDeviceSettingsModel> resolver = (serialNumber) =>
                        {
                            if (DevicesHelpers.IsDCBSTrolleyDevice(serialNumber))
                            {
                                return serviceProvider.GetRequiredService<Models.DeviceSettings.DctrSettings>();
                            }

                            return serviceProvider.GetRequiredService<Models.DeviceSettings.DefaultSettings>();
                        };

                        return new Models.DeviceSettings.DeviceSettingsResolver(resolver);
                    });
                    services.AddTransient<DeviceSettingsViewModel>();
                    services.AddSingleton<HeartbeatService>();
                    services.AddSingleton<IDialogService, DialogService>();
                    // UiPlatform.UiThread is set in OnFrameworkInitializationCompleted before
                    // InitializeAsync starts, so this factory sees it.
                    services.AddSingleton<IUiThread>(_ => UiPlatform.UiThread);
                    // The window service type follows the lifetime at first resolution: desktop
                    // windows for the classic lifetime, the single-view service for every other
                    // lifetime.
                    services.AddSingleton<IWindowService>(sp => ApplicationLifetime is IClassicDesktopStyleApplicationLifetime
                        ? ActivatorUtilities.CreateInstance<DesktopWindowService>(sp)
                        : ActivatorUtilities.CreateInstance<SingleViewWindowService>(sp));

                    services.RegisterSignalRServices(Configuration);

                    services.AddLocalization(options =>
                    {
                        options.ResourcesPath = "Cultures";
                    });

                    // A closed registration for Resources is preferred over the open-generic
                    // localizer added by AddLocalization, so this type serves that resource set.
                    services.AddSingleton<IStringLocalizer<Resources>, AppLanguageLocalizer>();
                    // Runs last, so platform registrations come after the defaults and win when a
                    // single service is resolved.
                    Options.RegisterPlatformServices(services);
                })
                .ConfigureLogging((hostingContext, logging) =>
                {
                    // Removes the default host providers so log4net is the only output.
                    logging.ClearProviders();
                    logging.AddLog4Net(new Log4NetProviderOptions { ExternalConfigurationSetup = true });
                    // Trace lets every level through to log4net, whose own configuration does the
                    // filtering.
                    logging.SetMinimumLevel(LogLevel.Trace);
                })
                .Build();

            _serviceProvider = _host.Services;

            string? environmentName = EnvHelpers.GetEnvironmentName();
            // Only these two exact lowercase names count as local development; any other value, or
            // null, does not.
            bool isLocalDevelopment = environmentName == "local" || environmentName == "development";
            LogHelpers.ConfigureLogger(_serviceProvider, isLocalDevelopment);
            LogHelpers.SetGlobalContext(LogHelpers.GlobalContextKeys.OUID, FingerPrintHelpers.GetOuid());
        }

        /// <summary>
        /// Writes the message to the console and throws; raised inside InitializeAsync, the
        /// exception faults that task and is rethrown on its own thread.
        /// </summary>
        private static void GeneralError(string type)
        {
            string message = $"Failed to load internal {type} configuration.\nPlease contact support!";
            Console.WriteLine(message);
            throw new Exception(message);
        }

        /// <summary>
        /// Resolves the singletons now so their constructors run during startup on the worker
        /// thread; results are discarded, and GetService returns null instead of throwing for an
        /// unregistered type.
        /// </summary>
        private void InstantiateViewModels()
        {
            _serviceProvider!.GetService<NotifyIconViewModel>();
            _serviceProvider!.GetService<ViewModels.UserControls.NavigationMenuViewModel>();
            _serviceProvider!.GetService<ViewModels.UserControls.InWindowNotificationViewModel>();
            _serviceProvider!.GetService<ViewModels.UserControls.FooterViewModel>();
            _serviceProvider!.GetService<CompatibilityErrorViewModel>();
            _serviceProvider!.GetService<LoginViewModel>();
            _serviceProvider!.GetService<ConnectedDevicesViewModel>();
            _serviceProvider!.GetService<MainWindowViewModel>();
            _serviceProvider!.GetService<SettingsViewModel>();
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Must be set before InitializeAsync starts, since the IUiThread registration and
            // UiPlatform.Invoke read it.
            UiPlatform.UiThread = new AvaloniaUiThread();

            // Marking exceptions handled logs them and keeps the UI running instead of ending the
            // process.
            Dispatcher.UIThread.UnhandledException += (_, e) =>
            {
                LogHelpers.ErrorMessage(nameof(App), $"Unhandled UI exception: {e.Exception}");
                e.Handled = true;
            };

            switch (ApplicationLifetime)
            {
                case IClassicDesktopStyleApplicationLifetime desktop:
                    // With a tray, closing the window only hides it and the process ends only on
                    // an explicit shutdown; without one, closing the main window ends it.
                    desktop.ShutdownMode = Options.IsTrayAvailable
                        ? ShutdownMode.OnExplicitShutdown
                        : ShutdownMode.OnMainWindowClose;

                    DesktopMainWindow = new MainWindow
                    {
                        HideOnClose = Options.IsTrayAvailable
                    };

                    // The window becomes the lifetime's main window unless both StartInBackground
                    // and IsTrayAvailable are true; then it stays hidden until shown from the
                    // tray.
                    if (!Options.StartInBackground || !Options.IsTrayAvailable)
                    {
                        desktop.MainWindow = DesktopMainWindow;
                    }

                    // ShutdownRequested only raises the exiting signal; Exit also stops the host,
                    // and StopHost raises exiting itself if it has not happened yet.
                    desktop.ShutdownRequested += (_, _) => RaiseExiting();
                    desktop.Exit += (_, _) => StopHost();

                    UiPlatform.ShutdownAction = () => desktop.TryShutdown();
                    break;

                case IActivityApplicationLifetime activityLifetime:
                    RequestedThemeVariant = ThemeVariant.Dark;
                    // The factory may run before or after InitializeAsync resolves the view model;
                    // a view made earlier starts with a null DataContext and is fixed by the loop
                    // in InitializeAsync.
                    activityLifetime.MainViewFactory = () =>
                    {
                        var mainView = new MainView
                        {
                            DataContext = _mainWindowViewModel
                        };

                        _mainViews.Add(mainView);
                        return mainView;
                    };
                    break;

                case ISingleViewApplicationLifetime singleView:
                    var mainView = new MainView();
                    _mainViews.Add(mainView);
                    singleView.MainView = mainView;
                    break;
            }

            base.OnFrameworkInitializationCompleted();

            // Fire-and-forget: the framework callback cannot await, so a failure is rethrown on a
            // thread of its own, where it stops the program through its unhandled-exception log
            // (the UI thread's handler would keep it running on an empty window).
            InitializeAsync().ContinueWith(t => new Thread(() => t.GetAwaiter().GetResult()).Start(), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Host building and view-model creation run off the UI thread; the later steps set
        /// DataContext on controls, so they are meant to continue on the UI thread captured when
        /// this method started.
        /// </summary>
        private async Task InitializeAsync()
        {
            await Task.Run(() =>
            {
                BuildHost();
                NotificationHelpers.Notifier = _serviceProvider!.GetRequiredService<ISystemNotifier>();
                NotificationHelpers.WindowService = _serviceProvider!.GetRequiredService<IWindowService>();
                InstantiateViewModels();
            });

            // A dispatcher job of its own: the dispatcher keeps the culture a job ends with, while a
            // culture set here, in this method's async flow, would be dropped after the next await.
            await Dispatcher.UIThread.InvokeAsync(SetCurrentCulture);

            // IsSingleView is true for the activity and single-view lifetimes.
            _mainWindowViewModel = _serviceProvider!.GetRequiredService<MainWindowViewModel>();
            _mainWindowViewModel.IsSingleView = ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime;

            if (DesktopMainWindow != null)
            {
                DesktopMainWindow.DataContext = _mainWindowViewModel;

                if (Options.IsTrayAvailable)
                {
                    CreateTrayIcon();
                }
            }

            // Covers views created before the view model existed; views from the activity factory
            // afterwards get it directly.
            foreach (var view in _mainViews)
            {
                view.DataContext = _mainWindowViewModel;
            }

            await StartAsync();
        }

        /// <summary>
        /// The host is started before anything from it is used. An "Error" compatibility action
        /// shows the error view and skips updates and login; a null response takes the normal path,
        /// because ?. yields null, which does not equal "Error".
        /// </summary>
        private async Task StartAsync()
        {
            await _host!.StartAsync();

            _zalvimexBusiness = _serviceProvider!.GetRequiredService<IZalvimexBusiness>();

            var compatibilityResponse = await CheckCompatibility(_zalvimexBusiness);

            if (compatibilityResponse?.Action == "Error")
            {
                this.ChangeMainWindowCurrentView<CompatibilityErrorViewModel>();
            }
            else
            {
                var zalvimexUpdateService = _serviceProvider!.GetRequiredService<IZalvimexUpdateService>();

                zalvimexUpdateService.Start();

                _tokensManager = _serviceProvider!.GetRequiredService<ITokensManager>();
                // Auto-login finishes before the handlers are attached, so its outcome is shown by
                // the IsAuthenticated check below, not by OnLoginCompleted.
                await _tokensManager.TryAutoLoginAsync();

                _tokensManager.OnLoginCompleted += OnLoginCompleted;
                _tokensManager.OnLogoutCompleted += OnLogoutCompleted;

                if (_tokensManager.IsAuthenticated())
                {
                    this.ChangeMainWindowCurrentView<ConnectedDevicesViewModel>();
                }
                else
                {
                    this.ChangeMainWindowCurrentView<LoginViewModel>();
                }

                // Not awaited; the update check runs on while startup goes on to show the window.
                zalvimexUpdateService.CheckUpdateAsync();
            }

            // Same condition as the MainWindow assignment: stay hidden only when starting in the
            // background with a tray.
            if (!Options.StartInBackground || !Options.IsTrayAvailable)
            {
                MainWindowHelpers.ShowMainWindow(_serviceProvider!);
            }
        }

        /// <summary>
        /// Opens the main window on demand.
        /// </summary>
        public void ShowMainWindow()
        {
            // Before BuildHost has set the provider this does nothing.
            if (_serviceProvider != null)
            {
                MainWindowHelpers.ShowMainWindow(_serviceProvider);
            }
        }

        /// <summary>
        /// Called only for a desktop window with a tray; the menu order is login, logout,
        /// separator, settings, exit, and clicking the icon runs ShowWindowCommand.
        /// </summary>
        private void CreateTrayIcon()
        {
            var notifyIconViewModel = _serviceProvider!.GetRequiredService<NotifyIconViewModel>();

            var nativeMenu = new NativeMenu();
            nativeMenu.Items.Add(CreateTrayMenuItem("ContextMenu_Login", notifyIconViewModel.LoginCommand));
            nativeMenu.Items.Add(CreateTrayMenuItem("ContextMenu_Logout", notifyIconViewModel.LogoutCommand));
            nativeMenu.Items.Add(new NativeMenuItemSeparator());
            nativeMenu.Items.Add(CreateTrayMenuItem("ContextMenu_Settings", notifyIconViewModel.ShowSettingsCommand));
            nativeMenu.Items.Add(CreateTrayMenuItem("ContextMenu_Exit", notifyIconViewModel.ExitApplicationCommand));

            _trayIcon = new TrayIcon
            {
                Icon = new WindowIcon(AssetLoader.Open(new Uri($"avares://Zalvimex.UI/Assets/logo_ico.ico"))),
                ToolTipText = "Zalvimex",
                Command = notifyIconViewModel.ShowWindowCommand,
                Menu = nativeMenu,
                IsVisible = true
            };

            TrayIcon.SetIcons(this, new TrayIcons
            {
                _trayIcon
            });
        }

        /// <summary>
        /// The header is bound to the localizer entry's Value property instead of copied once, so
        /// it follows that property.
        /// </summary>
        private static NativeMenuItem CreateTrayMenuItem(string resourceKey, System.Windows.Input.ICommand command)
        {
            var menuItem = new NativeMenuItem
            {
                Command = command
            };

            menuItem.Bind(NativeMenuItem.HeaderProperty, new ReflectionBinding("Value")
            {
                Source = Localizer.Instance.Entry(resourceKey)
            });

            return menuItem;
        }

        private async Task<CompatibilityResponse> CheckCompatibility(IZalvimexBusiness zalvimexBusiness)
        {
            var systemDetails = EnvHelpers.GetSystemDetails();
            var zalvimexUpdateService = _serviceProvider!.GetRequiredService<IZalvimexUpdateService>();
            var currentVersion = zalvimexUpdateService.GetCurrentBinaryVersionInUse();
            return await zalvimexBusiness.CheckCompatibility(systemDetails, currentVersion);
        }

        /// <summary>
        /// Runs as its own dispatcher job from InitializeAsync.
        /// </summary>
        private void SetCurrentCulture()
        {
            var langCode = _serviceProvider!
                .GetService<IOptionsMonitor<UserSettings>>()
                ?.CurrentValue?.GeneralSettings?.Lang;

            // An empty or missing language setting falls back to the thread's current culture. The
            // default culture is used when ChangeCulture reports failure or the code is unknown.
            bool isChangeSuccessful;
            try
            {
                // An unknown language code makes the CultureInfo constructor throw
                // CultureNotFoundException, caught below and treated as a failed change.
                isChangeSuccessful = CultureResources.ChangeCulture(string.IsNullOrEmpty(langCode)
                    ? Thread.CurrentThread.CurrentCulture
                    : new CultureInfo(langCode));
            }
            catch (CultureNotFoundException)
            {
                isChangeSuccessful = false;
            }
            if (!isChangeSuccessful)
            {
                CultureResources.ChangeCulture(Models.Settings.GeneralSettings.DefaultCulture());
            }
        }

        /// <summary>
        /// Only a successful logout switches to the login view; a failed one leaves the current
        /// view.
        /// </summary>
        public void OnLogoutCompleted(object? sender, LogoutEventArgs e)
        {
            if (e.IsSuccess)
            {
                this.ChangeMainWindowCurrentView<LoginViewModel>();
            }
        }

        /// <summary>
        /// Only a successful login switches to the devices view.
        /// </summary>
        public void OnLoginCompleted(object? sender, LoginEventArgs e)
        {
            if (e.IsSuccess)
            {
                this.ChangeMainWindowCurrentView<ConnectedDevicesViewModel>();
            }
        }

        /// <summary>
        /// Marshals the swap to the UI thread; TDataContext must be registered, or
        /// GetRequiredService throws inside the invoked action.
        /// </summary>
        private void ChangeMainWindowCurrentView<TDataContext>() where TDataContext : class
        {
            UiPlatform.Invoke(() =>
            {
                var mainWindowViewModel = _serviceProvider!.GetRequiredService<MainWindowViewModel>();
                var viewModel = _serviceProvider!.GetRequiredService<TDataContext>();
                mainWindowViewModel.CurrentViewModel = viewModel;
            });
        }

        /// <summary>
        /// Signals that the application is exiting.
        /// Safe to call multiple times.
        /// </summary>
        public void RaiseExiting()
        {
            // Exchange returns the old value, so only the first caller sees 0 and raises the
            // event.
            if (Interlocked.Exchange(ref _exiting, 1) == 0)
                UiPlatform.RaiseExiting();
        }

        public void StopHost()
        {
            // Only the first call proceeds; it raises exiting (a no-op if already done), removes
            // the tray icon, and blocks up to 5 seconds for the host to stop, then returns even if
            // stopping is unfinished. A null host, when exit comes before BuildHost, skips the
            // stop.
            if (Interlocked.Exchange(ref _hostStopped, 1) == 1) return;
            RaiseExiting();
            _trayIcon?.Dispose();
            _host?.StopAsync().Wait(TimeSpan.FromSeconds(5));
        }
    }
}
