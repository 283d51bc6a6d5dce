/*
 * Event data for a finished logout, holding a success flag and a flag marking an expired session.
 */
namespace Zalvimex.Authentication.Shared.Models.Events;

public class LogoutEventArgs : EventArgs
{
    public bool IsSuccess { get; set; }
    public bool SessionExpired { get; set; }
}
