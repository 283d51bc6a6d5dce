/*
 * Holds one device type entry: an id, a required description and a required code of exactly four
 * characters.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceTypeDTO
{
    public int Id { get; set; }

    [Required]
    [StringLength(4, MinimumLength = 4)]
    public string Type { get; set; }

    [Required]
    public string Description { get; set; }
}
