using Microsoft.AspNetCore.SignalR.Client;

namespace TypedSignalR.Client
{
    // The interface to observe SignalR connection events.
    interface IHubConnectionObserver
    {
        /// <summary>
        /// Called when the connection closes; exception is null on a clean close.
        /// </summary>
        Task OnClosed(Exception exception);
        /// <summary>
        /// Called after automatic reconnection with the new connection id.
        /// </summary>
        Task OnReconnected(string connectionId);
        Task OnReconnecting(Exception exception);
    }
}
