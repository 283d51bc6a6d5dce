/*
 * Describes one line version: its name (empty by default), an early-access flag and an optional
 * date held as text.
 */
namespace UpdateAPI.Domain.Models.DTOs;

public class LineVersionDTO
{
    public string VersionName { get; set; } = string.Empty;
    public bool IsEarlyAccess { get; set; }
    public string? ReleaseDate { get; set; }
}
