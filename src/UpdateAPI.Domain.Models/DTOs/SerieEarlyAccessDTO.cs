/*
 * Carries a single flag that says whether early access is allowed.
 */
namespace UpdateAPI.Domain.Models.DTOs;

public class SerieEarlyAccessDTO
{
    public bool IsEarlyAccessAllowed { get; set; }
}
