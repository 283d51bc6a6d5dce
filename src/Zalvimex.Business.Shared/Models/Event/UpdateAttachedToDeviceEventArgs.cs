/*
 * Event data pairing a required serial number with a list of device updates that is not required.
 */
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Business.Shared.Models.Event;

public class UpdateAttachedToDeviceEventArgs : EventArgs
{
    public required string SerialNumber { get; set; }
    public List<DeviceUpdateDTO> Updates { get; set; }
}
