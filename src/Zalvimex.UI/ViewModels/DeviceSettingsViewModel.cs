using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Common.Shared;
using Zalvimex.Models.DeviceSettings;
using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Services;
using Zalvimex.ViewModels.Helpers;

namespace Zalvimex.ViewModels;

/// <summary>
///     Manages the device settings.
/// </summary>
public partial class DeviceSettingsViewModel : ObservableObject
{
    #region Private Vars

    private readonly ILogger<DeviceSettingsViewModel> _logger;
    private readonly IStringLocalizer<Resources> _stringLocalizer;
    private readonly DeviceSettingsResolver _deviceSettingsResolver;
    private readonly IDevicesManager _devicesManager;
    private readonly IDevicesDiscoverService _deviceDiscoverService;
    private readonly IServiceProvider _serviceProvider;

    #endregion

    #region Constructors

        /// <summary>
    ///     Initializes a new instance of the <see cref="DeviceSettingsViewModel" /> class.
    /// </summary>
    public DeviceSettingsViewModel(ILogger<DeviceSettingsViewModel> logger,
        IStringLocalizer<Resources> stringLocalizer, DeviceSettingsResolver deviceSettingsResolver,
        IDevicesManager devicesManager, IDevicesDiscoverService deviceDiscoverService,
        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _stringLocalizer = stringLocalizer;
        _deviceSettingsResolver = deviceSettingsResolver;
        _devicesManager = devicesManager;
        _deviceDiscoverService = deviceDiscoverService;
        _serviceProvider = serviceProvider;

        _devicesManager.OnBackgroundTaskStarted += OnBackgroundTaskStarted;
        _devicesManager.OnBackgroundTaskCompleted += OnBackgroundTaskCompleted;
        _devicesManager.OnDeviceEjected += OnDeviceEjected;
        _deviceDiscoverService.OnComPortDisconnected += OnComPortDisconnected;
    }

    #endregion

    #region Observable Properties

    /// <summary>
    ///     Gets or sets a value representing the device serial number
    /// </summary>
    [ObservableProperty] public string serialNumber;

    /// <summary>
    ///     Gets or sets a value indicating whether the device settings can be saved.
    /// </summary>
    [ObservableProperty] 
    [NotifyCanExecuteChangedFor(nameof(SaveDeviceSettingsCommand))]
    public bool canSaveDeviceSettings;

    public string ComPort;

    /// <summary>
    ///     Gets or sets the device settings.
    /// </summary>
    [ObservableProperty] public IDeviceSettingsModel deviceSettings;

    #endregion

    #region Public Methods

    public void ResolveDeviceSettings(string deviceSerialNumber, string comPort)
    {
        SerialNumber = deviceSerialNumber;
        ComPort = comPort;
        
        // The resolver is set first, so the PropertyChanged subscription moves to the new model
        // before loading fills it.
        DeviceSettings = _deviceSettingsResolver(deviceSerialNumber);

        var deviceModel = _devicesManager.GetDeviceBySerialNumber(SerialNumber);

        if (deviceModel is null) return;

        // Saving is allowed only when the settings loaded from the device; if no device matches,
        // CanSaveDeviceSettings keeps its old value.
        CanSaveDeviceSettings = DeviceSettings.LoadSettings(deviceModel.AtDevice);
    }

    #endregion

    #region Event Methods

    /// <summary>
    ///     Moves the property changed subscription from the old device settings model to the new one.
    /// </summary>
    /// <param name="oldValue">The previous device settings model.</param>
    /// <param name="newValue">The new device settings model.</param>
    partial void OnDeviceSettingsChanged(IDeviceSettingsModel oldValue, IDeviceSettingsModel newValue)
    {
        // Unsubscribing from the old model keeps a replaced model from still updating this
        // command.
        if (oldValue != null)
        {
            oldValue.PropertyChanged -= OnDeviceSettingsPropertyChanged;
        }

        if (newValue != null)
        {
            newValue.PropertyChanged += OnDeviceSettingsPropertyChanged;
        }
    }

    /// <summary>
    ///     Retrieve an event when a property of the device settings model changes.
    /// </summary>
    private void OnDeviceSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only HasChanges affects whether Save can run, so other property changes do not refresh
        // the command.
        if (e.PropertyName == nameof(IDeviceSettingsModel.HasChanges))
        {
            SaveDeviceSettingsCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    ///     Determines whether the device settings can be saved.
    /// </summary>
    /// <returns><c>true</c> when saving is allowed and the settings have changes.</returns>
    private bool CanExecuteSaveDeviceSettings()
    {
        // Both conditions must hold: the device is not busy and the user has edited something.
        // Without a model, Save cannot run.
        if (!CanSaveDeviceSettings)
        {
            return false;
        }

        return DeviceSettings?.HasChanges ?? false;
    }

    /// <summary>
    ///     Save the changed values of the device settings.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteSaveDeviceSettings))]
    public void SaveDeviceSettings()
    {
        if (DeviceSettings is null) return;

        var deviceModel = _devicesManager.GetDeviceBySerialNumber(SerialNumber);
        
        if (deviceModel is null) return;
        
        // The settings are reloaded only after a successful save, so the model then matches what
        // the device holds.
        if (DeviceSettings.SaveSettings(deviceModel.AtDevice))
        {
            DeviceSettings.LoadSettings(deviceModel.AtDevice);
        }
    }

    /// <summary>
    ///     Disable modification of the settings when the device is writing config to the device.
    /// </summary>
    private void OnBackgroundTaskStarted(object? sender, BackgroundTaskProgressDataEventArgs e)
    {
        if (e.SerialNumber == SerialNumber)
        {
            // Saving is locked while a task runs for this serial number, and only a completed task
            // reloads the settings and unlocks it.
            UiPlatform.Invoke(() => { CanSaveDeviceSettings = false; });
        }
    }

    private void OnBackgroundTaskCompleted(object? sender, BackgroundTaskProgressDataEventArgs e)
    {
        // Without a loaded settings model there is nothing to reload, so saving stays locked.
        if (DeviceSettings is null) return;

        if (e.SerialNumber == SerialNumber)
        {
            UiPlatform.Invoke(() =>
            {
                var deviceModel = _devicesManager.GetDeviceBySerialNumber(SerialNumber);
                
                if (deviceModel is null) return;
                
                // The settings are reloaded after the task because it may have written the config;
                // the load result decides whether saving is allowed again.
                CanSaveDeviceSettings = DeviceSettings.LoadSettings(deviceModel.AtDevice);
            });
        }
    }

    private void OnComPortDisconnected(object? sender, ComPortEventArgs e)
    {
        if (ComPort == e.comPort)
        {
            // The window is looked up by port, so this closes the settings window that belongs to
            // the port that went away.
            UiPlatform.Invoke(() => MainWindowHelpers.CloseDeviceSettingsWindow(_serviceProvider, ComPort));
        }
    }
    
    private void OnDeviceEjected(object? sender, DeviceEjectedEventArgs e)
    {
        // An ejection can name either the port or the serial number, so both are compared against
        // this window's device.
        if (e.ProtocolIdOrSerialNumber == ComPort || e.ProtocolIdOrSerialNumber == SerialNumber)
        {
            UiPlatform.Invoke(() => MainWindowHelpers.CloseDeviceSettingsWindow(_serviceProvider, ComPort));
        }
    }

    #endregion
}
