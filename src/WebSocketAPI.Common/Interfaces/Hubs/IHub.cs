/*
 * Group membership calls shared by the hubs; only the admin variants take a userId.
 */
using System.Threading.Tasks;

namespace WebSocketAPI.Common.Interfaces.Hubs;

public interface IHub
{
    Task JoinGroupAdmin(string userId);
    Task LeaveGroupAdmin(string userId);

    Task JoinGroup();
    Task LeaveGroup();
}
