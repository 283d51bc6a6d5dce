/*
 * Avalonia user control whose code adds nothing beyond its markup.
 */
using Avalonia.Controls; 

namespace Zalvimex.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            // Builds the control tree defined in the matching XAML file.
            InitializeComponent();
        }
    }
}
