/*
 * Single gateway contract that combines every service interface listed here. It adds a health
 * endpoint URI, a health check that expects no body, and a compatibility check that returns a
 * CompatibilityResponse.
 */
using System;
using System.Threading.Tasks;
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IGatewayService : IGeolocationsService, IHeartbeatsService, IJobsService, IGraphsService, ILogsService, ISeriesService, IUpdatesService, IConfigurationsService
{
    Uri GetHealthUri();
    Task<GenericCallResult<NoOutputService>> GetHealthAsync();

    Task<GenericCallResult<CompatibilityResponse>> GetCompatibility(CompatibilityRequest requestData);
}
