/*
 * Avalonia user control with no behavior beyond its markup.
 */
using Avalonia.Controls;

namespace Zalvimex.Views
{
    public partial class LoadingView : UserControl
    {
        public LoadingView()
        {
            // Loads the paired XAML, creating the controls it declares.
            InitializeComponent();
        }
    }
}
