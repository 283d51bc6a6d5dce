/*
 * Holds the TimeoutMs value inherited by the boot-mode, application-mode and Modbus payloads.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public abstract class BaseTimeoutDTO
{
    public int TimeoutMs { get; set; }
}
