/*
 * Copies the ProxyPassword box's text into the SettingsViewModel's proxy settings on each change,
 * and makes Enter in a field run the connect-proxy command when it can execute.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Zalvimex.ViewModels;

namespace Zalvimex.Views.UserControls.Settings
{
    public partial class ProxySettingsView : UserControl
    {
        public ProxySettingsView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object? sender, TextChangedEventArgs e)
        {
            if (DataContext is SettingsViewModel viewModel)
            {
                viewModel.ProxySettings.Password = ProxyPassword.Text;
            }
        }

        private void OnFieldKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter || DataContext is not SettingsViewModel viewModel)
            {
                return;
            }

            if (viewModel.ConnectProxyCommand.CanExecute(null))
            {
                viewModel.ConnectProxyCommand.Execute(null);
            }

            // Enter is marked handled even when the command cannot execute, so it stops routing
            // further.
            e.Handled = true;
        }
    }
}
