/*
 * Contract for marking devices busy or idle, keyed by protocol id or serial number.
 */
namespace Zalvimex.Services;

public interface IDeviceActivity
{
    public bool AnyBusy { get; }
    public event EventHandler Changed;
    public void SetBusy(string protocolId, string serialNumber);
    public void SetIdle(string protocolId);
    public void SetIdleBySerialNumber(string serialNumber);
}
