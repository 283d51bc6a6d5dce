using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace Zalvimex.Views.UserControls;

/// <summary>
/// The actions of one connected device (update, calibration request, settings, eject), in a row
/// beside the device or, floating in its menu, as a labelled column.
/// </summary>
public partial class DeviceActionButtons : UserControl
{
    public static readonly StyledProperty<Orientation> OrientationProperty =
        AvaloniaProperty.Register<DeviceActionButtons, Orientation>(nameof(Orientation), Orientation.Horizontal);

    public static readonly StyledProperty<bool> FloatingProperty =
        AvaloniaProperty.Register<DeviceActionButtons, bool>(nameof(Floating));

    public Orientation Orientation
    {
        get => GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    /// <summary>
    /// Shown in a menu: each action carries its label.
    /// </summary>
    public bool Floating
    {
        get => GetValue(FloatingProperty);
        set => SetValue(FloatingProperty, value);
    }

    public DeviceActionButtons()
    {
        InitializeComponent();
    }
}
