/*
 * Declares no members, so an instance holds no device type filter values.
 */
namespace UpdateAPI.Domain.Models.Requests.Device;

public class DeviceTypeFilters
{

}
