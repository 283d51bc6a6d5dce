/*
 * Groups factory entries with a count and a code-length figure. The constructor starts the list
 * empty rather than null.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceFactoriesDTO
{
    public List<DeviceFactoryDTO> DeviceFactories { get; set; }
    public int TotalCount { get; set; }
    public int TypeMaxLength { get; set; }

    public DeviceFactoriesDTO() => DeviceFactories = new List<DeviceFactoryDTO>();
}
