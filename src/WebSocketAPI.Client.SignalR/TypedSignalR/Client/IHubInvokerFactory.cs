using Microsoft.AspNetCore.SignalR.Client;

namespace TypedSignalR.Client
{
    interface IHubInvokerFactory
    {
    }

    // The interface to create a hub proxy from the SignalR client.
    interface IHubInvokerFactory<out T> : IHubInvokerFactory
    {
        /// <summary>
        /// Builds a typed proxy that invokes hub methods on the given connection.
        /// </summary>
        T CreateHubInvoker(HubConnection connection, CancellationToken cancellationToken);
    }
}
