/*
 * Payload describing the installation for a compatibility check: ZalvimexOuid, application
 * version, Windows version, type and caption, architecture and OS language, all required. Sign
 * stays empty unless set.
 */
using System.Security.Cryptography;

namespace Zalvimex.Services.Shared.Models.Requests.Compatibility;

public class CompatibilityRequest
{
    public required string ZalvimexOuid { get; set; }
    public required string ZalvimexVersion { get; set; }
    public required string WindowsVersion { get; set; }
    public required string WindowsType { get; set; }
    public required string WindowsCaption { get; set; }
    public required string Architecture { get; set; }
    public required string OSLanguage { get; set; }
    public string Sign { get; set; } = string.Empty;
}
