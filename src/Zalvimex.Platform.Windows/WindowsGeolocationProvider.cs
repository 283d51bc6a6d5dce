/*
 * Returns the device's current latitude and longitude from one Windows Geolocator held per
 * instance. It returns null when location access is denied, the request is cancelled or anything
 * else fails; errors are logged, never thrown.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Common.Shared.Platform;
using System;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// Windows.Devices.Geolocation based geolocation.
    /// </summary>
    [SupportedOSPlatform("windows10.0.19041.0")]
    public class WindowsGeolocationProvider : IGeolocationProvider
    {
        private readonly ILogger<WindowsGeolocationProvider> _logger;
        private readonly global::Windows.Devices.Geolocation.Geolocator _geolocator = new();

        public WindowsGeolocationProvider(ILogger<WindowsGeolocationProvider> logger)
        {
            _logger = logger;
        }

        public async Task<GeoPosition?> GetPositionAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // AsTask ties the token to the WinRT operation, so cancelling the token aborts the
                // request; the request then lands in the general catch and returns null.
                var location = await _geolocator.GetGeopositionAsync().AsTask(cancellationToken);
                global::Windows.Devices.Geolocation.BasicGeoposition position = location.Coordinate.Point.Position;
                return new GeoPosition(position.Latitude, position.Longitude);
            }
            catch (UnauthorizedAccessException)
            {
                _logger.LogError("Not authorized to get position");
            }
            catch (Exception)
            {
                _logger.LogError("Unhandled exception");
            }

            return null;
        }
    }
}
