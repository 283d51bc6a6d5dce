/*
 * Contract for requesting update links from version lists keyed by serial number, optionally
 * forcing the latest version. It also posts one update history line.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using System.Collections.Generic;
using System.Threading.Tasks;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IUpdatesService
{
    Task<GenericCallResult<List<DeviceUpdateDTO>>> GetUpdateLinkAsync(Dictionary<string, List<string>> seriesSNVersion, bool ForceUpdateToLatest = false);

    Task<GenericCallResult<NoOutputService>> PostUpdateHistoryLineAsync(UpdateHistoryDTO historyLine);
}
