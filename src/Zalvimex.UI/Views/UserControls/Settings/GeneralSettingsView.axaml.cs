/*
 * Code-behind for a settings view that applies the bound view model's chosen language whenever the
 * language selector's selection changes.
 */
using Avalonia.Controls;
using Zalvimex.Cultures;
using Zalvimex.ViewModels;

namespace Zalvimex.Views.UserControls.Settings;

public partial class GeneralSettingsView : UserControl
{
    public GeneralSettingsView()
    {
        InitializeComponent();
    }

    private void LanguageSelector_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // When the DataContext is null or not a SettingsViewModel, the selection change is ignored
        // and the culture stays unchanged.
        if (DataContext is SettingsViewModel viewModel)
        {
            CultureResources.ChangeCulture(viewModel.GeneralSettings.Language);
        }
    }
}
