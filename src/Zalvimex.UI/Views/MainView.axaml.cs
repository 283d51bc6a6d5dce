using Avalonia.Controls;

namespace Zalvimex.Views
{
    /// <summary>
    /// The application's content, shown by MainWindow and by the single-view lifetimes; its data
    /// context is the MainWindowViewModel.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
