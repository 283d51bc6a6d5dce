namespace Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface
{
    /// <summary>
    /// Each memory entry pairs an id with a shift value used for that memory.
    /// </summary>
    public readonly record struct UpdatesAvailableDto(bool IncludeApplicationUpdate, IReadOnlyCollection<(uint id, byte parShiftRight)> Memories);
}
