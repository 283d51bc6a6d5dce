using Avalonia.Controls;

namespace Zalvimex.Views.UserControls.Settings
{
    /// <summary>
    /// Settings tab 0: environment, installation id, user and version.
    /// </summary>
    public partial class InformationSettingsView : UserControl
    {
        public InformationSettingsView()
        {
            InitializeComponent();
        }
    }
}
