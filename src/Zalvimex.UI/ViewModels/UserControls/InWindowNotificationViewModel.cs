/*
 * Keeps the list of banners shown inside the window and fills it from device-update, compatibility
 * and logging events. Each banner's Name acts as its key: handlers add entries under fixed or
 * per-device names and later remove them by that name, and the two generated commands let the view
 * close a banner or run its action. Device updates and compatibility checks also raise a toast
 * through NotificationHelpers; the debug-log banner does not.
 */
namespace Zalvimex.ViewModels.UserControls;

using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Localization;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Common.Shared;
using Zalvimex.Logging.Helpers;
using Zalvimex.Logging.Models.Events;
using Zalvimex.Models;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.ViewModels.Helpers;

public partial class InWindowNotificationViewModel : ObservableObject
{
    private readonly IDevicesManager _devicesManager;
    private readonly IZalvimexManager _zalvimexManager;
    private readonly IStringLocalizer<Resources> _stringLocalizer;

    /// <summary>
    /// The view binds to the generated Notifications property, and new banners are appended in
    /// arrival order.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<InWindowNotification> notifications = new UiObservableCollection<InWindowNotification>();

    private readonly object _notificationsLock = new();

    public InWindowNotificationViewModel(
        IDevicesManager devicesManager,
        IStringLocalizer<Resources> stringLocalizer,
        IZalvimexManager zalvimexManager) {
        _devicesManager = devicesManager;
        _stringLocalizer = stringLocalizer;
        _zalvimexManager = zalvimexManager;

        // Subscription at UI layer (component level - Modbus Serial)
        _devicesManager.OnBackgroundTaskStarted += OnBackgroundTaskStarted;
        _devicesManager.OnBackgroundTaskCompleted += OnBackgroundTaskCompleted;

        // Subscription at UI layer (Zalvimex level)
        _zalvimexManager.OnZalvimexCompatibilityError += OnZalvimexCompatibilityError;
        _zalvimexManager.OnZalvimexCompatibilityWarning += OnZalvimexCompatibilityWarning;

        // Subscription at UI layer (Logging level)
        LogHelpers.OnRootLevelChanged += OnRootLevelChanged;
    }

    #region Commands

    /// <summary>
    /// Close a specific notification by its name
    /// </summary>
    [RelayCommand]
    public void CloseNotification(string name) {
        RemoveNotificationByName(name);
    }

    /// <summary>
    /// Execute the action associated with a specific notification by its name
    /// </summary>
    [RelayCommand]
    public async Task ExecuteNotificationAction(string name) {
        // Looks up the banner by Name and takes the first match, so if two banners share a name
        // only the earlier one's action runs. No match or a null Action does nothing.
        InWindowNotification? notification = Notifications.FirstOrDefault(n => n.Name == name);

        if (notification != null && notification.Action != null) {
            await notification.Action();
        }
    }

    #endregion

    #region Default methods

    private void RemoveNotificationByName(string name) {
        // Collection.Remove matches through Equals, so this new instance holding only the name
        // removes an entry only if InWindowNotification equality compares on Name. When nothing
        // matches, the list is unchanged and no error is raised.
        Notifications.Remove(new InWindowNotification { Name = name });
    }

    #endregion

    #region Trigered methods

    public void OnBackgroundTaskStarted(object? sender, BackgroundTaskProgressDataEventArgs e) {
        // Only UpdateDevice tasks produce a banner; any other task type has no effect.
        switch (e.BackgroundTaskType) {
            case BackgroundTaskType.UpdateDevice:
                // The name is built from the serial number, so serial 1234 gives update_1234.
                // OnBackgroundTaskCompleted removes the banner under that same key.
                Notifications.Add(new InWindowNotification { Closable = false, Name = "update_" + e.SerialNumber, Message = _stringLocalizer["AlertUser_UpdateInProgressMessage", e.SerialNumber!], Level = InWindowNotification.InWindowNotificationLevel.Warning });
                NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning, _stringLocalizer["AlertUser_UpdateInProgressTitle"], _stringLocalizer["AlertUser_UpdateInProgressMessage", e.SerialNumber!], false);
                break;
        }
    }
    public void OnBackgroundTaskCompleted(object? sender, BackgroundTaskProgressDataEventArgs e) {
        switch (e.BackgroundTaskType) {
            case BackgroundTaskType.UpdateDevice:
                RemoveNotificationByName("update_" + e.SerialNumber);
                break;
        }
    }
    public void OnZalvimexCompatibilityError(object? sender, ZalvimexCompatibilityCheckEventArgs e) {
        Notifications.Add(new InWindowNotification { Closable = false, Name = "compatibility_error", Message = e.Message, Level = InWindowNotification.InWindowNotificationLevel.Error });
        // The toast adds the link after the message, while the banner shows the message alone and
        // is not closable.
        NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error, _stringLocalizer["AlertUser_CompatibilityError"], e.Message + " : " + e.MessageLink, false);
    }

    public void OnZalvimexCompatibilityWarning(object? sender, ZalvimexCompatibilityCheckEventArgs e) {
        // Marked closable, unlike the error banner.
        Notifications.Add(new InWindowNotification { Closable = true, Name = "compatibility_warning", Message = e.Message, Level = InWindowNotification.InWindowNotificationLevel.Warning });
        NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning, _stringLocalizer["AlertUser_CompatibilityWarning"], e.Message, false);
    }
    public void OnRootLevelChanged(object? sender, RootLevelEventArgs e) {
        if (e.LogLevel == LogHelpers.LogLevels.DEBUG) {
            // The Any check keeps a single debug banner when DEBUG is reported more than once.
            if (!Notifications.Any(n => n.Name == "log_debug")) {
                Notifications.Add(new InWindowNotification { Closable = false, Name = "log_debug", Message = _stringLocalizer["AlertUser_DebugModeMessage"], Level = InWindowNotification.InWindowNotificationLevel.Warning });
            }
        }
        
        // Only INFO removes the banner; any other level leaves the list as it is.
        if (e.LogLevel == LogHelpers.LogLevels.INFO) {
            RemoveNotificationByName("log_debug");
        }
    }

    #endregion
}
