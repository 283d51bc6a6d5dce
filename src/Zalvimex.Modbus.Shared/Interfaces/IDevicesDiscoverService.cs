/*
 * Discovery service that raises events when COM ports connect or disconnect. Discovery can be
 * started and stopped, and a per-port check tells whether a port is an RTS device.
 */
using Zalvimex.Modbus.Shared.Models.Events;

namespace Zalvimex.Modbus.Shared.Interfaces
{
    public interface IDevicesDiscoverService
    {
        event EventHandler<ComPortEventArgs>? OnComPortConnected;

        event EventHandler<ComPortEventArgs>? OnComPortDisconnected;

        void StartDiscover();

        void StopDiscover();

        bool IsRtsComDevice(string portName);
    }
}
