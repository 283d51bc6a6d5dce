/*
 * Picks at startup how the user button shows its menu, either as an inline menu toggled through
 * the view model or as a flyout, and on every press records whether the menu should use its touch
 * layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Zalvimex.ViewModels.UserControls;
using System;

namespace Zalvimex.Views.UserControls;

public partial class NavigationMenu : UserControl
{
    public NavigationMenu()
    {
        InitializeComponent();

        if (NavigationMenuViewModel.UseInlineUserMenu)
        {
            // Removing the flyout stops the button opening it, so a click only toggles the inline
            // menu.
            UserButton.Flyout = null;
            UserButton.Click += (_, _) =>
                (DataContext as NavigationMenuViewModel)?
                    .ToggleUserMenuCommand.Execute(null);
        }
        else
        {
            // Closes the flyout once an entry is chosen.
            FlyoutMenu.EntryPicked += (_, _) => UserButton.Flyout?.Hide();
        }

        // Detect touch input on the user button
        UserButton.AddHandler(PointerPressedEvent, OnUserButtonPointerPressed, RoutingStrategies.Tunnel);
    }

    private void OnUserButtonPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is NavigationMenuViewModel vm)
        {
            // Android always counts as touch; elsewhere the pointer type of each press decides, so
            // switching between mouse and touch updates the flag.
            vm.UseTouchMenu = OperatingSystem.IsAndroid() || e.Pointer.Type == PointerType.Touch;
        }
    }
}
