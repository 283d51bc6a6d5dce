/*
 * Empty payload whose only field, TimeoutMs, comes from BaseTimeoutDTO.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public class ApplicationModeDTO : BaseTimeoutDTO
{

}
