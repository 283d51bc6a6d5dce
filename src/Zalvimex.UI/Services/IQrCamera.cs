/*
 * Contract for camera permission and a native QR view under a parent handle, reporting codes via
 * callback.
 */
using Avalonia.Platform;

namespace Zalvimex.Services;

public interface IQrCamera
{
    public bool HasPermission { get; }
    public Task<bool> RequestPermissionAsync();
    public void OpenPermissionSettings();
    public IPlatformHandle CreateView(IPlatformHandle parent, Action<string> onCode);
    public void DestroyView(IPlatformHandle view);
}
