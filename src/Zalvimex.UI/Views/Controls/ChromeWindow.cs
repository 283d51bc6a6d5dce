/*
 * Provides a window whose title bar, minimize and close buttons and eight edge and corner resize
 * grips come from named template parts wired up in OnApplyTemplate. A left-button press on the
 * title bar starts a move drag. On a grip, it starts a resize drag toward that grip's edge, but
 * only while CanResize is true. On Linux the window also asks for a transparent surface and
 * carries the "rounded" class only while in the Normal state. PushToFront brings the window back
 * from hidden or minimized and raises it above the others.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Zalvimex.Services;

namespace Zalvimex.Views.Controls
{
    public class ChromeWindow : Window
    {
        /// <summary>
        /// Returning ChromeWindow here makes windows derived from this class pick up the
        /// ChromeWindow theme instead of looking for one keyed by their own type.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(ChromeWindow);

        // Rounded corners are drawn by the window itself, on Linux only.
        private static readonly bool RoundedCorners = OperatingSystem.IsLinux();

        /// <summary>
        /// These are parts of the last applied template, kept so their handlers can be detached on
        /// the next apply; each is null when the template lacks that part.
        /// </summary>
        private Control? _titleBar;
        private Button? _minimizeButton;
        private Button? _closeButton;

        // Per-grip handlers, kept so a re-apply of the template can actually detach the old ones.
        private readonly List<(Control grip, EventHandler<PointerPressedEventArgs> handler)> _resizeGrips = new();

        public ChromeWindow()
        {
            if (RoundedCorners)
            {
                // A transparent level is requested so the window can show through where its
                // corners are rounded away.
                TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
                // This sets the class for the initial state; later state changes arrive through
                // OnPropertyChanged.
                UpdateRoundedCorners();
            }
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // The class is re-evaluated on every WindowState change, so maximizing, minimizing or
            // restoring keeps it in step.
            if (RoundedCorners && change.Property == WindowStateProperty)
                UpdateRoundedCorners();
        }

        private void UpdateRoundedCorners()
        {
            // Corners are rounded only in the normal window state.
            Classes.Set("rounded", WindowState == WindowState.Normal);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // The opened window is passed to any UiPlatform.WindowOpened subscriber; with none,
            // the null-conditional call does nothing.
            UiPlatform.WindowOpened?.Invoke(this);
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // Detach the previous template's handlers first, so a template re-apply does not
            // leak them.
            if (_titleBar != null)
            {
                _titleBar.PointerPressed -= OnTitleBarPointerPressed;
            }

            if (_minimizeButton != null)
            {
                _minimizeButton.Click -= OnMinimizeClick;
            }

            if (_closeButton != null)
            {
                _closeButton.Click -= OnCloseClick;
            }

            foreach (var (grip, handler) in _resizeGrips)
            {
                grip.PointerPressed -= handler;
            }

            // The list is cleared before the grips are re-attached, because AttachResizeGrip
            // appends to it.
            _resizeGrips.Clear();

            // A grip absent from the template is skipped, so a template may supply any subset of
            // the eight.
            AttachResizeGrip(e, "PART_ResizeLeft", WindowEdge.West);
            AttachResizeGrip(e, "PART_ResizeRight", WindowEdge.East);
            AttachResizeGrip(e, "PART_ResizeTop", WindowEdge.North);
            AttachResizeGrip(e, "PART_ResizeBottom", WindowEdge.South);
            AttachResizeGrip(e, "PART_ResizeTopLeft", WindowEdge.NorthWest);
            AttachResizeGrip(e, "PART_ResizeTopRight", WindowEdge.NorthEast);
            AttachResizeGrip(e, "PART_ResizeBottomLeft", WindowEdge.SouthWest);
            AttachResizeGrip(e, "PART_ResizeBottomRight", WindowEdge.SouthEast);

            // The fields are replaced only after the old handlers were removed above; swapping
            // that order would leave the previous parts subscribed.
            _titleBar = e.NameScope.Find<Control>("PART_TitleBar");
            _minimizeButton = e.NameScope.Find<Button>("PART_MinimizeButton");
            _closeButton = e.NameScope.Find<Button>("PART_CloseButton");

            if (_titleBar != null)
            {
                _titleBar.PointerPressed += OnTitleBarPointerPressed;
            }

            if (_minimizeButton != null)
            {
                _minimizeButton.Click += OnMinimizeClick;
            }

            if (_closeButton != null)
            {
                _closeButton.Click += OnCloseClick;
            }
        }

        private void AttachResizeGrip(TemplateAppliedEventArgs e, string name, WindowEdge edge)
        {
            var grip = e.NameScope.Find<Control>(name);
            if (grip == null)
            {
                return;
            }

            // Named closure so a template re-apply can unsubscribe the exact same instance.
            EventHandler<PointerPressedEventArgs> handler = (_, args) =>
            {
                // CanResize is read at press time, so changing it takes effect without re-applying
                // the template.
                if (CanResize && args.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                {
                    BeginResizeDrag(edge, args);
                }
            };

            grip.PointerPressed += handler;
            _resizeGrips.Add((grip, handler));
        }

        /// <summary>
        /// This is the close button's hook; by default it closes the window, and a derived window
        /// can override it to act differently.
        /// </summary>
        protected virtual void OnCloseButtonClicked()
        {
            Close();
        }

        private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only a left-button press moves the window; other buttons are ignored here.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        }

        private void OnMinimizeClick(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            OnCloseButtonClicked();
        }

        /// <summary>
        /// The window is shown if hidden, restored if minimized, then activated, so it ends visible
        /// and active from any starting state.
        /// </summary>
        public void PushToFront()
        {
            if (!IsVisible)
            {
                Show();
            }

            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Activate();

            // Toggle Topmost so the window manager restacks the window above the others.
            Topmost = true;
            Topmost = false;

            // Restore keyboard input to the content area after forced activation.
            Focus();
        }
    }
}
