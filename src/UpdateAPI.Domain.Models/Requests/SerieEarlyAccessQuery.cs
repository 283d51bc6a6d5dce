/*
 * Requests an early-access setting for the series with the given serial.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.Requests;

public class SerieEarlyAccessQuery
{
    [Required]
    public string SerieSN { get; set; }

    [Required]
    public bool IsEarlyAccessAllowed { get; set; }
}
