using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Modbus.Shared.Models;

namespace Zalvimex.Models.DeviceSettings;

/// <summary>
/// Settings of a device that has none to edit: nothing changes and nothing is written.
/// </summary>
public partial class DefaultSettings : ObservableObject, IDeviceSettingsModel
{
    public bool HasChanges => false;

    public bool LoadSettings(IAtDevice device) => true;

    public bool SaveSettings(IAtDevice device) => true;
}
