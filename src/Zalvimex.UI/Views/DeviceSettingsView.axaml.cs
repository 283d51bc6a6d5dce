using Avalonia.Controls;
using Avalonia.Interactivity;
using Zalvimex.Views.UserControls;

namespace Zalvimex.Views;

public partial class DeviceSettingsView : UserControl
{
    public DeviceSettingsView() {
        InitializeComponent();
    }

    /// <summary>
    /// Runs from the save button's Click alongside its SaveDeviceSettingsCommand; shows confirmation
    /// regardless of outcome.
    /// </summary>
    void Confirm_saved(object sender, RoutedEventArgs e) {
        SavedConfirmation.Show(saved_dialog);
    }
}
