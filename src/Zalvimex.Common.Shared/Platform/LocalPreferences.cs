using System.Text.Json;

using Zalvimex.Common.Shared.Models;

namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// App-wide toggles that are local to this device. Read from / written to
/// <see cref="FileName"/> in the platform's config directory.
/// </summary>
public class LocalPreferences {
    public const string FileName = "preferences.json";

    private static LocalPreferences? _current;
    /// <summary>
    /// Created on first use from ZalvimexPlatform.Paths, so Paths must be set before this is first
    /// read.
    /// </summary>
    public static LocalPreferences Current => _current ??= new(ZalvimexPlatform.Paths.ConfigDirectory);

    private readonly string _path;
    private readonly object _lock = new();

    public LocalPreferences(string configDirectory) {
        _path = Path.Combine(configDirectory, FileName);

        // Any read or parse failure leaves defaults: notifications on, no chosen display mode,
        // window size (0, 0).
        try {
            if (File.Exists(_path)) {
                using JsonDocument document = JsonDocument.Parse(File.ReadAllText(_path));
                JsonElement root = document.RootElement;

                // Only real JSON booleans are accepted, so an unexpected value
                // type stays failure-safe instead of throwing mid-read.
                if (root.TryGetProperty(nameof(NotificationsEnabled), out JsonElement notifications) &&
                    (notifications.ValueKind == JsonValueKind.True || notifications.ValueKind == JsonValueKind.False)) {
                    _notificationsEnabled = notifications.GetBoolean();
                }

                if (root.TryGetProperty(nameof(ChosenDevicesDisplayMode), out JsonElement displayMode) &&
                    displayMode.ValueKind == JsonValueKind.String &&
                    Enum.TryParse(displayMode.GetString(), out DevicesDisplayMode parsedMode) &&
                    Enum.IsDefined(parsedMode)) {
                    _devicesDisplayMode = parsedMode;
                }

                // Width and height are read separately, so a file with only one keeps the other at
                // 0.
                if (root.TryGetProperty(nameof(MainWindowWidth), out JsonElement mainWindowWidth) &&
                    mainWindowWidth.ValueKind == JsonValueKind.Number) {
                    _mainWindowWidth = mainWindowWidth.GetDouble();
                }

                if (root.TryGetProperty(nameof(MainWindowHeight), out JsonElement mainWindowHeight) &&
                    mainWindowHeight.ValueKind == JsonValueKind.Number) {
                    _mainWindowHeight = mainWindowHeight.GetDouble();
                }
            }
        }
        catch (Exception) {
        }
    }

    /// <summary>
    /// Whether asynchronous feedback (sounds, toasts) is enabled on this device.
    /// </summary>
    public bool NotificationsEnabled {
        get { lock (_lock) return _notificationsEnabled; }
        set {
            lock (_lock) {
                // Unchanged values skip Save, so repeated identical sets don't rewrite the file.
                if (_notificationsEnabled == value) {
                    return;
                }

                _notificationsEnabled = value;
                // Saving inside the lock keeps the written snapshot consistent with concurrent
                // setters.
                Save();
            }
        }
    }
    private bool _notificationsEnabled = true;

    /// <summary>
    /// The devices view this machine falls back to when it hasn't chosen one:
    /// cards on Android, the synthetic list everywhere else.
    /// </summary>
    public static DevicesDisplayMode DefaultDevicesDisplayMode
        => OperatingSystem.IsAndroid() ? DevicesDisplayMode.Cards : DevicesDisplayMode.Synthetic;

    /// <summary>
    /// The devices display the operator picked on this machine,
    /// or <c>null</c> until one has been chosen.
    /// </summary>
    public DevicesDisplayMode? ChosenDevicesDisplayMode {
        get { lock (_lock) return _devicesDisplayMode; }
        set {
            lock (_lock) {
                if (_devicesDisplayMode == value) {
                    return;
                }

                _devicesDisplayMode = value;
                Save();
            }
        }
    }
    private DevicesDisplayMode? _devicesDisplayMode;

    /// <summary>
    /// The last-used main window size (width, height), or <c>(0, 0)</c> when none has
    /// been remembered.
    /// </summary>
    public (double Width, double Height) MainWindowSize {
        get { lock (_lock) return (_mainWindowWidth, _mainWindowHeight); }
        set {
            lock (_lock) {
                // Both parts must match to skip the save; changing either writes both.
                if (_mainWindowWidth == value.Width && _mainWindowHeight == value.Height) {
                    return;
                }

                _mainWindowWidth = value.Width;
                _mainWindowHeight = value.Height;
                Save();
            }
        }
    }
    private double _mainWindowWidth;
    private double _mainWindowHeight;

    /// <summary>
    /// Exist only so nameof gives the JSON keys, which must match the property names Save writes.
    /// </summary>
    private double MainWindowWidth => _mainWindowWidth;
    private double MainWindowHeight => _mainWindowHeight;

    /// <summary>
    /// Overwrites the whole file with all four values; a failed write is dropped and the in-memory
    /// values remain.
    /// </summary>
    private void Save() {
        try {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

            File.WriteAllText(_path, JsonSerializer.Serialize(new {
                NotificationsEnabled = _notificationsEnabled,
                ChosenDevicesDisplayMode = _devicesDisplayMode?.ToString(),
                MainWindowWidth = _mainWindowWidth,
                MainWindowHeight = _mainWindowHeight
            }));
        }
        catch (Exception) {
        }
    }
}
