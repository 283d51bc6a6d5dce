/*
 * Makes a menu whose item clicks, once queued on the UI thread, close the user menu through the
 * NavigationMenuViewModel in its DataContext and then raise EntryPicked.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Zalvimex.ViewModels.UserControls;

namespace Zalvimex.Views.UserControls;

public partial class CornerMenu : UserControl
{
    public event EventHandler? EntryPicked;

    public CornerMenu()
    {
        InitializeComponent();
    }

    private void MenuItem_OnClick(object? sender, RoutedEventArgs e)
    {
        // Post queues the work rather than running it inline, so it runs after this click handler
        // returns.
        Dispatcher.UIThread.Post(() =>
        {
            // If DataContext is not that view model, nothing is closed, but EntryPicked still
            // fires.
            var model = DataContext as NavigationMenuViewModel;
            model?.CloseUserMenuCommand.Execute(null);
            EntryPicked?.Invoke(this, EventArgs.Empty);
        });
    }
}
