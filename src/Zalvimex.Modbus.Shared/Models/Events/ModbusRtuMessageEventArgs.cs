/*
 * Event data recording one Modbus RTU frame read or written on a port, with its timestamp and its
 * bytes rendered as text.
 */
using System;
using System.Linq;

namespace Zalvimex.Modbus.Shared.Models.Events
{
    public class ModbusRtuMessageEventArgs : EventArgs
    {
        public enum MessageTypes
        {
            Read,
            Write
        }

        public ModbusRtuMessageEventArgs(
            string portName, DateTime messageDate, MessageTypes messageType, byte[] buffer, int count)
        {
            ComPortName = portName;
            MessageDate = messageDate;
            MessageType = messageType;
            // Only the first count bytes are kept, formatted as hyphen-separated hex; for example,
            // bytes 01 03 00 with count 2 give "01-03".
            Command = BitConverter.ToString(buffer.Take(count).ToArray());
        }

        public MessageTypes MessageType { get; }

        public DateTime MessageDate { get; }

        public string Command { get; }

        public string ComPortName { get; }
    }
}
