using System.Net;

namespace WebSocketAPI.Client.Shared.Interfaces
{
    /// <summary>
    /// A hub connection that hands the server's calls to the registered receiver.
    /// </summary>
    public interface IWebSocketClient<TReceiver>
    {
        event EventHandler? OnConnectionOpened;
        event EventHandler? OnConnectionClosed;

        void RegisterReceiver(TReceiver receiver);

        Task StartAsync(IWebProxy? proxy);

        Task StopAsync();
    }
}
