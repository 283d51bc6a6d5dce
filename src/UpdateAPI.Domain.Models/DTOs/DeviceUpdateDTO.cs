/*
 * Extends the inherited link-and-details payload with an optional requested version.
 */
namespace UpdateAPI.Domain.Models.DTOs;

public class DeviceUpdateDTO : UpdateLinkDTO
{
    public string? RequestedVersion { get; set; }
}
