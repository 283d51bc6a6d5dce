namespace Zalvimex.Services;

public interface IWindowService
{
    public void ShowMainWindow();
    /// <summary>
    /// Tab index defaults to the first tab.
    /// </summary>
    public void ShowSettings(int selectedTabIndex = 0);

    /// <summary>
    /// Opens the settings window for a single device, keyed by its serial number,
    /// working on its COM port <paramref name="comPort"/>.
    /// </summary>
    public void ShowDeviceSettings(string serialNumber, string comPort);

    /// <summary>
    /// Closes the settings window of the device on <paramref name="comPort"/>, if any.
    /// </summary>
    public void CloseDeviceSettings(string comPort);

    /// <summary>
    /// Same prompts as IDialogService, offered here for callers that already hold the window
    /// service.
    /// </summary>
    public Task<bool> ConfirmAsync(string message);
    public Task InformAsync(string message);

    /// <summary>
    /// Asks for confirmation and runs <paramref name="onConfirmed"/> only when the user confirms.
    /// </summary>
    public Task<bool> ConfirmThenAsync(string message, Func<Task> onConfirmed);

    /// <summary>Opens the QR scan view; calls back with the scanned text.</summary>
    public void ShowQrScan(Action<string> onScanned);

    /// <summary>
    /// Shows the authorization flow for the given link, with a message naming who the app is acting
    /// as.
    /// </summary>
    public void ShowDeviceAuthorization(DeviceFlowLink link, string actingAsMessage);
}
