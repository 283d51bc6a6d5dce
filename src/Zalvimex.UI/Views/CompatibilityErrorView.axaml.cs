using Avalonia.Controls;
using Avalonia.Markup.Xaml;


namespace Zalvimex.Views;

public partial class CompatibilityErrorView : UserControl
{
    public CompatibilityErrorView()
    {
        // InitializeComponent loads the compiled XAML; without it the view shows nothing.
        this.InitializeComponent();
    }
}
