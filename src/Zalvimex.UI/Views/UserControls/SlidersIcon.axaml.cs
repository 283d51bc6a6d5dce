/*
 * A user control whose stroke brush is an Avalonia styled property, so styles and bindings can set
 * it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Zalvimex.Views.UserControls;

public partial class SlidersIcon : UserControl
{
    public IBrush Stroke
    {
        get => GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    /// <summary>
    /// Stroke reads white until a style, binding or local value replaces this default.
    /// </summary>
    public static readonly StyledProperty<IBrush?> StrokeProperty =
        AvaloniaProperty.Register<SlidersIcon, IBrush?>(nameof(Stroke), defaultValue: Brushes.White);

    /// <summary>
    /// Loads the control's paired XAML markup.
    /// </summary>
    public SlidersIcon() => InitializeComponent();
}
