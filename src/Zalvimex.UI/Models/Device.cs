/*
 * Observable model of one device whose identity, for equality and hashing, is its ProtocolId
 * alone, so two instances with different names or versions still compare equal; each new instance
 * starts with an idle BackgroundTask.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Zalvimex.Models;

public partial class Device : ObservableObject, IEquatable<Device>
{
    [ObservableProperty]
    public string protocolId;

    [ObservableProperty]
    public string serialNumber;

    [ObservableProperty]
    public string softwareVersion;

    [ObservableProperty]
    public string databaseVersion;

    [ObservableProperty]
    public string displayName;

    [ObservableProperty]
    public BackgroundTask backgroundTask;

    [ObservableProperty]
    public bool isUpdateAvailable;

    [ObservableProperty]
    public string availableUpdateVersion = string.Empty;

    [ObservableProperty]
    public bool isSeriesFetched;

    [ObservableProperty]
    public DeviceValidity deviceValidity;

    [ObservableProperty]
    public bool hasSettings;

    public Device()
    {
        BackgroundTask = new BackgroundTask()
        {
            InProgress = false
        };
    }

    public bool Equals(Device other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        // Only ProtocolId is compared; two null ProtocolIds count as equal.
        return ProtocolId == other.ProtocolId;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact type check keeps an instance of a derived type from equalling a plain Device.
        if (obj.GetType() != GetType()) return false;

        return Equals((Device)obj);
    }

    /// <summary>
    /// Matches Equals by hashing ProtocolId only; a null ProtocolId throws here, so it must be set
    /// before the device goes into a hash set or dictionary.
    /// </summary>
    public override int GetHashCode() => 
        ProtocolId.GetHashCode();

}
