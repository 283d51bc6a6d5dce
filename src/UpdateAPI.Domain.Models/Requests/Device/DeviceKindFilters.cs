/*
 * Declares no members, so an instance holds no kind filter values.
 */
namespace UpdateAPI.Domain.Models.Requests.Device;

public class DeviceKindFilters
{

}
