/*
 * Holds one device configuration entry: an id, a required description and a required code of
 * exactly two characters.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceConfigurationDTO
{
    public int Id { get; set; }

    [Required]
    [StringLength(2, MinimumLength = 2)]
    public string Type { get; set; }

    [Required]
    public string Description { get; set; }
}
