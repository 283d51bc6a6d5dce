using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalvimex.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvimex.ViewModels;

/// <summary>
/// QR scan flow: ask the OS camera permission first, then scan; the first detected code is handed off
/// to the callback given to the constructor.
/// </summary>
public partial class QrScanViewModel : ObservableObject
{
    private readonly IQrCamera _camera;
    private readonly Action<string> _onScanned;

    /// <summary>Interlocks the single hand-off when the camera reports a code.</summary>
    private int _scanned;

    /// <summary>Reading a code - this only starts once the OS permission is granted.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsPermission))]
    public bool isScanning;

    /// <summary>The user declined; the panel routes to the app settings instead.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsPermission))]
    public bool isDenied;

    public QrScanViewModel(IQrCamera camera, Action<string> onScanned)
    {
        _camera = camera;
        _onScanned = onScanned;
        // With permission already granted the panel starts scanning immediately; otherwise both
        // flags stay false and NeedsPermission shows the button.
        IsScanning = camera.HasPermission;
    }

    /// <summary>True while in neither state - drives the permission button and its hint.</summary>
    public bool NeedsPermission => !IsScanning && !IsDenied;

    /// <summary>
    /// Runs the OS permission prompt, then scans straight away: if it's granted reading starts;
    /// if it's declined the settings route applies instead.
    /// </summary>
    [RelayCommand]
    public async Task AllowCamera()
    {
        var granted = await _camera.RequestPermissionAsync();

        // Denied is set before scanning so NeedsPermission never briefly reads true between the
        // two assignments on a grant.
        IsDenied = !granted;
        IsScanning = granted;
    }

    /// <summary>
    /// Re-reads the permission state and switches to whatever the settings say.
    /// </summary>
    [RelayCommand]
    public void CheckCamera()
    {
        var granted = _camera.HasPermission;

        // Both flags are always opposites after this, so NeedsPermission becomes false whichever
        // way the settings went.
        IsScanning = granted;
        IsDenied = !granted;
    }

    /// <summary>Sends the user to the app's system settings after a denial.</summary>
    [RelayCommand]
    public void OpenSettings() => _camera.OpenPermissionSettings();

    /// <summary>Hands the first non-blank code to the callback - only once.</summary>
    public void OnCodeScanned(string text)
    {
        // Blank codes are ignored without using up the single hand-off; the exchange lets only the
        // first real code through even if the camera reports from several threads.
        if (string.IsNullOrWhiteSpace(text) || Interlocked.Exchange(ref _scanned, 1) == 1) return;

        // Posted to the UI thread so the callback and the state change run there; _scanned is
        // never reset, so later codes stay ignored for this instance.
        UiPlatform.Post(() =>
        {
            IsScanning = false;
            _onScanned(text);
        });
    }
}
