using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;

namespace Zalvimex.Views.UserControls;

/// <summary>
/// Code-behind for the mobile top bar; the XAML binds to UserViewModel and ConnectionStatus.
/// </summary>
public class MobileTopBar : UserControl
{
    internal Button UserButton;

    public MobileTopBar()
    {
        this.InitializeComponent();
    }

    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var nameScope = this.FindNameScope();
        UserButton = nameScope != null ? nameScope.Find<Button>("UserButton") : null;
    }
}
