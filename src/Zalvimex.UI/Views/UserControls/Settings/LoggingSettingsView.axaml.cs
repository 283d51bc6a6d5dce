/*
 * Code-behind for a settings view: flipping its toggle switch sets the root logging level, with
 * DEBUG when checked and INFO otherwise.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Zalvimex.Logging.Helpers;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Zalvimex.Views.UserControls.Settings;

public partial class LoggingSettingsView : UserControl
{
    public LoggingSettingsView()
    {
        InitializeComponent();
    }

    private void ToggleSwitch_IsCheckedChanged(object sender, RoutedEventArgs e)
    {
        // Skip senders that aren't toggle switches and toggles with no data context set.
        if (sender is not ToggleSwitch toggle || toggle.DataContext == null)
            return;

        // An indeterminate (null) state counts as unchecked, so it selects INFO.
        var isDebug = toggle.IsChecked ?? false;
        LogHelpers.ChangeRootLevel(isDebug ? LogHelpers.LogLevels.DEBUG : LogHelpers.LogLevels.INFO);
    }    
}
