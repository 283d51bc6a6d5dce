/*
 * Contract for posting a device serial number with X/Y coordinates. NoOutputService means success
 * depends on the status alone.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Requests.GeolocationsService;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IGeolocationsService
{
    Task<GenericCallResult<NoOutputService>> PostLocationAsync(DeviceGeolocationFormPost deviceGeolocationFormPost);
}
