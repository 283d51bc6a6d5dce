using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface;

namespace Zalvimex.Models.DeviceSettings;

/// <summary>
/// Settings of a trolley device: its Wi-Fi channel, read from and written to the device's Wi-Fi
/// settings.
/// </summary>
public partial class DctrSettings : ObservableObject, IDeviceSettingsModel
{
    private WifiSettingsDTO _loadedSettings;

    public List<byte> WifiChannels { get; } = Enumerable.Range(1, 13).Select(c => (byte)c).ToList();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    public byte selectedWifiChannel;

    public bool HasChanges => SelectedWifiChannel != _loadedSettings.fByCanal;

    /// <summary>
    /// False when the device reports no Wi-Fi settings.
    /// </summary>
    public bool LoadSettings(IAtDevice device)
    {
        if (device.WifiSettings is not { } settings)
        {
            return false;
        }

        _loadedSettings = settings;
        SelectedWifiChannel = settings.fByCanal;
        OnPropertyChanged(nameof(HasChanges));
        return true;
    }

    public bool SaveSettings(IAtDevice device)
    {
        var settings = _loadedSettings;
        settings.fByCanal = SelectedWifiChannel;
        return device.SetWifiSettings(settings);
    }
}
