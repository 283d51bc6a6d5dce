/*
 * Task state sent with the task notifications; Name is required, and the other strings may be
 * null.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public class DeviceTaskDTO
{
    public string Name { get; set; } = null!;
    public int Percent { get; set; }
    public string? AdditionalInformation { get; set; }
    public bool IsSuccess { get; set; }
    public string? Error { get; set; }
    public string? Success { get; set; }
}
