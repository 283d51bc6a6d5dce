using Avalonia.Controls;

namespace Zalvimex.Views
{
    /// <summary>
    /// The confirmation overlay: the message with confirm and cancel, or a single OK for
    /// information.
    /// </summary>
    public partial class ConfirmationView : UserControl
    {
        public ConfirmationView()
        {
            InitializeComponent();
        }
    }
}
