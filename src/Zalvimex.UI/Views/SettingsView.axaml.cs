/*
 * Drives a horizontally scrolling row of settings tab pills with arrow buttons, mouse-wheel
 * scrolling and automatic reveal of the selected tab. Scroll, size, wheel and arrow events all go
 * through one clamped scroll helper and a refresh of arrow visibility. The data context's view
 * model is watched, so each change of selected tab index scrolls that pill into view after layout.
 */
using System;
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

using Zalvimex.ViewModels;

namespace Zalvimex.Views;

public partial class SettingsView : UserControl
{
    private const double ArrowStep = 140;
    private const double WheelStep = 60;
    private const double ArrowWidth = 34;

    private SettingsViewModel? _viewModel;

    public SettingsView()
    {
        InitializeComponent();

        NavScroll.ScrollChanged += (_, _) => UpdateNavArrows();
        NavScroll.SizeChanged += (_, _) => UpdateNavArrows();
        NavScroll.PointerWheelChanged += OnNavWheel;
        NavLeft.Click += (_, _) => ScrollNavBy(-ArrowStep);
        NavRight.Click += (_, _) => ScrollNavBy(ArrowStep);

        DataContextChanged += (_, _) => WatchSelectedTab();
    }

    /// <summary>
    /// Extent minus viewport, floored at zero; for example, content 900 wide in a 600 viewport
    /// gives 300, and content narrower than the viewport gives 0.
    /// </summary>
    private double MaxNavOffset => Math.Max(0, NavScroll.Extent.Width - NavScroll.Viewport.Width);

    /// <summary>
    /// The horizontal offset is always clamped by hand to the scrollable range.
    /// </summary>
    private void ScrollNavBy(double delta)
    {
        NavScroll.Offset = new Vector(Math.Clamp(NavScroll.Offset.X + delta, 0, MaxNavOffset), 0);
    }

    private void UpdateNavArrows()
    {
        // The half-pixel margin keeps an arrow hidden when fractional layout leaves the offset
        // just off an edge.
        NavLeft.IsVisible = NavScroll.Offset.X > 0.5;
        NavRight.IsVisible = NavScroll.Offset.X < MaxNavOffset - 0.5;
    }

    private void OnNavWheel(object? sender, PointerWheelEventArgs e)
    {
        // With nothing to scroll, the wheel event is left unhandled so it can reach other
        // handlers.
        if (MaxNavOffset <= 0)
        {
            return;
        }

        // A wheel step with Delta.Y of 1 moves the row 60 to the left.
        ScrollNavBy(-e.Delta.Y * WheelStep);
        e.Handled = true;
    }

    /// <summary>
    /// Follows the view model's selected tab so the current pill is pushed into the viewport.
    /// </summary>
    private void WatchSelectedTab()
    {
        if (_viewModel != null)
        {
            // Unsubscribing the previous view model first keeps it from still driving this view
            // after the data context changes.
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _viewModel = DataContext as SettingsViewModel;

        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            BringSelectedTabIntoView();
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SettingsViewModel.SelectedTabIndex))
        {
            BringSelectedTabIntoView();
        }
    }

    /// <summary>
    /// Scrolls are deferred until after layout; a second pass then nudges the tab so it
    /// is not hidden under the arrow buttons.
    /// </summary>
    private void BringSelectedTabIntoView()
    {
        Dispatcher.UIThread.Post(() =>
        {
            int index = _viewModel?.SelectedTabIndex ?? 0;
            // Skips an index with no matching child, such as -1.
            if (index < 0 || index >= NavTabs.Children.Count)
            {
                return;
            }

            Control tab = NavTabs.Children[index];
            tab.BringIntoView();

            Dispatcher.UIThread.Post(() =>
            {
                if (tab.TranslatePoint(new Point(0, 0), NavScroll) is not { } position)
                {
                    return;
                }

                // For example, with a viewport of 600, a tab at x 580 and a tab width of 60, right
                // is 640. That is past 566, so the row scrolls by 74.
                double right = position.X + tab.Bounds.Width;
                // Nudges only when the row can still scroll that way.
                if (position.X < ArrowWidth && NavScroll.Offset.X > 0)
                {
                    ScrollNavBy(position.X - ArrowWidth);
                }
                else if (right > NavScroll.Viewport.Width - ArrowWidth && NavScroll.Offset.X < MaxNavOffset)
                {
                    ScrollNavBy(right - (NavScroll.Viewport.Width - ArrowWidth));
                }
            }, DispatcherPriority.Loaded);
        }, DispatcherPriority.Loaded);
    }
}
