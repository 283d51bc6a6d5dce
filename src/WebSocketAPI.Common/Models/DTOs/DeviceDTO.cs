/*
 * Identifies a device only by a serial number, which may be null.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public class DeviceDTO
{
    public string? SerialNumber { get; set; }
}
