using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Zalvimex.ViewModels;
using Zalvimex.Views.Controls;

namespace Zalvimex.Views.UserControls;

/// <summary>
/// Horizontally scrolling row of device cards with arrow buttons, page dots, mouse drag and
/// wheel navigation; the row settles on a whole card once movement stops. The width math
/// is <see cref="CardsCarouselLayout"/>.
/// </summary>
public partial class DeviceCardsCarousel : UserControl
{
    // ---------- Dependency properties ----------

    public static readonly StyledProperty<double> CardWidthProperty =
        AvaloniaProperty.Register<DeviceCardsCarousel, double>(nameof(CardWidth), 280);

    /// <summary>Hero strip height shared by all cards, derived from the viewport and the tallest card.</summary>
    public static readonly StyledProperty<double> HeroHeightProperty =
        AvaloniaProperty.Register<DeviceCardsCarousel, double>(nameof(HeroHeight), 150);

    /// <summary>Card height: the tallest card at rest plus the hero strip.</summary>
    public static readonly StyledProperty<double> CardHeightProperty =
        AvaloniaProperty.Register<DeviceCardsCarousel, double>(nameof(CardHeight), 0);

    public double CardWidth
    {
        get => GetValue(CardWidthProperty);
        set => SetValue(CardWidthProperty, value);
    }

    public double HeroHeight
    {
        get => GetValue(HeroHeightProperty);
        set => SetValue(HeroHeightProperty, value);
    }

    public double CardHeight
    {
        get => GetValue(CardHeightProperty);
        set => SetValue(CardHeightProperty, value);
    }

    /// <summary>Page dots, one per device when there are several.</summary>
    public ObservableCollection<CardsPageDot> Dots { get; } = new();

    private const double DragThreshold = 6;

    private static readonly TimeSpan SettleDelay = TimeSpan.FromMilliseconds(140);
    private static readonly TimeSpan SlideDuration = TimeSpan.FromMilliseconds(240);
    private static readonly TimeSpan SlideFrame = TimeSpan.FromMilliseconds(15);
    private static readonly TimeSpan WheelThrottle = TimeSpan.FromMilliseconds(220);

    // Full cards that fit the scroller; 1 until the width is measured.
    private int _cardsPerPage = 1;

    private INotifyCollectionChanged? _devices;

    private readonly DispatcherTimer _settleTimer;
    private DispatcherTimer? _slideTimer;
    private DateTime _slideStart;
    private double _slideFrom;
    private double _slideTo;

    private bool _pointerDown;
    private Point _dragOrigin;
    private double _dragOriginOffset;
    private bool _dragging;

    public DeviceCardsCarousel()
    {
        InitializeComponent();
        DotsHost.ItemsSource = Dots;

        _settleTimer = new DispatcherTimer { Interval = SettleDelay };
        _settleTimer.Tick += (_, _) =>
        {
            // The timer is one-shot: each scroll restarts it, so it fires only once 140 ms pass
            // with no scroll.
            _settleTimer.Stop();
            if (!_pointerDown && _slideTimer is null)
                SnapToNearestCard();
        };

        // Any scroll refreshes the arrows and dots; outside a drag or slide it restarts the settle
        // timer so the row settles on a whole card once movement stops.
        Scroller.ScrollChanged += (_, _) =>
        {
            Refresh();
            // During a drag or slide the offset is set on purpose, so settling is deferred until
            // the pointer is released or the slide finishes.
            if (!_pointerDown && _slideTimer is null)
            {
                _settleTimer.Stop();
                _settleTimer.Start();
            }
        };

        // Tunnel routing with handledEventsToo lets the carousel see presses, moves and releases
        // before cards or buttons inside the row handle them, so a drag can start over any card.
        Scroller.AddHandler(InputElement.PointerPressedEvent,
            Scroller_OnPointerPressed, RoutingStrategies.Tunnel, handledEventsToo: true);
        Scroller.AddHandler(InputElement.PointerMovedEvent,
            Scroller_OnPointerMoved, RoutingStrategies.Tunnel, handledEventsToo: true);
        Scroller.AddHandler(InputElement.PointerReleasedEvent,
            Scroller_OnPointerUp, RoutingStrategies.Tunnel, handledEventsToo: true);
        Scroller.PointerCaptureLost += Scroller_OnPointerCaptureLost;
        Scroller.PointerWheelChanged += Scroller_OnPointerWheelChanged;

        // New area width → new card width and draggable range; new device list → new page dots.
        SizeChanged += (_, e) => UpdateLayoutFor(e.NewSize.Width);
        // Card heights can change without resizing the row, so the hero height is recomputed
        // after every layout pass.
        LayoutUpdated += (_, _) => UpdateHeroHeight();
        DataContextChanged += (_, _) =>
        {
            WatchDevices();
            // DataContext can change after sizing, so the current bounds are reused instead of
            // waiting for a resize.
            UpdateLayoutFor(Bounds.Width);
        };
    }

    private void WatchDevices()
    {
        // The old collection is unsubscribed first, so swapping DataContext never leaves duplicate
        // or stale handlers.
        if (_devices is not null)
            _devices.CollectionChanged -= Devices_OnCollectionChanged;

        _devices = (DataContext as ConnectedDevicesViewModel)?.Devices;

        if (_devices is not null)
            _devices.CollectionChanged += Devices_OnCollectionChanged;

        Refresh();
    }

    private void Devices_OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        UpdateLayoutFor(Bounds.Width);

    /// <summary>
    /// Count is 0 when the DataContext is not a ConnectedDevicesViewModel, and every navigation
    /// path treats that as empty.
    /// </summary>
    private int Count => (DataContext as ConnectedDevicesViewModel)?.Devices.Count ?? 0;

    /// <summary>Recomputes cards per page, card width and the row's alignment for the given width.</summary>
    private void UpdateLayoutFor(double width)
    {
        // Width is 0 before the first measure; computing with it would give meaningless card
        // widths.
        if (width <= 0)
            return;

        _cardsPerPage = CardsCarouselLayout.CardsPerPage(width);
        int count = Count;
        CardWidth = CardsCarouselLayout.CardWidth(width, _cardsPerPage, count);

        // A lone card is centred; several start at the left edge.
        Cards.Margin = new Thickness(12, 6, 12, 10);
        Cards.HorizontalAlignment = count <= 1 ? HorizontalAlignment.Center : HorizontalAlignment.Left;

        Refresh();

        // Re-settle on a whole card for the new width.
        _settleTimer.Stop();
        _settleTimer.Start();
    }

    /// <summary>Derives the hero strip height and the card height from the viewport and the tallest card at rest.</summary>
    private void UpdateHeroHeight()
    {
        double viewport = Scroller.Viewport.Height;
        if (viewport <= 0)
            return;

        double tallest = 0;
        foreach (var card in Cards.GetVisualDescendants().OfType<DeviceCard>())
            tallest = Math.Max(tallest, card.RestHeight);

        // Before any card has been measured there is no rest height to size from.
        if (tallest <= 0)
            return;

        double hero = CardsCarouselLayout.HeroHeight(viewport, tallest);
        // The 0.5 tolerance matters because this runs on every LayoutUpdated, and setting the
        // property causes another layout pass. Without it, sub-pixel jitter could keep
        // re-triggering layout.
        if (Math.Abs(hero - HeroHeight) > 0.5)
            HeroHeight = hero;

        // CardHeight = the tallest card at rest plus the (just-computed) hero strip, hence the order.
        double height = tallest + hero;
        // The same 0.5 tolerance as HeroHeight keeps this write from re-triggering layout on every
        // pass.
        if (Math.Abs(height - CardHeight) > 0.5)
            CardHeight = height;
    }

    // ---------- Offsets ----------

    /// <summary>Largest scroll offset that keeps the last card on the right edge.</summary>
    private double MaxOffset => Math.Max(0, Scroller.Extent.Width - Scroller.Viewport.Width);

    /// <summary>Updates the arrows' end state and the page dots from the scroller and the view model.</summary>
    private void Refresh()
    {
        int count = Count;
        double offset = Scroller.Offset.X;
        bool scrollable = count > _cardsPerPage;
        // The 2-pixel margin hides the arrow at an end despite sub-pixel offsets.
        PreviousButton.Classes.Set("atEnd", !scrollable || offset <= 2);
        NextButton.Classes.Set("atEnd", !scrollable || offset >= MaxOffset - 2);

        // One dot per device once there are several.
        if (Dots.Count != (count > 1 ? count : 0))
        {
            // The dots are rebuilt only when the device count changes; otherwise only IsActive is
            // updated below.
            Dots.Clear();
            if (count > 1)
                for (int i = 0; i < count; i++)
                    Dots.Add(new CardsPageDot(i));
        }

        if (Dots.Count > 0)
        {
            var (first, last) = CardsCarouselLayout.VisibleRange(offset, CardWidth, Scroller.Viewport.Width, count);
            for (int i = 0; i < Dots.Count; i++)
                Dots[i].IsActive = i >= first && i <= last;
        }
    }

    /// <summary>First (possibly partly) visible card — the anchor for arrows, wheel and dot navigation.</summary>
    private int FirstVisible() =>
        CardsCarouselLayout.VisibleRange(Scroller.Offset.X, CardWidth, Scroller.Viewport.Width, Count).Item1;

    // ---------- Navigation ----------

    /// <summary>Arrows move one card at a time.</summary>
    private void PreviousButton_OnClick(object? sender, RoutedEventArgs e) =>
        GoTo(FirstVisible() - 1);

    private void NextButton_OnClick(object? sender, RoutedEventArgs e) =>
        GoTo(FirstVisible() + 1);

    /// <summary>A page dot slides the row to its card.</summary>
    private void Dot_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Control { DataContext: CardsPageDot dot })
        {
            GoTo(dot.Index);
            e.Handled = true;
        }
    }

    private void GoTo(int index)
    {
        int count = Count;
        if (count == 0)
            return;

        // The first card is clamped so the last page is always full. For example, with 5 devices
        // and 2 per page, maxFirst is 3, and asking for card 4 shows cards 3 and 4.
        int maxFirst = Math.Max(0, count - _cardsPerPage);
        SlideTo(CardsCarouselLayout.OffsetOf(Math.Clamp(index, 0, maxFirst), CardWidth));
    }

    /// <summary>Settle the row on a whole card.</summary>
    private void SnapToNearestCard()
    {
        int count = Count;
        // A zero card width would make every card offset 0, so snapping is skipped.
        if (count == 0 || CardWidth <= 0)
            return;

        int first = CardsCarouselLayout.SnapIndex(Scroller.Offset.X, CardWidth, count, _cardsPerPage);
        // The last cards settle at the true end of the row.
        double target = Math.Min(CardsCarouselLayout.OffsetOf(first, CardWidth), MaxOffset);

        if (Math.Abs(target - Scroller.Offset.X) > 0.5)
            SlideTo(target);
    }

    /// <summary>
    /// Smooth programmatic move — a cubic ease-out over <see cref="SlideDuration"/>, drawn one
    /// <see cref="SlideFrame"/> at a time.
    /// </summary>
    private void SlideTo(double target)
    {
        // The clamp keeps the animation from targeting beyond the scrollable range.
        target = Math.Clamp(target, 0, MaxOffset);
        _settleTimer.Stop();
        // Only one slide runs at a time; a new target replaces the running one, starting from the
        // current offset.
        _slideTimer?.Stop();
        _slideFrom = Scroller.Offset.X;
        _slideTo = target;
        _slideStart = DateTime.UtcNow;

        // Tiny moves get no timer. _slideTimer is null so later scrolls can schedule a settle
        // again.
        if (Math.Abs(_slideTo - _slideFrom) < 0.5)
        {
            _slideTimer = null;
            return;
        }

        _slideTimer = new DispatcherTimer { Interval = SlideFrame };
        _slideTimer.Tick += (_, _) =>
        {
            // Progress comes from wall-clock time rather than tick count, so late or dropped ticks
            // shorten the animation instead of stretching it. t is capped at 1, so the final tick
            // lands exactly on _slideTo.
            double t = Math.Min(1, (DateTime.UtcNow - _slideStart).TotalMilliseconds
                                   / SlideDuration.TotalMilliseconds);
            // For example, at t = 0.5 eased is 1 - 0.125 = 0.875, so most of the distance is
            // covered in the first half.
            double eased = 1 - Math.Pow(1 - t, 3);   // cubic ease-out
            Scroller.Offset = new Vector(
                _slideFrom + (_slideTo - _slideFrom) * eased, Scroller.Offset.Y);
            if (t >= 1)
            {
                // Clearing _slideTimer lets ScrollChanged restart the settle timer again.
                _slideTimer?.Stop();
                _slideTimer = null;
            }
        };
        _slideTimer.Start();
    }

    // ---------- Drag and wheel ----------

    /// <summary>
    /// Mouse and pen drags pan the row; touch scrolling is left to the ScrollViewer.
    /// </summary>
    private void Scroller_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _pointerDown = true;
        _settleTimer.Stop();
        // Pressing cancels any running slide so the pointer takes over from the current offset.
        _slideTimer?.Stop();
        _slideTimer = null;
        _dragging = false;
        _dragOrigin = e.GetPosition(Scroller);
        _dragOriginOffset = Scroller.Offset.X;
    }

    private void Scroller_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_pointerDown || e.Pointer.Type == PointerType.Touch)
            return;

        double dx = e.GetPosition(Scroller).X - _dragOrigin.X;
        if (!_dragging)
        {
            // A still click stays a click; past the threshold it turns into a pan and takes the pointer.
            if (Math.Abs(dx) < DragThreshold
                || !e.GetCurrentPoint(Scroller).Properties.IsLeftButtonPressed)
                return;
            _dragging = true;
            // Capture keeps move and release events coming while the pointer leaves the scroller
            // mid-drag.
            e.Pointer.Capture(Scroller);
        }

        // The offset is computed from the press origin rather than accumulated, so it cannot
        // drift. The clamp keeps it within 0..MaxOffset.
        Scroller.Offset = new Vector(
            Math.Clamp(_dragOriginOffset - dx, 0, MaxOffset), Scroller.Offset.Y);
    }

    private void Scroller_OnPointerUp(object? sender, PointerReleasedEventArgs e) => EndPointer();

    private void Scroller_OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        // Touch ends on losing capture; a mouse only once a drag has started.
        if (e.Pointer.Type == PointerType.Touch)
            EndPointer();
        else if (_dragging)
            EndPointer();
    }

    private void EndPointer()
    {
        // The guard makes ending idempotent: a release followed by capture loss ends only once.
        if (!_pointerDown)
            return;
        _pointerDown = false;
        _dragging = false;
        _settleTimer.Stop();
        _settleTimer.Start();
    }

    private DateTime _lastWheel = DateTime.MinValue;

    /// <summary>
    /// A wheel notch moves one card, at most once per <see cref="WheelThrottle"/>; the wheel is
    /// left alone while the row overflows vertically.
    /// </summary>
    private void Scroller_OnPointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // Deltas with no vertical part are ignored, as are rows that overflow vertically, so the
        // wheel can scroll them.
        if (Math.Abs(e.Delta.Y) < 0.01 || Scroller.Extent.Height > Scroller.Viewport.Height + 1)
            return;

        e.Handled = true;
        // Even while throttled, the event stays handled so the ScrollViewer does not scroll by
        // itself.
        if ((DateTime.UtcNow - _lastWheel) < WheelThrottle)
            return;
        _lastWheel = DateTime.UtcNow;
        // A negative Y delta moves to the next card, and a positive one to the previous.
        GoTo(FirstVisible() + (e.Delta.Y < 0 ? 1 : -1));
    }
}
