/*
 * Contract for patching and fetching the user configuration. Patching returns only a
 * ServiceCallResult status, while fetching wraps the LocalConfigurationDTO in a GenericCallResult.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Requests.Configuration;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IConfigurationsService
{
    Task<ServiceCallResult> PatchUserConfigurationAsync(LocalConfigurationDTO configuration);

    Task<GenericCallResult<LocalConfigurationDTO>> GetUserConfigurationAsync();
}
