/*
 * Keeps the chosen devices display mode, exposes it as two flags for the views, and writes each
 * change back to the local preferences.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Models;

/// <summary>
/// How the devices are shown together, as chosen by the user.
/// </summary>
public partial class DevicesDisplayPreference : ObservableObject
{
    /// <summary>
    /// Created on first access of Current from LocalPreferences.Current and reused afterwards.
    /// </summary>
    private static DevicesDisplayPreference? _current;

    private readonly LocalPreferences _preferences;

    public DevicesDisplayPreference(LocalPreferences preferences)
    {
        _preferences = preferences;
        // Assigning the field rather than Mode skips OnModeChanged, so loading the stored or
        // default mode does not write it back.
        mode = preferences.ChosenDevicesDisplayMode ?? LocalPreferences.DefaultDevicesDisplayMode;
    }

    public static DevicesDisplayPreference Current => _current ??= new DevicesDisplayPreference(LocalPreferences.Current);

    /// <summary>
    /// Each change to Mode also raises change notifications for IsCards and IsSynthetic.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCards))]
    [NotifyPropertyChangedFor(nameof(IsSynthetic))]
    private DevicesDisplayMode mode;

    public bool IsCards => Mode == DevicesDisplayMode.Cards;
    public bool IsSynthetic => Mode == DevicesDisplayMode.Synthetic;

    [RelayCommand]
    public void ShowCards() => Mode = DevicesDisplayMode.Cards;

    [RelayCommand]
    public void ShowSynthetic() => Mode = DevicesDisplayMode.Synthetic;

    /// <summary>
    /// Runs only when the value really changes, so repeating ShowCards while already in Cards
    /// writes nothing.
    /// </summary>
    partial void OnModeChanged(DevicesDisplayMode value) => _preferences.ChosenDevicesDisplayMode = value;
}
