using System.Threading.Tasks;
using TypedSignalR.Client;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;

namespace WebSocketAPI.Common.Interfaces.Hubs;

[Hub]
public interface IZalvimexHub : IHub
{
    Task ZalvimexUpdateAvailable(ZalvimexUpdateDTO update);
    Task ZalvimexNoUpdateAvailable();
    /// <summary>
    /// Takes only userId; the update target comes from ZalvimexUpdateAvailable, not from this call.
    /// </summary>
    Task UpdateZalvimex(string userId);
    Task EjectDevice(string userId, DeviceDTO device);
}
