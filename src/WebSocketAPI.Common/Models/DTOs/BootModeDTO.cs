/*
 * Adds nothing to BaseTimeoutDTO; only its type sets it apart from ApplicationModeDTO.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public class BootModeDTO : BaseTimeoutDTO
{
}
