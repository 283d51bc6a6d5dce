/*
 * Holds the host operating system's details as nullable strings, each null until set.
 */
namespace Zalvimex.Common.Shared.Models;

public class OperatingDetails {
    public string? Caption { get; set; }
    public string? Build { get; set; }
    public string? Version { get; set; }
    public string? Architecture { get; set; }
    public string? Language { get; set; }
    public string? Type { get; set; }
}
