/*
 * Core command group that checks a compatibility code, switches between boot and application, and
 * acknowledges database memory writes.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.ZalvimexModeAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IStandardAtInterface : IAtInterface
    {
        bool IsCompatible(ushort code);

        bool JumpBoot();

        bool JumpApplication();

        bool DatabaseWriteMemoryACK();
    }
}
