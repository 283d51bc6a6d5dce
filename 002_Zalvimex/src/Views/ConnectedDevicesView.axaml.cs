using System.Collections;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;

namespace Zalvimex.Views;

public partial class ConnectedDevicesView : UserControl
{
    private static readonly FuncControlTemplate ContentBorderTemplate = new((parent, scope) => new Border
    {
        [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
        [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
        Child = new ContentPresenter
        {
            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        },
    });

    private static readonly FuncTemplate<Panel?> ColumnsItemsPanelTemplate = new(() => new UniformGrid
    {
        [!UniformGrid.ColumnsProperty] = new Binding(ColumnCountProperty.Name)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ConnectedDevicesView),
            },
        },
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Top,
    });

    private async void DeviceSettings_UpdateButtonClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is not DeviceSettingsView deviceSettingsView)
        {
            return;
        }
        // Any hidden update button on another device is shown again, so only the pressed device
        // shows its button as used.
        foreach (DeviceSettingsView item in _backgroundGrid.Children.Cast<DeviceSettingsView>())
        {
            if (item != deviceSettingsView && item.UpdateButton.IsVisible == false)
            {
                item.UpdateButton.IsVisible = true;
            }
        }

        // Save knob color
        if (deviceSettingsView.IsConnected == true && deviceSettingsView.ViewModel.OutputKnobColor != null)
        {
            await Resources.Json.JsonResources.AddDeviceKnobColorAsync(deviceSettingsView.ViewModel.DeviceName, deviceSettingsView.ViewModel.OutputKnobColor);
        }

        deviceSettingsView.UpdateButton.IsVisible = false;

        await Resources.Json.JsonResources.AddDevicePollingPeriodAsync(deviceSettingsView.ViewModel.DeviceName, deviceSettingsView.ViewModel.PollingPeriod);

        // Notify the ViewModel to update all DeviceSettingsViewModel changes at once
        var parentViewModel = deviceSettingsView.ViewModel.ParentViewModel as DeviceSettingsListViewModel;
        // A single command runs on the parent list view model to apply every device's settings
        // change together.
        parentViewModel?.UpdateDeviceSettingsCommand.Execute(null);
    }

    private void LayoutGrid()
    {
        int actualColumns;
        (int width, int height) imageSize;

        // With no column definitions, 4 is passed in, but GetActualColumnsCount never reads its
        // argument, so the count comes only from Bounds.Width.
        actualColumns = GetActualColumnsCount(_imagesGrid.ColumnDefinitions.Count == 0 ? 4 : _imagesGrid.ColumnDefinitions.Count);
        _imagesGrid.Columns = actualColumns;
        _backgroundGrid.Columns = actualColumns;

        imageSize = CalculateImageSize(actualColumns);
        UpdateChildrenSizes(imageSize);
    }

    private int GetActualColumnsCount(int currentColumnsCount)
    {
        int availableWidth = (int)Bounds.Width;

        int maxPossibleColumns = availableWidth / MinImageWidth;

        // Widths of exactly 480 or 320 always get a single column, before the fit loop runs; a
        // width below MinImageWidth also gives one column, since the division yields zero.
        if (maxPossibleColumns == 0 || Bounds.Width == 480 || Bounds.Width == 320)
        {
            return 1;
        }

        // Tries the most columns first and settles on the first count whose half-width height
        // still reaches MinImageHeight. With a width of 1200 and MinImageWidth 300, it tries 4
        // columns: 300 wide gives 150 high, and 3 is tried only if 150 falls short.
        for (int columns = maxPossibleColumns; columns >= 1; columns--)
        {
            int potentialWidth = availableWidth / columns;
            int potentialHeight = potentialWidth / 2;

            if (potentialHeight >= MinImageHeight)
            {
                return columns;
            }
        }

        return 1;
    }

    private (int width, int height) CalculateImageSize(int columnsCount)
    {
        int maxWidth = (int)Bounds.Width - ChildMargin.Left;
        // Rounds up, so an odd width such as 901 gives a height of 451.
        int maxHeight = (int)Math.Ceiling((double)maxWidth / 2);

        // Width per column loses a fixed 150 and height is half the width before that. With a
        // width of 1000, a left margin of 0 and 2 columns, this gives (350, 250). Three or more
        // columns on a narrow view can make the width zero or negative.
        return ((maxWidth / columnsCount) - 150, maxHeight / columnsCount);
    }

    private void UpdateChildrenSizes((int width, int height) imageSize)
    {
        foreach (Image? child in _imagesGrid.Children)
        {
            if (child != null)
            {
                // The sizes are capped at MaxImageWidth and MaxImageHeight, so large windows do
                // not stretch the images past these limits.
                child.Width = Math.Min(MaxImageWidth, imageSize.width);
                child.Height = Math.Min(MaxImageHeight, imageSize.height);
                child.Margin = new Thickness(15);
            }
        }
    }

    private async void SwitchImagesGrid(IList oldItems, IList? newItems)
    {
        // Waits briefly before rebuilding the grid. The method is async void, so the caller does
        // not wait for this delay.
        await Task.Delay(50);

        SwitchControlsPageAnimationAsync(oldItems, newItems);

        if (ControlsExposed)
        {
            ResetBackgroundGridPositions(true);
        }
        else
        {
            ResetBackgroundGridPositions(false);
        }

        ChangeRenderTargetBinding((Parent as Panel)?.Bounds.Width);
    }

    public void SwitchControlsPageAnimationAsync(IList oldItems, IList? newItems)
    {
        _imagesGrid.Children.Clear();

        // perform animation
        if (newItems != null)
        {
            foreach (var image in newItems)
            {
                if (image is PanelRenderTargetImage renderTargetImage)
                {
                    // A control can have only one visual parent, so the image is taken out of its
                    // old Border before it is added to _imagesGrid.
                    bool hasParent = renderTargetImage.renderTargetBorderImage.Parent != null;

                    if (hasParent)
                    {
                        (renderTargetImage.renderTargetBorderImage.Parent as Border)!.Child = null;
                    }

                    var slidingInDevice = renderTargetImage.renderTargetBorderImage;

                    _imagesGrid.Children.Add(slidingInDevice);

                    var binding = new Binding()
                    {
                        Path = renderTargetImage.Path,
                        Mode = renderTargetImage.Mode,
                        Converter = renderTargetImage.Converter,
                    };

                    slidingInDevice.Bind(Image.SourceProperty, binding);

                    SlideInSwitchControlsAnimation?.RunAsync(slidingInDevice);

                    // Items that stay on the new page are taken out of oldItems, so only images
                    // that leave the page get the slide-out animation. This changes the caller's
                    // list.
                    if (oldItems.Contains(renderTargetImage))
                    {
                        oldItems.Remove(renderTargetImage);
                    }
                }
            }
        }

        if (oldItems != null)
        {
            foreach (var image in oldItems)
            {
                if (image is PanelRenderTargetImage renderTargetImage)
                {
                    SlideOutSwitchControlsAnimation?.RunAsync(renderTargetImage.renderTargetBorderImage);
                }
            }
        }
    }

    private void UserControl_PointerWheelChanged(object? sender, Avalonia.Input.PointerWheelEventArgs e)
    {
        // Scrolling only works while controls are hidden and more than four images are shown.
        if (ControlsExposed == false && _imagesGrid.Children.Count > 4)
        {
            if (e.Delta.Y < 0)
            {
                if (BackgroundGridHeight > _scrollView.Bounds.Height)
                {
                    if (_moduleName.IsVisible == true)
                    {
                        _moduleName.IsVisible = false;
                        // Scrolling down the first time hides the module name, and the stored
                        // height drops by its 50 pixels.
                        BackgroundGridHeight -= 50;
                    }

                    BackgroundGridPositionAsync(BackgroundGridPositionOffset -= 100);
                }
                else
                {
                    // When the grid no longer goes past the scroll view, the offset snaps to the
                    // limit and the stored height is reset from the actual bounds.
                    BackgroundGridPositionOffset = GetOffsetDifference((int)_backgroundGrid.Bounds.Height, (int)_scrollView.Bounds.Height);

                    BackgroundGridPositionAsync(BackgroundGridPositionOffset);

                    BackgroundGridHeight = (int)_backgroundGrid.Bounds.Height;
                }
            }
            else if (e.Delta.Y > 0)
            {
                int maxHeightWithoutModuleName = (int)_backgroundGrid.Bounds.Height - 50;

                // Scrolling up shows the module name again and re-centres the grid. Half of the
                // height gap between scroll view and grid is used as the offset.
                if (BackgroundGridHeight < maxHeightWithoutModuleName && _moduleName.IsVisible == false)
                {
                    _moduleName.IsVisible = true;
                    BackgroundGridHeight += 50; // _moduleName isn't pre-loaded in _backgroundGrid.Bounds, so as we "add"
                                                // it, we need to increment the bounds

                    var gridAllChildrenDifference = (int)_scrollView.Bounds.Height - (int)_backgroundGrid.Bounds.Height;
                    var halfDifference = gridAllChildrenDifference / 2;

                    BackgroundGridPositionOffset = halfDifference;
                    BackgroundGridPositionAsync(BackgroundGridPositionOffset);
                }
                else
                {
                    // If the name is already visible, the grid returns to the top.
                    BackgroundGridPositionOffset = 0;
                    BackgroundGridPositionAsync(BackgroundGridPositionOffset);
                }
            }
        }
    }
}
