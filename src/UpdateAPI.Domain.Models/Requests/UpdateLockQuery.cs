/*
 * Asks to set a lock status on the given version; both values are required text.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.Requests;

public class UpdateLockQuery
{
    [Required]
    public string Version { get; set; }

    [Required]
    public string LockStatus { get; set; }
}
