/*
 * Avalonia user control whose only behavior is loading its markup-defined layout on construction.
 */
using Avalonia.Controls;

namespace Zalvimex.Views.UserControls;

public partial class MobileNavigationBar : UserControl
{
	public MobileNavigationBar() { InitializeComponent(); }
}
