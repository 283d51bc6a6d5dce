/*
 * Event data holding a required message and an optional, nullable link.
 */
namespace Zalvimex.Business.Shared.Models.Event;

public class ZalvimexCompatibilityCheckEventArgs : EventArgs
{
    public required string Message { get; set; }
    public string? MessageLink { get; set; }
}
