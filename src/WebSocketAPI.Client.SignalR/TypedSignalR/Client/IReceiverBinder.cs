using Microsoft.AspNetCore.SignalR.Client;

namespace TypedSignalR.Client
{
    interface IReceiverBinder
    {
    }

    // The interface to bind receiver methods as handlers to the given SignalR client.
    interface IReceiverBinder<in T> : IReceiverBinder
    {
        /// <summary>
        /// The returned handle removes the bound handlers when disposed.
        /// </summary>
        IDisposable Bind(HubConnection connection, T receiver);
    }
}
