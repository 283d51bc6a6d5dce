/*
 * Declares no members, so an instance holds no finition filter values.
 */
namespace UpdateAPI.Domain.Models.Requests.Device;

public class DeviceFinitionFilters
{

}
