namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// Built only from host name, user name and CPU count, so machines sharing all three give the same
/// text.
/// </summary>
public sealed class FallbackMachineFingerprint : IMachineFingerprint {
    /// <summary>
    /// A modest but not very unique raw fingerprint.
    /// </summary>
    public string GetHardwareDescription()
        => $"HOST >> {Environment.MachineName}\nUSER >> {Environment.UserName}\nCPU >> {Environment.ProcessorCount}";
}
