/*
 * Update command group that reads block-size and flash layout information and writes raw bytes at
 * a memory address.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IUpdateAtInterface : IAtInterface
    {
        bool GetInfo(out UpdateInformationDTO info);

        bool WriteMemory(uint address, byte[] src, int length);
    }
}
