/*
 * Groups configuration entries with a count and a code-length figure. The constructor starts the
 * list empty rather than null.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceConfigurationsDTO
{
    public List<DeviceConfigurationDTO> DeviceConfigurations { get; set; }
    public int TotalCount { get; set; }
    public int TypeMaxLength { get; set; }

    public DeviceConfigurationsDTO() => DeviceConfigurations = new List<DeviceConfigurationDTO>();
}
