/*
 * Event data naming the serial COM port that the event concerns.
 */
using System;

namespace Zalvimex.Modbus.Shared.Models.Events;

public class ComPortEventArgs : EventArgs
{
    public required string comPort { get; set; }
}
