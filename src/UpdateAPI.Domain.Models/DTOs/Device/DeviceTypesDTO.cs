/*
 * Groups device type entries with a count and a code-length figure. The constructor starts the
 * list empty rather than null.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceTypesDTO
{
    public List<DeviceTypeDTO> DeviceTypes { get; set; }
    public int TotalCount { get; set; }
    public int TypeMaxLength { get; set; }

    public DeviceTypesDTO() => DeviceTypes = new List<DeviceTypeDTO>();
}
