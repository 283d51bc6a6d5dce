/*
 * Code-behind for the DefaultSettings view; its constructor only loads the view's markup.
 */
using Avalonia.Controls;

namespace Zalvimex.Views.UserControls.DeviceSettings
{
    public partial class DefaultSettings : UserControl
    {
        public DefaultSettings()
        {
            this.InitializeComponent();
        }
    }
}
