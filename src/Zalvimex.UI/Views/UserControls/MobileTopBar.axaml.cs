/*
 * Backs an Avalonia user control whose constructor only initializes its markup-defined component
 * tree.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;

namespace Zalvimex.Views.UserControls;

public partial class MobileTopBar : UserControl
{
    public MobileTopBar()
    {
        this.InitializeComponent();
    }
}
