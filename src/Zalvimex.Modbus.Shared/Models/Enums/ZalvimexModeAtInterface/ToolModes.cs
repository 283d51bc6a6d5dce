/*
 * Names the tool's modes, with None at -1, outside the 0 to 2 range.
 */
namespace Zalvimex.Modbus.Shared.Models.Enums.ZalvimexModeAtInterface
{
    public enum ToolModes
    {
        None = -1,
        Standby = 0,
        Charge = 1,
        Zalvimex = 2
    }
}
