/*
 * Carries a raw command string plus the inherited TimeoutMs.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public class ModbusCommandDTO : BaseTimeoutDTO
{
    public string RawCommand { get; set; } = null!;
}
