/*
 * Group membership callbacks; unlike IHub, every one receives a userId, including the non-admin
 * pair.
 */
using System.Threading.Tasks;

namespace WebSocketAPI.Common.Interfaces.Receivers;

public interface IHubReceiver
{
    Task OnJoinGroupAdmin(string userId);
    Task OnLeaveGroupAdmin(string userId);

    Task OnJoinGroup(string userId);
    Task OnLeaveGroup(string userId);
}
