/*
 * Exception for an authentication failure marked as transient, optionally wrapping the underlying
 * exception.
 */
namespace Zalvimex.Authentication.Shared.Models;

public class TransientAuthenticationException : Exception
{
    public TransientAuthenticationException(string message, Exception? innerException = null)
        : base(message, innerException) { }
}
