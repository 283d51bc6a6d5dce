namespace Zalvimex.Common.Shared.Models;

/// <summary>
/// Defines how connected devices are displayed in the main view.
/// </summary>
public enum DevicesDisplayMode
{
    /// <summary>
    /// Display devices using a synthetic tree structure.
    /// </summary>
    Synthetic,

    /// <summary>
    /// Display devices as cards/tiles.
    /// </summary>
    Cards
}
