/*
 * Filters versions by an optional search string.
 */
namespace UpdateAPI.Domain.Models.Requests;

public class VersionsFilter
{
    public string? Search { get; set; }
}
