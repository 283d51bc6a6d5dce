namespace Zalvimex.Common.Shared.Exceptions;

/// <summary>
/// An intermediary requires proxy authentication.
/// </summary>
public class ProxyAuthenticationRequiredException : Exception {
    /// <summary>
    /// Carries no message or inner exception; the type alone signals the condition.
    /// </summary>
    public ProxyAuthenticationRequiredException() {
    }
}
