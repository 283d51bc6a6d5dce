/*
 * Exception signalling an expired session, optionally wrapping the underlying exception.
 */
namespace Zalvimex.Authentication.Shared.Models;

public class SessionExpiredException : Exception
{
    public SessionExpiredException(string message, Exception? innerException = null) : base(message, innerException) { }
}
