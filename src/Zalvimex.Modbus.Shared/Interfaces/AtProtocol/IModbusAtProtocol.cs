/*
 * Transport contract for Modbus RTU exchanges with a device reached through a socket id. It covers
 * connecting, disconnecting and checking the link, and switching RTS on and off. Read timeouts and
 * retry counts can be changed and then restored. Data moves as word reads and writes at an offset,
 * single-bit writes, and raw command frames that return a response buffer. Sent and received
 * frames are raised as events, and the protocol is disposable.
 */
using Zalvimex.Modbus.Shared.Models.Events;

namespace Zalvimex.Modbus.Shared.Interfaces.AtProtocol
{
    public interface IModbusAtProtocol : IDisposable
    {
        event EventHandler<ModbusRtuMessageEventArgs>? OnModbusMessageSent;

        event EventHandler<ModbusRtuMessageEventArgs>? OnModbusMessageReceived;

        void SetMaxRetryCount(int maxRetryCount);

        void RestoreMaxRetryCount();

        string GetSocketDeviceID();

        bool IsConnected();

        bool ConnectProtocol(string socketId);

        void DisconnectProtocol();

        bool IsRTSEnabled();

        void EnableRTS();

        void DisableRTS();

        void SetReadTimeout(int msTimeout);

        void RestoreReadTimeout();

        bool ReadNMots(ushort count, ushort offset, out byte[] destBuffer);

        bool WriteNMots(ushort count, ushort offset, byte[] srcBuffer, bool hasResponse = true);

        bool WriteBit(ushort offset, byte value);

        bool SendCommand(byte[] txBuffer, out byte[] rxBuffer);
    }
}
