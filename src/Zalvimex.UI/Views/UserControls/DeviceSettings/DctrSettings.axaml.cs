/*
 * Code-behind for the DctrSettings view; its constructor only loads the view's markup.
 */
using Avalonia.Controls;

namespace Zalvimex.Views.UserControls.DeviceSettings
{
    public partial class DctrSettings : UserControl
    {
        public DctrSettings()
        {
            this.InitializeComponent();
        }
    }
}
