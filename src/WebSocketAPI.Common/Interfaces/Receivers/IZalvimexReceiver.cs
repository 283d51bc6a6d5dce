/*
 * Client callbacks for Zalvimex hub messages; OnEjectDevice and OnUpdateZalvimex drop the userId
 * that the hub's methods take.
 */
using System.Threading.Tasks;
using TypedSignalR.Client;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;

namespace WebSocketAPI.Common.Interfaces.Receivers;

[Receiver]
public interface IZalvimexReceiver : IHubReceiver
{
    Task OnEjectDevice(DeviceDTO device);
    Task OnUpdateZalvimex();
    
    Task OnZalvimexUpdateAvailable(ZalvimexUpdateDTO update);
    Task OnZalvimexNoUpdateAvailable();
}
