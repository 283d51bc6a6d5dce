/*
 * Describes one update. Its text fields cover the subject, name, version, hash and lock state,
 * plus the release and last-GA users and dates. The size is held as an unsigned 64-bit number.
 */
namespace UpdateAPI.Domain.Models.DTOs;

public class UpdateDetailsDTO
{
    public string Subject { get; set; }
    public string Name { get; set; }
    public string ReleaseUserUid { get; set; }
    public string ReleaseUser { get; set; }
    public string ReleaseDate { get; set; }
    public string Hash { get; set; }
    public string Version { get; set; }
    public string Lock { get; set; }
    public string LastGaUserUid { get; set; }
    public string LastGaUser { get; set; }
    public string LastGaDate { get; set; }
    public ulong Size { get; set; }
}
