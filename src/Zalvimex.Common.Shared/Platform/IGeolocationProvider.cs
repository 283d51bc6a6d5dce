namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// Provides access to the device's geolocation.
/// </summary>
public interface IGeolocationProvider
{
    /// <summary>
    /// Returns the current device position, or <c>null</c> if no position could be obtained.
    /// </summary>
    Task<GeoPosition?> GetPositionAsync(CancellationToken cancellationToken = default);
}
