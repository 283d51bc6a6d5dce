/*
 * Declares no members, so an instance holds no configuration filter values.
 */
namespace UpdateAPI.Domain.Models.Requests.Device;

public class DeviceConfigurationFilters
{

}
