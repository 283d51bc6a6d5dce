namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// Cross-platform service for managing application auto-start when the operating system starts.
/// </summary>
public interface IAutoStartService
{
    /// <summary>
    /// Command-line argument that marks a launch made by auto-start.
    /// </summary>
    public const string AutoStartArgument = "--autostart";
    
    /// <summary>
    /// Gets a value indicating whether auto-start is supported on the current platform.
    /// </summary>
    bool IsSupported { get; }

    /// <summary>
    /// Gets a value indicating whether auto-start is currently enabled for the application.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Enables or disables auto-start for the application.
    /// </summary>
    /// <param name="enabled"><c>true</c> to enable auto-start; <c>false</c> to disable it.</param>
    /// <returns><c>true</c> if the operation succeeded; otherwise, <c>false</c>.</returns>
    bool SetEnabled(bool enabled);
}
