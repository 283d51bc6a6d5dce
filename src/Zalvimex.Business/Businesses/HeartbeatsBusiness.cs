using HeartBeatAPI.Domain.Models.DTOs;
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Services.Shared.Interfaces;

namespace Zalvimex.Business.Businesses
{
    /// <summary>
    /// Sends a liveness heartbeat for each connected device returned by the manager.
    /// </summary>
    public class HeartbeatsBusiness : IHeartbeatsBusiness
    {
        private readonly ILogger<HeartbeatsBusiness> _logger;
        private readonly IDevicesManager _devicesManager;
        private readonly IGatewayService _heartbeatsService;

        public HeartbeatsBusiness(ILogger<HeartbeatsBusiness> logger,
                                  IDevicesManager devicesManager,
                                  IGatewayService heartbeatsService)
        {
            _logger = logger;
            _devicesManager = devicesManager;
            _heartbeatsService = heartbeatsService;
        }

        /// <summary>
        /// Sends a heartbeat to the server for every device currently connected and
        /// linked to a server-side serial, so the server knows they're still alive/reachable.
        /// </summary>
        public async Task SendHeartbeatsAsync()
        {
            IEnumerable<string> allSns = _devicesManager.GetConnectedSerialNumbersAndComplete();

            foreach (string sn in allSns)
            {
                // Fire-and-forget: the task is discarded, so posts run concurrently and their
                // failures are never observed or logged here. The method returns before any post
                // has finished.
                _ = _heartbeatsService.PostHeartbeatAsync(new BaseHeartBeatDTO()
                {
                    SerialNumber = sn
                });
            }
        }
    }
}
