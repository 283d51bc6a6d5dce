using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Zalvimex.Services;

namespace Zalvimex.Views;

using Avalonia;

public partial class ConnectedDevicesView : UserControl
{
    public int ColumnCount
    {
        get => GetValue(ColumnCountProperty);
        set => SetValue(ColumnCountProperty, value);
    }

    public static readonly StyledProperty<int> ColumnCountProperty =
        AvaloniaProperty.Register<ConnectedDevicesView, int>(nameof(ColumnCount), defaultValue: 1);

    private const double LandscapeMinWidth = 540;
    private const double TwoColumnsMinWidth = 1100;
    private const double LandscapeSideWidth = 4;
    private const double MenuButtonMargin = 8;
    private static readonly TimeSpan RingTooltipDuration = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan MenuCloseDelay = TimeSpan.FromMilliseconds(350);

    private bool _landscapeLayout;
    private FlyoutBase? _openMenu;
    private Flyout? _hoverMenu;
    private Button? _hoverButton;
    private TopLevel? _hoverTopLevel;
    private bool _pointerOnButton;
    private bool _pointerOnMenu;
    private DispatcherTimer? _menuClose;

    public static double MenuOffset => UiPlatform.IsMobileLayout ? 10 : 0;

    public static Thickness MenuPadding => UiPlatform.IsMobileLayout
        ? new Thickness(10, 6, 10, 14)
        : new Thickness(20, 6, 0, 14);

    public ConnectedDevicesView()
    {
        InitializeComponent();

        Classes.Add("portrait");

        if (OperatingSystem.IsAndroid())
            Classes.Add("mobile");

        // Matches the initial _landscapeLayout of false, so the portrait layout holds until the
        // first SizeChanged arrives.
        ApplyCardColumns(landscape: false);

        SizeChanged += (_, e) => UpdateDeviceCardLayout(e.NewSize.Width);
    }

    private void UpdateDeviceCardLayout(double width)
    {
        ColumnCount = width >= TwoColumnsMinWidth ? 2 : 1;
        var landscape = width >= LandscapeMinWidth;
        // ColumnCount follows every size change, but classes and column resources are swapped only
        // when the width crosses 540.
        if (landscape == _landscapeLayout)
            return;

        _landscapeLayout = landscape;
        Classes.Set("landscape", landscape);
        Classes.Set("portrait", !landscape);
        ApplyCardColumns(landscape);
    }

    private void ApplyCardColumns(bool landscape)
    {
        Resources["DeviceSideWidth"] = new GridLength(landscape ? LandscapeSideWidth : 0);
        // In portrait the text takes the remaining width and the actions get a fixed 44. In
        // landscape the two swap.
        Resources["DeviceTextWidth"] = landscape ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        Resources["DeviceActionsWidth"] = landscape
            ? new GridLength(1, GridUnitType.Star)
            : new GridLength(44);
    }

    private void DeviceMenuButton_OnClick(object? sender, RoutedEventArgs e)
    {
        _openMenu = (sender as Button)?.Flyout;
    }

    private void DeviceMenuButton_OnPointerEntered(object? sender, PointerEventArgs e)
    {
        // Hover menus are mouse and pen only. Touch and Android open menus through the button
        // click.
        if (OperatingSystem.IsAndroid() || e.Pointer.Type == PointerType.Touch)
            return;

        if (sender is not Button { Flyout: Flyout menu } button)
            return;

        _pointerOnButton = true;

        // An open menu already has its handlers attached, so re-showing it here would subscribe
        // them twice.
        if (menu.IsOpen)
            return;

        _openMenu = menu;
        _hoverMenu = menu;
        _hoverButton = button;
        _pointerOnMenu = false;
        _hoverTopLevel = TopLevel.GetTopLevel(button);

        if (_hoverTopLevel is not null)
        {
            // Tunnel routing with handledEventsToo lets this handler see every pointer move in the
            // window, even moves that controls inside the menu or the cards have already handled.
            _hoverTopLevel.AddHandler(InputElement.PointerMovedEvent, HoverTopLevel_OnPointerMoved,
                RoutingStrategies.Tunnel, handledEventsToo: true);
            _hoverTopLevel.PointerExited += HoverTopLevel_OnPointerExited;
        }

        menu.Closed += HoverMenu_OnClosed;
        menu.ShowAt(button);

        _hoverMenuContent = menu.Content as InputElement;
        if (_hoverMenuContent is not null)
        {
            _hoverMenuContent.PointerEntered += HoverMenu_OnPointerEntered;
            _hoverMenuContent.PointerExited += HoverMenu_OnPointerExited;
        }
    }

    private void HoverTopLevel_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_hoverButton is not { } button)
            return;

        // These are button-local coordinates widened by 8 on each side, so a 32x32 button counts
        // as hovered from -8 to 40 on both axes. This lets the pointer cross the gap to the menu.
        var bounds = new Rect(button.Bounds.Size).Inflate(MenuButtonMargin);
        _pointerOnButton = bounds.Contains(e.GetPosition(button));
        ScheduleMenuClose();
    }

    private void HoverTopLevel_OnPointerExited(object? sender, PointerEventArgs e)
    {
        _pointerOnButton = false;
        ScheduleMenuClose();
    }

    private void HoverMenu_OnPointerEntered(object? sender, PointerEventArgs e)
    {
        _pointerOnMenu = true;
    }

    private void HoverMenu_OnPointerExited(object? sender, PointerEventArgs e)
    {
        _pointerOnMenu = false;
        ScheduleMenuClose();
    }

    private void ScheduleMenuClose()
    {
        if (_pointerOnButton || _pointerOnMenu)
            return;

        // Each call replaces the timer, so the delay restarts on every move. The menu closes only
        // 350 ms after the pointer last left both the button and the menu.
        _menuClose?.Stop();
        _menuClose = new DispatcherTimer { Interval = MenuCloseDelay };
        _menuClose.Tick += (_, _) =>
        {
            _menuClose?.Stop();
            // Check again on tick, because the pointer may have come back to the button or menu
            // during the delay.
            if (!_pointerOnButton && !_pointerOnMenu)
                _hoverMenu?.Hide();
        };
        _menuClose.Start();
    }

    /// <summary>
    /// This also runs when the menu closes for reasons other than the timer. Every handler is
    /// removed here so the next hover subscribes once on a fresh state.
    /// </summary>
    private void HoverMenu_OnClosed(object? sender, EventArgs e)
    {
        _menuClose?.Stop();

        if (_hoverMenu is not null)
            _hoverMenu.Closed -= HoverMenu_OnClosed;

        if (_hoverMenuContent is not null)
        {
            _hoverMenuContent.PointerEntered -= HoverMenu_OnPointerEntered;
            _hoverMenuContent.PointerExited -= HoverMenu_OnPointerExited;
        }

        if (_hoverTopLevel is not null)
        {
            _hoverTopLevel.RemoveHandler(InputElement.PointerMovedEvent, HoverTopLevel_OnPointerMoved);
            _hoverTopLevel.PointerExited -= HoverTopLevel_OnPointerExited;
        }

        _hoverMenu = null;
        _hoverButton = null;
        _hoverMenuContent = null;
        _hoverTopLevel = null;
        _pointerOnMenu = false;
    }

    private void StatusIcon_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The press is marked handled for every pointer type, so it never reaches the card
        // beneath. Only touch opens the tooltip.
        e.Handled = true;

        if (sender is not Control icon || e.Pointer.Type != PointerType.Touch)
            return;

        ToolTip.SetIsOpen(icon, true);
        // The tooltip closes itself after 3 seconds, because touch gives no pointer-exit to close
        // it.
        DispatcherTimer.RunOnce(() => ToolTip.SetIsOpen(icon, false), RingTooltipDuration);
    }

    private void Ring_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!OperatingSystem.IsAndroid() || sender is not Control ring)
            return;

        e.Handled = true;
        ToolTip.SetIsOpen(ring, true);
        DispatcherTimer.RunOnce(() => ToolTip.SetIsOpen(ring, false), RingTooltipDuration);
    }

    private void DeviceMenu_OnActionClick(object? sender, RoutedEventArgs e)
    {
        // Posting defers the hide until the click has finished routing, so the action runs before
        // its menu goes away.
        Dispatcher.UIThread.Post(() => _openMenu?.Hide());
    }
}
