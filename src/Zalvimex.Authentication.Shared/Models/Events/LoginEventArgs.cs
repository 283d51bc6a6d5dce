/*
 * Event data for a finished login, holding a success flag and an optional user principal.
 */
using System.Security.Claims;

namespace Zalvimex.Authentication.Shared.Models.Events;

public class LoginEventArgs : EventArgs
{
    public bool IsSuccess { get; set; }
    public ClaimsPrincipal? User { get; set; }

}
