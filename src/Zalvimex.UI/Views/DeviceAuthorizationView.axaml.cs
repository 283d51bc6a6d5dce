/*
 * Avalonia user control whose constructor builds its visual tree from the control's markup.
 */
using Avalonia.Controls;

namespace Zalvimex.Views;

public partial class DeviceAuthorizationView : UserControl
{
    public DeviceAuthorizationView()
    {
        InitializeComponent();
    }
}
