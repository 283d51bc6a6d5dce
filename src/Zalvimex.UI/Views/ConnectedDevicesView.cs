/*
 * Builds the connected-devices page in code and adapts it to its own width and to pointer input.
 * The constructor runs Populate, which adds layout resources, styles and a two-row grid. The grid
 * holds a header with two view-mode buttons and, in its second row, a no-device banner, a card
 * carousel and a device list, each shown by bindings on the view-model's empty flag and display
 * mode. A SizeChanged handler switches the "landscape"/"portrait" classes and the column-width
 * resources that device rows read. On desktop pointers, device menus open on hover and close
 * through a shared close timer. That timer checks two flags that record whether the pointer is on
 * the button or on the menu.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Zalvimex.Services;
using Avalonia.Animation;
using Avalonia.Automation;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Microsoft.Extensions.Localization;
using Zalvimex.Business.Shared;
using Zalvimex.Cultures;
using Zalvimex.Models;
using Zalvimex.Views.UserControls;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Path = Avalonia.Controls.Shapes.Path;

namespace Zalvimex.Views;

using Avalonia;

public partial class ConnectedDevicesView : UserControl
{
    /// <summary>
    /// Column count for the device layout, recomputed on every size change: 2 at widths of 1100 or
    /// more, otherwise 1.
    /// </summary>
    public int ColumnCount
    {
        get => GetValue(ColumnCountProperty);
        set => SetValue(ColumnCountProperty, value);
    }

    public static readonly StyledProperty<int> ColumnCountProperty =
        AvaloniaProperty.Register<ConnectedDevicesView, int>(nameof(ColumnCount), defaultValue: 1);

    /// <summary>
    /// Width thresholds and sizes used by UpdateDeviceCardLayout, ApplyCardColumns and the hover
    /// hit test; at least 540 wide means landscape.
    /// </summary>
    private const double LandscapeMinWidth = 540;
    private const double TwoColumnsMinWidth = 1100;
    private const double LandscapeSideWidth = 4;
    private const double MenuButtonMargin = 8;
    private static readonly TimeSpan RingTooltipDuration = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Grace period after the pointer leaves both the button and its hover menu before the menu is
    /// hidden.
    /// </summary>
    private static readonly TimeSpan MenuCloseDelay = TimeSpan.FromMilliseconds(350);

    /// <summary>
    /// Tracks the current orientation so classes and resources are rewritten only when it actually
    /// flips. Starts false to match the "portrait" class added in the constructor.
    /// </summary>
    private bool _landscapeLayout;
    /// <summary>
    /// Flyout of the last device menu opened by click or hover; DeviceMenu_OnActionClick hides it.
    /// </summary>
    private FlyoutBase? _openMenu;
    /// <summary>
    /// Hover-menu state, all set together when a menu opens on hover and cleared together in
    /// HoverMenu_OnClosed.
    /// </summary>
    private Flyout? _hoverMenu;
    private Button? _hoverButton;
    private TopLevel? _hoverTopLevel;
    /// <summary>
    /// Closing is scheduled only while both pointer flags are false.
    /// </summary>
    private bool _pointerOnButton;
    private bool _pointerOnMenu;
    private DispatcherTimer? _menuClose;
    private InputElement? _hoverMenuContent;

    /// <summary>
    /// Both values are read from UiPlatform.IsMobileLayout on every access rather than cached.
    /// </summary>
    public static double MenuOffset => UiPlatform.IsMobileLayout ? 10 : 0;

    public static Thickness MenuPadding => UiPlatform.IsMobileLayout
        ? new Thickness(10, 6, 10, 14)
        : new Thickness(20, 6, 0, 14);

    public ConnectedDevicesView()
    {
        // The view itself is wrapped as the service provider that Populate passes to every
        // SetTranslated call.
        Populate(new ValueTarget(this, ContentProperty), this);

        Classes.Add("portrait");

        if (OperatingSystem.IsAndroid())
            Classes.Add("mobile");

        // Overwrites the resources Populate just added with the portrait values, so
        // DeviceActionsWidth goes from 60 to 44 before the first layout.
        ApplyCardColumns(landscape: false);

        SizeChanged += (_, e) => UpdateDeviceCardLayout(e.NewSize.Width);
    }

    private void UpdateDeviceCardLayout(double width)
    {
        // Set before the orientation check so it follows every resize. For example, 800 gives 1
        // column and landscape, 1200 gives 2 columns and landscape, and 500 gives 1 column and
        // portrait.
        ColumnCount = width >= TwoColumnsMinWidth ? 2 : 1;
        var landscape = width >= LandscapeMinWidth;
        if (landscape == _landscapeLayout)
            return;

        _landscapeLayout = landscape;
        // Exactly one of the two classes is set at a time. The styles in AddStyles key on them to
        // show or hide action panels and to resize serial text.
        Classes.Set("landscape", landscape);
        Classes.Set("portrait", !landscape);
        ApplyCardColumns(landscape);
    }

    private void ApplyCardColumns(bool landscape)
    {
        // Replaces the resource values rather than mutating them, so consumers of these keys pick
        // up the new GridLengths. In landscape the side column is 4 px, text is Auto and actions
        // take the rest; in portrait the text takes the rest and actions get 44 px.
        Resources["DeviceSideWidth"] = new GridLength(landscape ? LandscapeSideWidth : 0);
        Resources["DeviceTextWidth"] = landscape ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        Resources["DeviceActionsWidth"] = landscape
            ? new GridLength(1, GridUnitType.Star)
            : new GridLength(44);
    }

    private void DeviceMenuButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Stored only so a later menu action can close this flyout; a sender that is not a Button
        // stores null.
        _openMenu = (sender as Button)?.Flyout;
    }

    private void DeviceMenuButton_OnPointerEntered(object? sender, PointerEventArgs e)
    {
        // Hover-to-open is desktop-only: on Android and for touch pointers the menu opens only
        // through the click path.
        if (OperatingSystem.IsAndroid() || e.Pointer.Type == PointerType.Touch)
            return;

        // Only a plain Flyout qualifies, since its Content is needed to track pointer enter and
        // exit on the menu.
        if (sender is not Button { Flyout: Flyout menu } button)
            return;

        // Set before the IsOpen check so that re-entering the button of an already open menu still
        // cancels a pending close.
        _pointerOnButton = true;

        if (menu.IsOpen)
            return;

        // A menu still open on another button is closed first, so its handlers are removed
        // before this one's are added.
        if (_hoverMenu is { } previous)
        {
            // Calling the close handler directly unsubscribes and clears the shared state first,
            // so the Closed event raised by Hide finds no handler attached.
            HoverMenu_OnClosed(previous, EventArgs.Empty);
            previous.Hide();
        }

        _openMenu = menu;
        _hoverMenu = menu;
        _hoverButton = button;
        _pointerOnMenu = false;
        _hoverTopLevel = TopLevel.GetTopLevel(button);

        if (_hoverTopLevel is not null)
        {
            // Tunnel routing with handledEventsToo sees every pointer move in the window, even
            // ones child controls have handled, so leaving the button is always noticed.
            _hoverTopLevel.AddHandler(InputElement.PointerMovedEvent, HoverTopLevel_OnPointerMoved,
                RoutingStrategies.Tunnel, handledEventsToo: true);
            _hoverTopLevel.PointerExited += HoverTopLevel_OnPointerExited;
        }

        // Subscribed before ShowAt so any close, including light dismiss, runs the cleanup.
        menu.Closed += HoverMenu_OnClosed;
        menu.ShowAt(button);

        // Read after ShowAt; if Content is not an InputElement, _pointerOnMenu stays false and
        // only the button area keeps the menu open.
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

        // Hit test in button-local coordinates, widened by 8 px on every side. A 44x60 button
        // gives a rect from (-8,-8) sized 60x76, so small gaps between button and menu do not
        // count as leaving.
        var bounds = new Rect(button.Bounds.Size).Inflate(MenuButtonMargin);
        _pointerOnButton = bounds.Contains(e.GetPosition(button));
        // Called on every move; it does nothing while either flag is true.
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
        // Returning early leaves any timer already running; its tick rechecks the flags, so a
        // pointer that came back still keeps the menu open.
        if (_pointerOnButton || _pointerOnMenu)
            return;

        // Each call stops the previous timer and starts a fresh one, so the 350 ms count restarts
        // from the latest exit.
        _menuClose?.Stop();
        _menuClose = new DispatcherTimer { Interval = MenuCloseDelay };
        _menuClose.Tick += (_, _) =>
        {
            _menuClose?.Stop();
            // Flags are checked again at tick time because the pointer may have returned during
            // the delay.
            if (!_pointerOnButton && !_pointerOnMenu)
                _hoverMenu?.Hide();
        };
        _menuClose.Start();
    }

    private void HoverMenu_OnClosed(object? sender, EventArgs e)
    {
        // Stops a pending close so a timer from this menu cannot hide the next hover menu.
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

        // _pointerOnButton is not reset here; the next hover entry or pointer move sets it again.
        _hoverMenu = null;
        _hoverButton = null;
        _hoverMenuContent = null;
        _hoverTopLevel = null;
        _pointerOnMenu = false;
    }

    private void StatusIcon_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Marks every press on the icon as handled, whatever the pointer type, so the press does
        // not reach the controls behind it.
        e.Handled = true;

        // Only touch presses open the tooltip, since mouse users already get it on hover.
        if (sender is not Control icon || e.Pointer.Type != PointerType.Touch)
            return;

        ToolTip.SetIsOpen(icon, true);
        // Closes the tooltip after 3 seconds, because a touch press gives no pointer-leave to
        // close it.
        DispatcherTimer.RunOnce(() => ToolTip.SetIsOpen(icon, false), RingTooltipDuration);
    }

    private void Ring_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Unlike StatusIcon_OnPointerPressed, the press is marked handled only on Android;
        // elsewhere it keeps routing.
        if (!OperatingSystem.IsAndroid() || sender is not Control ring)
            return;

        e.Handled = true;
        ToolTip.SetIsOpen(ring, true);
        DispatcherTimer.RunOnce(() => ToolTip.SetIsOpen(ring, false), RingTooltipDuration);
    }

    private void DeviceMenu_OnActionClick(object? sender, RoutedEventArgs e)
    {
        // Queued on the UI thread, so the hide runs after the current click handling has returned.
        Dispatcher.UIThread.Post(() => _openMenu?.Hide());
    }

    /// <summary>
    /// Path data for the view-mode and no-device icons, parsed with Geometry.Parse when the buttons
    /// and banner are built.
    /// </summary>
    private const string ListIconGlyph = "M4,7 L20,7 M4,12 L20,12 M4,17 L20,17";
    private const string CardsIconGlyph = "M7,5 L13,5 A2.5,2.5 0 0 1 15.5,7.5 L15.5,16.5 A2.5,2.5 0 0 1 13,19 L7,19 A2.5,2.5 0 0 1 4.5,16.5 L4.5,7.5 A2.5,2.5 0 0 1 7,5 Z M19,8 L19,16";
    private const string NoDeviceIconGlyph = "M15 7v4h1v2h-3V5h2l-3-4-3 4h2v8H8v-2.07c.7-.37 1.2-1.08 1.2-1.93 0-1.21-.99-2.2-2.2-2.2-1.21 0-2.2.99-2.2 2.2 0 .85.5 1.56 1.2 1.93V13c0 1.11.89 2 2 2h3v3.05c-.71.37-1.2 1.1-1.2 1.95 0 1.22.99 2.2 2.2 2.2 1.21 0 2.2-.98 2.2-2.2 0-.85-.49-1.58-1.2-1.95V15h3c1.11 0 2-.89 2-2v-2h1V7h-4z";

    private static void Populate(IServiceProvider serviceProvider, ConnectedDevicesView view)
    {
        // Filled by the Build methods with "noDeviceMessage" and "connectedDevicesList", then
        // attached to the view and completed once the content exists.
        var nameScope = new NameScope();

        // Resources, styles and content are all added inside one BeginInit/EndInit pair.
        view.BeginInit();

        // Defaults for the column-width resources; the constructor immediately overwrites them
        // through ApplyCardColumns.
        view.Resources.Add("DeviceSideWidth", new GridLength(0d, GridUnitType.Pixel));
        view.Resources.Add("DeviceTextWidth", new GridLength(1d, GridUnitType.Star));
        view.Resources.Add("DeviceActionsWidth", new GridLength(60d, GridUnitType.Pixel));

        AddStyles(serviceProvider, view.Styles);

        view.Content = BuildContent(serviceProvider, nameScope, view);

        view.EndInit();

        // The scope is attached only after EndInit, and Complete follows so no further names can
        // be registered.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    private static void AddStyles(IServiceProvider serviceProvider, Styles styles)
    {
        // The style matches by name and only while the grid is visible, so the fade restarts each
        // time IsConnectedDeviceListEmpty turns true. The grid is created with Opacity 0, so without this
        // animation it would never appear.
        var noDeviceFadeIn = new Style(x => x.OfType<Grid>().Name("noDeviceMessage").PropertyEquals(Visual.IsVisibleProperty, true));
        // Runs 2.5 s: opacity holds at 0 for the first 2 s, then ramps to 1 over the last 0.5 s.
        // FillMode.Forward keeps it at 1 afterwards.
        noDeviceFadeIn.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromSeconds(2.5),
            FillMode = FillMode.Forward,
            Children =
            {
                new KeyFrame
                {
                    Cue = Cue.Parse("0%", CultureInfo.InvariantCulture),
                    Setters = { new Setter(Visual.OpacityProperty, 0d) }
                },
                new KeyFrame
                {
                    KeyTime = TimeSpan.FromSeconds(2),
                    Setters = { new Setter(Visual.OpacityProperty, 0d) }
                },
                new KeyFrame
                {
                    Cue = Cue.Parse("100%", CultureInfo.InvariantCulture),
                    Setters = { new Setter(Visual.OpacityProperty, 1d) }
                }
            }
        });
        styles.Add(noDeviceFadeIn);

        // Base sizes for the no-device banner; the "mobile" descendant styles further down
        // override them when the view has that class.
        styles.Add(new Style(x => x.OfType<TextBlock>().Class("noDeviceTitle"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 20d) }
        });
        styles.Add(new Style(x => x.OfType<TextBlock>().Class("noDeviceHint"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 14d) }
        });
        styles.Add(new Style(x => x.OfType<Path>().Class("noDeviceIcon"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 14d),
                new Setter(Layoutable.HeightProperty, 14d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 2, 0, 0)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top)
            }
        });

        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("mobile").Descendant().OfType<TextBlock>().Class("noDeviceTitle"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 26d) }
        });
        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("mobile").Descendant().OfType<TextBlock>().Class("noDeviceHint"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 18d) }
        });
        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("mobile").Descendant().OfType<Path>().Class("noDeviceIcon"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 32d),
                new Setter(Layoutable.HeightProperty, 32d),
                new Setter(Layoutable.MarginProperty, new Thickness(0)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });

        // Landscape-only action grids are hidden by default and shown by the next style. Menu
        // actions and the ring progress panel are hidden in landscape instead, so each orientation
        // shows one set of controls.
        styles.Add(new Style(x => x.OfType<Grid>().Class("landscapeActions"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("landscape").Descendant().OfType<Grid>().Class("landscapeActions"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, true) }
        });
        styles.Add(new Style(x => Selectors.Or(
            x.OfType<ConnectedDevicesView>().Class("landscape").Descendant().OfType<Panel>().Class("menuActions"),
            x.OfType<ConnectedDevicesView>().Class("landscape").Descendant().OfType<Panel>().Class("ringProgress")))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });

        // Touch action buttons are 44 px wide, which matches the 44 px DeviceActionsWidth used in
        // portrait.
        styles.Add(new Style(x => x.OfType<Button>().Class("touchAction"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 44d),
                new Setter(Layoutable.HeightProperty, 60d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8))
            }
        });
        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("mobile").Descendant().OfType<StackPanel>().Class("menuDots"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 10, 0)) }
        });
        styles.Add(new Style(x => x.OfType<Button>().Class("roundAction"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 44d),
                new Setter(Layoutable.HeightProperty, 44d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(22)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(9))
            }
        });
        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("landscape").Descendant().OfType<StackPanel>().Name("Row"))
        {
            Setters = { new Setter(StackPanel.SpacingProperty, 8d) }
        });

        // Removes the presenter's chrome, border, padding and minimum size so the menu content
        // draws its own look.
        styles.Add(new Style(x => x.OfType<FlyoutPresenter>().Class("deviceMenu"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MinWidthProperty, 0d),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0))
            }
        });

        styles.Add(new Style(x => x.OfType<TextBlock>().Class("serialText"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 22d) }
        });
        // Serial text is 22 by default and 20 while the view has the "portrait" class.
        styles.Add(new Style(x => x.OfType<ConnectedDevicesView>().Class("portrait").Descendant().OfType<TextBlock>().Class("serialText"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 20d) }
        });

        // Row colours and shadow come from dynamic resources, so they follow resource changes
        // without rebuilding the rows.
        styles.Add(new Style(x => x.OfType<Border>().Class("deviceRow"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ListItemFill")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("ListItemBorder")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(Visual.EffectProperty, new DynamicResourceExtension("Shadow"))
            }
        });

        styles.Add(new Style(x => x.OfType<Border>().Class("viewModePill"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(17)),
                new Setter(Decorator.PaddingProperty, new Thickness(2)),
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x1AFFFFFF))
            }
        });
        // ContentBorderTemplate replaces the default button template. The "on" style below
        // recolours the selected mode through background and foreground.
        styles.Add(new Style(x => x.OfType<Button>().Class("viewMode"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 34d),
                new Setter(Layoutable.HeightProperty, 28d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(14)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("MainText")),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.TemplateProperty, ContentBorderTemplate)
            }
        });
        styles.Add(new Style(x => x.OfType<Button>().Class("viewMode").Class("on"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFF1F6FB8)),
                new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF))
            }
        });
        styles.Add(new Style(x => x.OfType<Path>().Class("viewModeGlyph"))
        {
            Setters =
            {
                new Setter(Shape.StrokeProperty, new Binding("Foreground")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) }
                }),
                new Setter(Shape.StrokeThicknessProperty, 1.9),
                new Setter(Shape.StrokeLineCapProperty, PenLineCap.Round),
                new Setter(Shape.StrokeJoinProperty, PenLineJoin.Round)
            }
        });

        styles.Add(new Style(x => x.OfType<Path>().Class("calibrationIcon"))
        {
            Setters = { new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF343A40)) }
        });

        // Status badge is 19x19 with a 9.5 radius, so it is drawn as a circle. The state classes
        // that follow change only its background.
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 19d),
                new Setter(Layoutable.HeightProperty, 19d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(9.5)),
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF6C757D)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Child().OfType<Panel>().Child().OfType<Path>())
        {
            Setters =
            {
                new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                new Setter(Shape.StretchProperty, Stretch.Uniform),
                new Setter(Layoutable.WidthProperty, 12d),
                new Setter(Layoutable.HeightProperty, 12d),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("ok"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF28A745)) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("update"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ErrorMessage")) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("warning"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFC107)) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("urgent"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFC82333)) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("expired"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF343A40)) }
        });
        // Calibration badges use the calibrationIcon fill for their glyph. The urgent and expired
        // variants, with longer selectors, restore the fill of the general badge path style.
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("calibration").Child().OfType<Panel>().Child().OfType<Path>())
        {
            Setters = { new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF343A40)) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("calibration").Class("urgent").Child().OfType<Panel>().Child().OfType<Path>())
        {
            Setters = { new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("statusIcon").Class("calibration").Class("expired").Child().OfType<Panel>().Child().OfType<Path>())
        {
            Setters = { new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
        });
    }

    private static Grid BuildContent(IServiceProvider serviceProvider, NameScope nameScope, ConnectedDevicesView view)
    {
        // Row 0 holds the header and row 1 holds three overlapping views, with visibility bindings
        // choosing which shows. The banner shows when the list is empty, the carousel when it is
        // non-empty and cards mode is on, and the list when it is non-empty and synthetic mode is
        // on.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*")
        };

        root.Children.Add(BuildHeader(serviceProvider));
        root.Children.Add(BuildNoDeviceMessage(serviceProvider, nameScope));

        var carousel = new DeviceCardsCarousel();
        Grid.SetRow(carousel, 1);
        // The "!" prefix negates the bound value, and BoolConverters.And requires both inputs to
        // be true.
        carousel.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings = { new Binding("Display.IsCards"), new Binding("!IsConnectedDeviceListEmpty") }
        });
        root.Children.Add(carousel);

        root.Children.Add(BuildDevicesList(serviceProvider, nameScope, view));

        return root;
    }

    private static Grid BuildHeader(IServiceProvider serviceProvider)
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 10, 0)
        };
        // Header sits in row 0 with an Auto height, so it takes only the space its title and pill
        // need.
        Grid.SetRow(header, 0);

        var title = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 25,
            Margin = new Thickness(10, 5, 0, 11)
        };
        Grid.SetColumn(title, 0);
        // Text comes through SetTranslated, so it is bound when the translation provider returns a
        // binding.
        SetTranslated(serviceProvider, title, TextBlock.TextProperty, "Connected_devices_section_title");
        header.Children.Add(title);

        var pill = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 6)
        };
        pill.Classes.Add("viewModePill");
        Grid.SetColumn(pill, 1);
        // Mode switching is hidden while there is nothing to display.
        pill.Bind(Visual.IsVisibleProperty, new Binding("!IsConnectedDeviceListEmpty"));

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2
        };
        // Both buttons share one builder; only the bound paths, tooltip key and glyph differ.
        buttons.Children.Add(BuildViewModeButton(serviceProvider, "Display.IsSynthetic", "Display.ShowSyntheticCommand", "Devices_display_synthetic", ListIconGlyph));
        buttons.Children.Add(BuildViewModeButton(serviceProvider, "Display.IsCards", "Display.ShowCardsCommand", "Devices_display_cards", CardsIconGlyph));
        pill.Child = buttons;

        header.Children.Add(pill);
        return header;
    }

    private static Button BuildViewModeButton(IServiceProvider serviceProvider, string selectedPath, string commandPath, string tipKey, string glyph)
    {
        var button = new Button();
        button.Classes.Add("viewMode");
        // Adds the "on" class while the bound mode flag is true, which triggers the
        // selected-button style.
        button.BindClass("on", new Binding(selectedPath), null);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        SetTranslated(serviceProvider, button, ToolTip.TipProperty, tipKey);
        // The same translated key feeds both the tooltip and the accessible name.
        SetTranslated(serviceProvider, button, AutomationProperties.NameProperty, tipKey);

        var icon = new Path
        {
            Data = Geometry.Parse(glyph)
        };
        icon.Classes.Add("viewModeGlyph");

        // Glyph coordinates are laid out on a 24x24 canvas, and the 17x17 Viewbox scales the whole
        // canvas down uniformly.
        var canvas = new Canvas
        {
            Width = 24,
            Height = 24
        };
        canvas.Children.Add(icon);

        button.Content = new Viewbox
        {
            Width = 17,
            Height = 17,
            Child = canvas
        };

        return button;
    }

    private static Grid BuildNoDeviceMessage(IServiceProvider serviceProvider, NameScope nameScope)
    {
        // Created fully transparent; only the noDeviceFadeIn style animation makes it visible, and
        // Name must stay in sync with that style's selector.
        var message = new Grid
        {
            Name = "noDeviceMessage",
            Margin = new Thickness(0),
            Opacity = 0,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Registered in the view's name scope; the style itself matches on the Name property.
        nameScope.Register("noDeviceMessage", message);
        Grid.SetRow(message, 1);
        message.Bind(Visual.IsVisibleProperty, new Binding("IsConnectedDeviceListEmpty"));

        var banner = new Border
        {
            Background = new ImmutableSolidColorBrush(0x8C16619D),
            BorderBrush = new ImmutableSolidColorBrush(0x38FFFFFF),
            BorderThickness = new Thickness(0, 1, 0, 1)
        };

        var content = new StackPanel
        {
            Margin = new Thickness(16, 22, 16, 22),
            Spacing = 8
        };

        var title = new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        title.Classes.Add("noDeviceTitle");
        SetTranslated(serviceProvider, title, TextBlock.TextProperty, "Connected_devices_no_device");
        content.Children.Add(title);

        // Icon column is Auto and text takes the rest, so long hints wrap beside the icon.
        var hintRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        var icon = new Path
        {
            Stretch = Stretch.Uniform,
            Data = Geometry.Parse(NoDeviceIconGlyph)
        };
        icon.Classes.Add("noDeviceIcon");
        Grid.SetColumn(icon, 0);
        // Icon fill and hint foreground share the LabelText resource so they stay the same colour.
        icon.Bind(Shape.FillProperty, new DynamicResourceExtension("LabelText"));
        hintRow.Children.Add(icon);

        var hint = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Left
        };
        hint.Classes.Add("noDeviceHint");
        Grid.SetColumn(hint, 1);
        SetTranslated(serviceProvider, hint, TextBlock.TextProperty, "Connected_devices_no_device_hint");
        hint.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LabelText"));
        hintRow.Children.Add(hint);

        content.Children.Add(hintRow);
        banner.Child = content;
        message.Children.Add(banner);

        return message;
    }

    private static ScrollViewer BuildDevicesList(IServiceProvider serviceProvider, NameScope nameScope, ConnectedDevicesView view)
    {
        // Vertical scrollbar is always shown, not only on overflow.
        var scrollViewer = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Visible
        };
        Grid.SetRow(scrollViewer, 1);
        scrollViewer.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings = { new Binding("Display.IsSynthetic"), new Binding("!IsConnectedDeviceListEmpty") }
        });

        var devicesList = new ItemsControl
        {
            Name = "connectedDevicesList",
            Focusable = false,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 0, 5),
            ItemsPanel = ColumnsItemsPanelTemplate,
            ItemTemplate = view.DeviceRowTemplate
        };
        nameScope.Register("connectedDevicesList", devicesList);
        // Items come from the data context's Devices; the element is registered under its Name
        // above.
        devicesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Devices"));
        devicesList.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("MainText"));

        scrollViewer.Content = devicesList;
        return scrollViewer;
    }

    private static void SetTranslated(IServiceProvider serviceProvider, AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // Asks the translation extension for a value. A binding result is bound so the text can
        // change later, and any other result is set once as a fixed value.
        var value = new TrExtension(key).ProvideValue(serviceProvider);
        if (value is BindingBase binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
