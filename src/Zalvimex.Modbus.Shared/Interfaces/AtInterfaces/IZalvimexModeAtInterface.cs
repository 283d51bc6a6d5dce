/*
 * Command group that reads and sets the tool's mode as a ToolModes value.
 */
using Zalvimex.Modbus.Shared.Models.Enums.ZalvimexModeAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IZalvimexModeAtInterface : IAtInterface
    {
        bool ReadToolMode(out ToolModes toolMode);

        bool SetToolMode(ToolModes mode);
    }
}
