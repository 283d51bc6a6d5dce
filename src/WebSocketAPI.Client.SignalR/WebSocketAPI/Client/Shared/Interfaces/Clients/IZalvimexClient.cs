/*
 * Combines the Zalvimex hub's calls with a connection feeding an IZalvimexReceiver.
 */
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;

namespace WebSocketAPI.Client.Shared.Interfaces.Clients
{
    public interface IZalvimexClient : IWebSocketClient<IZalvimexReceiver>, IZalvimexHub
    {
    }
}
