using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Requests.GeolocationsService;

namespace Zalvimex.Business.Businesses
{
    /// <summary>
    /// Resolves a device by serial number and forwards a location point for it. Devices that are
    /// unknown or have no server-side serial are silently ignored, with no log entry.
    /// </summary>
    public class GeolocationsBusiness : IGeolocationsBusiness
    {
        private readonly ILogger<GeolocationsBusiness> _logger;
        private readonly IDevicesManager _devicesManager;
        private readonly IGatewayService _gatewayService;

        public GeolocationsBusiness(ILogger<GeolocationsBusiness> logger,
                                    IGatewayService gatewayService,
                                    IDevicesManager devicesManager)
        {
            _logger = logger;
            _gatewayService = gatewayService;
            _devicesManager = devicesManager;
        }

        /// <summary>
        /// Sends a geolocation point to the server on behalf of a managed device.        
        ///
        /// Call flow:
        ///   - Resolve the device from the serial number, bail out early if it's unknown
        ///     or not linked to a server-side serial.
        ///   - POST the coordinates to the gateway.
        /// </summary>
        public async Task SendGeolocationAsync(string serialNumber, double longitude, double latitude)
        {
            var device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
            if (device == null)
                return;

            if (device.Serie == null)
                return;

            // The server receives the serial from device.Serie, not the serial passed in.
            // Longitude goes in X and latitude in Y, so swapping them would misplace the point.
            await _gatewayService.PostLocationAsync(new DeviceGeolocationFormPost
            {
                SerialNumber = device.Serie.SerialNumber,
                X = longitude,
                Y = latitude
            });
        }
    }
}
