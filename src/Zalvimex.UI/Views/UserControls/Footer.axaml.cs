/*
 * A user control whose constructor loads its layout from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Zalvimex.Views.UserControls;

public partial class Footer : UserControl
{
    public Footer()
    {
        this.InitializeComponent(true);
    }
}
