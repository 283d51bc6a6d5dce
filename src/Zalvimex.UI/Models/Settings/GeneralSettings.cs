/*
 * Holds the general settings page's state. Language and theme come from stored user settings, the
 * start-with-Windows switch comes from the auto-start service, and notifications come from local
 * preferences. Update pulls stored values in and applies the culture. PrepareUserSettingsForPatch
 * sends back only language and theme. The auto-start and notification switches write through to
 * their own stores whenever they change.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Cultures;

namespace Zalvimex.Models.Settings;

public partial class GeneralSettings : ObservableObject
{
    private readonly IAutoStartService _autoStartService;

    [ObservableProperty]
    public CultureInfo language;

    public List<CultureInfo> Languages { get; set; }

    [ObservableProperty]
    public Theme theme;

    public List<Theme> Themes { get; set; }
    
    public DevicesDisplayPreference Display => DevicesDisplayPreference.Current;

    [ObservableProperty]
    public bool startWithWindows;

    [ObservableProperty]
    public bool notificationsEnabled = LocalPreferences.Current.NotificationsEnabled;

    public bool IsAutoStartSupported => _autoStartService.IsSupported;

    public GeneralSettings(IAutoStartService autoStartService)
    {
        _autoStartService = autoStartService;
        Languages = CultureResources.SupportedCultures;
        // The backing fields are set directly, so no change notifications or OnChanged hooks run
        // during construction. In particular, SetEnabled is not called here.
        language = DefaultCulture();
        Themes = [Theme.Mirelor, Theme.Light, Theme.Dark];
        theme = Theme.Mirelor;
        // Mirrors the current system state rather than a stored preference.
        startWithWindows = _autoStartService.IsEnabled;
    }

    public static CultureInfo DefaultCulture()
    {
        return new CultureInfo("en-US");
    }

    public void Update(UserSettings userSettings)
    {
        // Matches by exact culture name. A stored value that is missing or unsupported, such as
        // "xx-YY", falls back to en-US.
        var culture = Languages.FirstOrDefault(c => c.Name == userSettings.GeneralSettings.Lang);

        if (culture is null)
        {
            Language = DefaultCulture();
        }
        else
        {
            Language = culture;
        }

        // Applied after Language is settled, so resources switch to the fallback culture when no
        // match was found.
        CultureResources.ChangeCulture(Language);
        Theme = userSettings.GeneralSettings.Theme;        
    }

    /// <summary>
    /// Only Lang and Theme go into the patch. Auto-start and notifications are persisted elsewhere.
    /// </summary>
    public Common.Shared.Configuration.GeneralSettings PrepareUserSettingsForPatch() => new()
    {
        Lang = Language.Name,
        Theme = Theme
    };
    
    partial void OnStartWithWindowsChanged(bool value)
    {
        if (!_autoStartService.SetEnabled(value))
        {
            // When SetEnabled reports failure, the backing field is reverted directly so this hook
            // does not run again. PropertyChanged is then raised so the bound toggle flips back.
            startWithWindows = !value;
            OnPropertyChanged(nameof(StartWithWindows));
        }
    }

    partial void OnNotificationsEnabledChanged(bool value)
    {
        LocalPreferences.Current.NotificationsEnabled = value;
    }
}
