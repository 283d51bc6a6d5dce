/*
 * Declares no members, so an instance holds no factory filter values.
 */
namespace UpdateAPI.Domain.Models.Requests.Device;

public class DeviceFactoryFilters
{

}
