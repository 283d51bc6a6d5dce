using Zalvimex.Common.Shared.Platform;
using System;
using Avalonia.Controls;

namespace Zalvimex.Services;

public static class UiPlatform
{
    /// <summary>Marshals actions onto the host's UI thread. Set by the host at startup.</summary>
    public static IUiThread? UiThread { get; set; }

    /// <summary>Tracks shown windows. Set by the host at startup; a no-op on mobile.</summary>
    public static Action<Window>? WindowOpened { get; set; }

    /// <summary>
    /// How URLs are opened. Desktop opens the system browser; mobile must open an
    /// in-process browser, as a page cannot break out of the app.
    /// </summary>
    public static IUrlLauncher UrlLauncher { get; set; } = new ProcessUrlLauncher();

    /// <summary>How the application closes, whatever closes it. Set by the host at startup.</summary>
    public static Action ShutdownAction { get; set; } = () => { };

    public static bool IsMobileLayout => OperatingSystem.IsAndroid();

    /// <summary>
    /// Raised just before the application closes, whatever closes it - window, signal or menu.
    /// </summary>
    public static event EventHandler? Exiting;

    public static void Shutdown() => ShutdownAction();

    public static void RaiseExiting() => Exiting?.Invoke(null, EventArgs.Empty);

    public static void Invoke(Action action)
    {
        // With no UI thread set, or already on it, the action runs inline, which also avoids
        // deadlocking by waiting on the current thread.
        if (UiThread == null || UiThread.IsCurrent)
        {
            action();
            return;
        }

        // The UI thread offers only a value-returning Invoke, so the action is wrapped to return a
        // throwaway result.
        UiThread.Invoke(() => { action(); return true; });
    }

    public static T Invoke<T>(Func<T> function)
    {
        if (UiThread != null && !UiThread.IsCurrent)
            return UiThread.Invoke(function);

        return function();
    }

    /// <summary>
    /// Fires the action on the UI thread without waiting for it, for work the caller
    /// must not block on.
    /// </summary>
    public static void Post(Action action)
    {
        // With no UI thread set, the action runs synchronously on the caller, so it is only
        // fire-and-forget once a host is attached.
        if (UiThread == null)
            action();
        else
            UiThread.Post(action);
    }
}
