/*
 * Describes one available device update; MediaLink, Name and Version are non-null, while Hash is
 * optional.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs;

[TranspilationSource]
public class DeviceUpdateDTO
{
    public string MediaLink { get; set; } = null!;

    public string Name { get; set; } = null!;
    public string Version { get; set; } = null!;
    public string? Hash { get; set; }
}
