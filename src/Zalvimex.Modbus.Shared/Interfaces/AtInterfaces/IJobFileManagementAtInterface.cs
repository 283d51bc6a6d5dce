/*
 * Applies a FileManagementDTO action, given by group, action code and name, and reports success.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IJobFileManagementAtInterface : IAtInterface
    {
        bool ManageFile(FileManagementDTO fileAction);
    }
}
