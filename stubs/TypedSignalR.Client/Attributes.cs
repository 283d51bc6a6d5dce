// Stand-in for the TypedSignalR.Client package (not served): the markers on hub and receiver interfaces.
namespace TypedSignalR.Client;

[AttributeUsage(AttributeTargets.Interface)]
public sealed class HubAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Interface)]
public sealed class ReceiverAttribute : Attribute
{
}
