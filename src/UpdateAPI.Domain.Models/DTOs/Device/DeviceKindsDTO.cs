/*
 * Groups kind entries with a count and a code-length figure. The constructor starts the list empty
 * rather than null.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs.Device;

public class DeviceKindsDTO
{
    public List<DeviceKindDTO> DeviceKinds { get; set; }
    public int TotalCount { get; set; }
    public int TypeMaxLength { get; set; }

    public DeviceKindsDTO() => DeviceKinds = new List<DeviceKindDTO>();
}
