/*
 * Holds one device finition entry: an id, a required description and a required code of exactly
 * one character.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceFinitionDTO
{
    public int Id { get; set; }

    [Required]
    [StringLength(1, MinimumLength = 1)]
    public string Type { get; set; }

    [Required]
    public string Description { get; set; }
}
