/*
 * Hub URLs bound from configuration; either may be null.
 */
namespace WebSocketAPI.Client.SignalR.Configuration
{
    public class SignalRSettings
    {
        public string? DevicesHubUrl { get; set; }

        public string? ZalvimexHubUrl { get; set; }
    }
}
