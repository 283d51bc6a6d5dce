// Stand-in for the TypedSignalR.Client package (not served): the typed hub proxy and receiver binding,
// built by reflection for any hub or receiver interface instead of by a source generator.
using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;

namespace TypedSignalR.Client;

public static class HubConnectionExtensions
{
    /// <summary>
    /// A proxy implementing THub and its base interfaces; each Task M(args) is sent as InvokeCoreAsync("M", args).
    /// </summary>
    public static THub CreateHubProxy<THub>(this HubConnection connection)
    {
        var proxy = DispatchProxy.Create<THub, HubInvoker>();
        var invoker = (HubInvoker)(object)proxy!;
        invoker.Connection = connection;
        return proxy;
    }

    /// <summary>
    /// One handler per method of TReceiver and of the interfaces it inherits; disposing the result removes them all.
    /// </summary>
    public static IDisposable Register<TReceiver>(this HubConnection connection, TReceiver receiver)
    {
        var methods = typeof(TReceiver).GetInterfaces().Prepend(typeof(TReceiver)).SelectMany(type => type.GetMethods());
        return new Subscriptions(methods.Select(method => connection.On(method.Name,
            method.GetParameters().Select(parameter => parameter.ParameterType).ToArray(),
            (args, _) => (Task)method.Invoke(receiver, args)!, null)).ToList());
    }

    internal class HubInvoker : DispatchProxy
    {
        internal HubConnection Connection = null!;

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
            => Connection.InvokeCoreAsync(targetMethod!.Name, args ?? []);
    }

    private sealed class Subscriptions(List<IDisposable> subscriptions) : IDisposable
    {
        public void Dispose() => subscriptions.ForEach(subscription => subscription.Dispose());
    }
}
