using System;
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Modbus.Shared.Models.Events;

/// <summary>
/// Progress or completion of a background task for one device, identified by protocol and serial
/// number.
/// </summary>
public class BackgroundTaskProgressDataEventArgs : EventArgs
{
    public required string ProtocolId { get; set; }
    public required string SerialNumber { get; set; }
    
    public BackgroundTaskType BackgroundTaskType { get; set; }
    public int ProgressPercent { get; set; }
    public string ProgressAdditionalInformation { get; set; }
    public bool NotifyUser { get; set; }
    public string Error { get; set; }
    public string SuccessMessage { get; set; }

    /// <summary>
    /// Indicates disconnecting device once the background operation is completed is required. <br />
    /// Defaults to true. True indicates a disconnect need. False indicates no disconnect is required.
    /// </summary>
    public bool HandleDisconnect { get; set; } = true;
}
