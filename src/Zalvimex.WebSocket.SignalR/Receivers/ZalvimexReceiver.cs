/*
 * Handles calls pushed from the Zalvimex hub. Ejecting a device goes to IDevicesBusiness and is
 * identified by serial number only. A request to update Zalvimex goes to IZalvimexBusiness.
 * Dependencies are assigned in an explicit constructor rather than through a primary constructor
 * as in DevicesReceiver.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;

namespace Zalvimex.WebSocket.SignalR.Receivers
{
    public class ZalvimexReceiver : IZalvimexReceiver
    {
        private readonly ILogger<ZalvimexReceiver> _logger;
        private readonly IDevicesBusiness _devicesBusiness;
        private readonly IZalvimexBusiness _zalvimexBusiness;

        /// <summary>
        /// The dependency injection container supplies all three dependencies, and they are stored
        /// once; none is checked for null here.
        /// </summary>
        public ZalvimexReceiver(ILogger<ZalvimexReceiver> logger, IDevicesBusiness devicesBusiness, IZalvimexBusiness zalvimexBusiness)
        {
            _logger = logger;
            _devicesBusiness = devicesBusiness;
            _zalvimexBusiness = zalvimexBusiness;
        }

        public async Task OnJoinGroupAdmin(string userId)
        {
        }

        public async Task OnLeaveGroupAdmin(string userId)
        {
        }

        public async Task OnJoinGroup(string userId)
        {
        }

        public async Task OnLeaveGroup(string userId)
        {
        }

        public async Task OnEjectDevice(DeviceDTO device)
        {
            // Only SerialNumber is read from the DTO; no other device data is used for the
            // ejection.
            await _devicesBusiness.EjectDeviceAsync(device.SerialNumber);
        }

        public async Task OnUpdateZalvimex()
        {
            _zalvimexBusiness.UpdateZalvimex();
        }

        public async Task OnZalvimexUpdateAvailable(ZalvimexUpdateDTO update)
        {
        }

        public async Task OnZalvimexNoUpdateAvailable()
        {
        }
    }
}
