/*
 * Contract for reporting a connected device, which returns blacklist, update and validity data,
 * and for fetching one Serie by serial number.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface ISeriesService
{
    Task<GenericCallResult<SeriesConnectedOutputData>> PostConnectDeviceAsync(SeriesConnectedPostData seriesConnectedPostData);

    Task<GenericCallResult<Serie>> GetSerieAsync(string serialNumber);
}
