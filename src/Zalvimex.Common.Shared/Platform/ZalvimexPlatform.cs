namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// Process-wide access point for the services Zalvimex.Common's models and helpers need
/// from their host. The consumer app sets each one once during startup; until then each
/// property hands back the basic, host-agnostic default.
/// </summary>
/// <seealso cref="IAppPaths"/>
/// <seealso cref="IMachineFingerprint"/>
/// <seealso cref="ISystemInformation"/>
/// <seealso cref="ILocalOverrides"/>
public static class ZalvimexPlatform {

    /// <summary>
    /// Fields are not synchronized; two threads hitting an unset property can each build a default,
    /// and only one is kept.
    /// </summary>
    private static IAppPaths? _paths;
    private static IMachineFingerprint? _fingerprint;
    private static ISystemInformation? _systemInformation;
    private static ILocalOverrides? _localOverrides;

    /// <summary>Where this app's persisted state lives.</summary>
    public static IAppPaths Paths {
        // Defaults are built on first read; set a replacement before that read or the default
        // stays in use.
        get => _paths ??= DefaultAppPaths.NextToExecutable();
        set => _paths = value;
    }

    /// <summary>Which machine this is, for simulation identifiers.</summary>
    public static IMachineFingerprint Fingerprint {
        // Replacing the fingerprint after FingerPrintHelpers.GetOuid has run does not change the
        // cached id.
        get => _fingerprint ??= new FallbackMachineFingerprint();
        set => _fingerprint = value;
    }

    /// <summary>The wider host's identity, for network diagnostics.</summary>
    public static ISystemInformation SystemInformation {
        get => _systemInformation ??= new RuntimeSystemInformation();
        set => _systemInformation = value;
    }

    /// <summary>Optional pre-login environment / proxy pins, for debugging.</summary>
    public static ILocalOverrides LocalOverrides {
        get => _localOverrides ??= new NoLocalOverrides();
        set => _localOverrides = value;
    }

    /// <summary>
    /// Reports no overrides at all, so consumers use their normal environment and proxy.
    /// </summary>
    private sealed class NoLocalOverrides : ILocalOverrides {
        public string? EnforcedEnvironment => null;
        public string? EnforcedProxyUrl => null;
    }
}
