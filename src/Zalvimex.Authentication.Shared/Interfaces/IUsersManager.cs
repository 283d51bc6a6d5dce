/*
 * Contract for asynchronously fetching the connected user's name.
 */
namespace Zalvimex.Authentication.Shared.Interfaces;

public interface IUsersManager
{
    Task<string> GetConnectedUserNameAsync();
}
