/*
 * Command group that passes an UpdatesAvailableDto describing new updates to the device.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IUpdateAvailableAtInterface : IAtInterface
    {
        bool SetNewUpdatesAsAvailable(UpdatesAvailableDto freshUpdates);
    }
}
