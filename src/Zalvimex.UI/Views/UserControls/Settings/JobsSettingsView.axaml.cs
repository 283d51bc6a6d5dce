using Avalonia.Controls;

namespace Zalvimex.Views.UserControls.Settings
{
    /// <summary>
    /// Settings tab 2: delete and archive options for the jobs read from the devices.
    /// </summary>
    public partial class JobsSettingsView : UserControl
    {
        public JobsSettingsView()
        {
            InitializeComponent();
        }
    }
}
