/*
 * Asks for an update for a subject at its current software version, with an option to force the
 * latest.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.Requests;

public class UpdateQuery
{
    [Required]
    public string Subject { get; set; }

    [Required]
    public string CurrentSoftwareVersion { get; set; }

    public bool ForceUpdateToLatest { get; set; }
}
