/*
 * Combines the devices hub's calls with a connection feeding an IDevicesReceiver.
 */
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;

namespace WebSocketAPI.Client.Shared.Interfaces.Clients
{
    public interface IDevicesClient : IWebSocketClient<IDevicesReceiver>, IDevicesHub
    {
    }
}
