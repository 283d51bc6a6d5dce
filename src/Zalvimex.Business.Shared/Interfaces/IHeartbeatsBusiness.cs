/*
 * Declares an asynchronous heartbeat send that takes no device or other argument.
 */
namespace Zalvimex.Business.Shared.Interfaces;

public interface IHeartbeatsBusiness
{
    Task SendHeartbeatsAsync();
}
