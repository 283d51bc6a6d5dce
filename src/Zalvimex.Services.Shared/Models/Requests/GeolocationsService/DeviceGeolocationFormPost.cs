/*
 * Form data pairing a required device serial number with X and Y coordinates.
 */
namespace Zalvimex.Services.Shared.Models.Requests.GeolocationsService;

public class DeviceGeolocationFormPost
{
    public required string SerialNumber { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
}
