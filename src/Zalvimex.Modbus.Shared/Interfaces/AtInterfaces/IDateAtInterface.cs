/*
 * Command group that writes a DateDTO to the device and reports success.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.DateAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IDateAtInterface : IAtInterface
    {
        bool WriteDate(DateDTO date);
    }
}
