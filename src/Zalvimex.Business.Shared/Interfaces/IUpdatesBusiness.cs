/*
 * Declares retrieving a device's updates and applying updates by protocol id or serial number,
 * optionally with one specific DeviceUpdateDTO.
 */
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IUpdatesBusiness
{
    Task RetrieveDeviceUpdatesAsync(string serialNumber);

    Task UpdateDeviceByProtocolIdAsync(string protocolId);

    Task UpdateDeviceBySnAsync(string serialNumber);

    Task UpdateDeviceBySnAsync(string serialNumber, DeviceUpdateDTO update);
}
