using System.ComponentModel;

using Zalvimex.Modbus.Shared.Models;

namespace Zalvimex.Models.DeviceSettings;

/// <summary>
/// Resolves the device-settings model for a serial number.
/// </summary>
public delegate IDeviceSettingsModel DeviceSettingsResolver(string serialNumber);

/// <summary>
/// Settings for one device; HasChanges reports edits not yet saved, and PropertyChanged lets bound
/// views follow them.
/// </summary>
public interface IDeviceSettingsModel : INotifyPropertyChanged
{
    public bool HasChanges { get; }

    public bool LoadSettings(IAtDevice device);
    public bool SaveSettings(IAtDevice device);
}
