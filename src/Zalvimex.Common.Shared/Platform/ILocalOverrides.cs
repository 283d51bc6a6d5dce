namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// Exposes values stored in an external (platform-specific) file which have
/// precedence over compile-time constants.
/// </summary>
public interface ILocalOverrides
{
    /// <summary>
    /// Returns the value of the enforced environment; <c>null</c> when not enforced.
    /// </summary>
    string? EnforcedEnvironment { get; }

    /// <summary>
    /// Returns the value of the enforced proxy url; <c>null</c> when not enforced.
    /// </summary>
    string? EnforcedProxyUrl { get; }
}
