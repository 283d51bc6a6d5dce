/*
 * Declares sending a device's position by serial number, with longitude before latitude.
 */
namespace Zalvimex.Business.Shared.Interfaces;

public interface IGeolocationsBusiness
{
    Task SendGeolocationAsync(string serialNumber, double longitude, double latitude);
}
