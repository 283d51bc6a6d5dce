/*
 * Builds, in code, the visual tree for one row in the connected-devices list, together with the
 * shared templates, brushes and binding helpers that the row uses. DeviceRowTemplate hands out a
 * template that calls BuildDeviceRow for each item. That method lays out a six-column grid and
 * fills it through the Create* factories. Each factory binds its element to properties of the
 * row's DataContext through ReflectionBinding paths, and the serial link also reaches up to the
 * view's DataContext for its command. Localized text goes through SetTranslated, which runs
 * TrExtension against the small ValueTarget provider defined at the end. Three elements share the
 * actions column, and only their style classes tell them apart.
 */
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
using System;
using Avalonia.Automation;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Zalvimex.Authentication;
using Zalvimex.Common;
using Zalvimex.Cultures;
using Zalvimex.Services;
using Zalvimex.ViewModels;
using Zalvimex.Views.Controls;
using Zalvimex.Views.Converters;
using Zalvimex.Views.UserControls;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace Zalvimex.Views;

public partial class ConnectedDevicesView : UserControl
{
    /// <summary>
    /// Border-based control template that takes its background and corner radius from the templated
    /// control and centers the content on both axes.
    /// </summary>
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

    /// <summary>
    /// Items panel whose UniformGrid Columns is bound by name to ColumnCountProperty on the nearest
    /// ConnectedDevicesView ancestor, so the number of columns follows that view property rather
    /// than a fixed value.
    /// </summary>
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

    /// <summary>
    /// Binding paths read from the device item that is the row's DataContext; the dotted forms walk
    /// into the child objects DeviceValidity and BackgroundTask.
    /// </summary>
    private const string CalibrationStatusPath = "DeviceValidity.Status";
    private const string IsBusyPath = "BackgroundTask.InProgress";
    private const string ProgressValuePath = "BackgroundTask.Percent";
    private const string ProgressTextPath = "BackgroundTask.AdditionalData";

    /// <summary>
    /// Fully transparent, unlike a null brush, so controls painted with it still receive pointer
    /// input over their whole area; the two brushes below are opaque ARGB values shared by both
    /// progress displays.
    /// </summary>
    private static readonly ImmutableSolidColorBrush TransparentBrush = new(0x00FFFFFFu);
    private static readonly ImmutableSolidColorBrush ProgressForeground = new(0xFF4FD0FFu);
    private static readonly ImmutableSolidColorBrush ProgressBackground = new(0xFF8592A3u);

    /// <summary>
    /// A new FuncDataTemplate is created each time this property is read. It ignores the item and
    /// the namescope and builds a fresh row, and the row gets its data only through the DataContext
    /// it inherits from the item container.
    /// </summary>
    internal IDataTemplate DeviceRowTemplate => new FuncDataTemplate<object>((_, _) => BuildDeviceRow());

    /// <summary>
    /// Assembles the row as a fixed 70-pixel-high Border wrapping a grid, and returns the Border.
    /// </summary>
    private Control BuildDeviceRow()
    {
        var row = new Border
        {
            Height = 70d,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(5d)
        };
        // Style hook; the row's look comes from styles matching the deviceRow class, since this
        // method sets no colors.
        row.Classes.Add("deviceRow");

        var grid = new Grid
        {
            Margin = new Thickness(0d),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        row.Child = grid;

        // Columns by index: 0 and 5 are resource-sized side gutters, 1 holds the status icons (26
        // px), 2 the device image (50 px), 3 the texts and serial link, and 4 the progress and
        // action elements.
        grid.ColumnDefinitions.Add(CreateResourceColumn(grid, "DeviceSideWidth"));
        grid.ColumnDefinitions.Add(new ColumnDefinition(26d, GridUnitType.Pixel));
        grid.ColumnDefinitions.Add(new ColumnDefinition(50d, GridUnitType.Pixel));
        grid.ColumnDefinitions.Add(CreateResourceColumn(grid, "DeviceTextWidth"));
        grid.ColumnDefinitions.Add(CreateResourceColumn(grid, "DeviceActionsWidth"));
        grid.ColumnDefinitions.Add(CreateResourceColumn(grid, "DeviceSideWidth"));

        // Cells come from the attached Grid.Column values, so the order of adding only matters for
        // elements in the same column. There, later children draw above earlier ones, which puts
        // the menu panel above the ring and landscape actions in column 4.
        grid.Children.Add(CreateStatusIcons());
        grid.Children.Add(CreateDeviceImage());
        grid.Children.Add(CreateSerialLink());
        // Column 3 stacks three elements by alignment instead of rows: serial link at the top,
        // software version centered but pushed down 15 px, display name at the bottom.
        grid.Children.Add(CreateInfoText("SoftwareVersion", VerticalAlignment.Center, new Thickness(0d, 15d, 0d, 0d)));
        grid.Children.Add(CreateInfoText("DisplayName", VerticalAlignment.Bottom, default));
        grid.Children.Add(CreateRingProgress());
        grid.Children.Add(CreateLandscapeActions());
        grid.Children.Add(CreateMenuActions());

        return row;
    }

    /// <summary>
    /// Three 19-pixel rows with 2 px spacing, 61 px in total, so the stack fits inside the 70-pixel
    /// row.
    /// </summary>
    private Grid CreateStatusIcons()
    {
        var icons = new Grid
        {
            RowDefinitions = new RowDefinitions("19,19,19"),
            RowSpacing = 2d,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(icons, 1);

        // Each factory places its icon in its own row through CreateStatusIcon's row argument (0,
        // 1, 2).
        icons.Children.Add(CreateMirelorIcon());
        icons.Children.Add(CreateUpdateIcon());
        icons.Children.Add(CreateCalibrationIcon());

        return icons;
    }

    /// <summary>
    /// The ok class and the tooltip both follow IsSeriesFetched. The two tooltip texts use opposite
    /// bindings, so exactly one of them is visible in the shared panel.
    /// </summary>
    private Border CreateMirelorIcon()
    {
        var icon = CreateStatusIcon(0);
        icon.BindClass("ok", BindingTo("IsSeriesFetched"), null);

        var tip = new Panel();
        tip.Children.Add(CreateTranslatedTooltip(BindingTo("IsSeriesFetched"), "Device_status_mirelor_recognized"));
        tip.Children.Add(CreateTranslatedTooltip(BindingTo("!IsSeriesFetched"), "Device_status_mirelor_unknown"));
        ToolTip.SetTip(icon, tip);

        var content = new Panel();
        content.Children.Add(new ShapePath
        {
            Data = this.FindResource("DeviceMirelorIcon") as Geometry,
            Margin = new Thickness(0d, 2d, 0d, 0d)
        });
        icon.Child = content;

        return icon;
    }

    /// <summary>
    /// The ok and update classes, the two tooltip lines and the two glyphs are all driven by
    /// IsUpdateAvailable and its negation, so each pair always shows one side only.
    /// </summary>
    private Border CreateUpdateIcon()
    {
        var icon = CreateStatusIcon(1);
        icon.BindClass("ok", BindingTo("!IsUpdateAvailable"), null);
        icon.BindClass("update", BindingTo("IsUpdateAvailable"), null);

        var updateAvailable = CreateTooltipText(BindingTo("IsUpdateAvailable"));
        // Tooltip reads as the translated phrase, a space, then the version in parentheses, for
        // example a version 2.1 gives "(2.1)" after the phrase.
        updateAvailable.Inlines!.Add(CreateTranslatedRun("Device_status_update_available"));
        updateAvailable.Inlines.Add(new Run(" "));
        updateAvailable.Inlines.Add(CreateVersionRun("AvailableUpdateVersion"));

        var upToDate = CreateTooltipText(BindingTo("!IsUpdateAvailable"));
        upToDate.Inlines!.Add(CreateTranslatedRun("Device_status_up_to_date"));
        upToDate.Inlines.Add(new Run(" "));
        upToDate.Inlines.Add(CreateVersionRun("SoftwareVersion"));

        var tip = new Panel();
        tip.Children.Add(updateAvailable);
        tip.Children.Add(upToDate);
        ToolTip.SetTip(icon, tip);

        var updatePath = new ShapePath
        {
            Data = this.FindResource("DeviceUpdateIcon") as Geometry,
            Margin = new Thickness(1d, 0d, 0d, 0d)
        };
        updatePath.Bind(Visual.IsVisibleProperty, BindingTo("IsUpdateAvailable"));

        var upToDatePath = new ShapePath
        {
            Data = this.FindResource("DeviceUpToDateIcon") as Geometry,
            Margin = new Thickness(1d, 0d, 0d, 0d)
        };
        upToDatePath.Bind(Visual.IsVisibleProperty, BindingTo("!IsUpdateAvailable"));

        var content = new Panel();
        content.Children.Add(updatePath);
        content.Children.Add(upToDatePath);
        icon.Child = content;

        return icon;
    }

    /// <summary>
    /// Each of the four state classes is toggled by EnumEqualsConverter with one status name as
    /// parameter, leaving styling to the matching class selectors.
    /// </summary>
    private Border CreateCalibrationIcon()
    {
        var icon = CreateStatusIcon(2);
        icon.Classes.Add("calibration");
        icon.BindClass("ok", BindingTo(CalibrationStatusPath, EnumEqualsConverter.Instance, "Ok"), null);
        icon.BindClass("warning", BindingTo(CalibrationStatusPath, EnumEqualsConverter.Instance, "Warning"), null);
        icon.BindClass("urgent", BindingTo(CalibrationStatusPath, EnumEqualsConverter.Instance, "Urgent"), null);
        icon.BindClass("expired", BindingTo(CalibrationStatusPath, EnumEqualsConverter.Instance, "Expired"), null);

        // Hidden when there is no DeviceValidity object or its status is None; FallbackValue keeps
        // the icon hidden while the binding cannot resolve.
        icon.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            FallbackValue = false,
            Bindings =
            {
                BindingTo("DeviceValidity", ObjectConverters.IsNotNull),
                BindingTo(CalibrationStatusPath, EnumEqualsConverter.NotEqual, "None")
            }
        });

        // Source is the object that TrSourceExtension yields for the key, and the binding reads
        // its Value, which feeds the localized format text into the FormatText converter below.
        var daysLeftSource = new ReflectionBinding { Path = "Value" };
        // ValueTarget receives the binding itself as target object and the property name as a
        // string, because this extension is provided for the binding's Source rather than for a
        // control property.
        daysLeftSource.Source = new TrSourceExtension("Calibration_days_left")
            .ProvideValue(new ValueTarget(daysLeftSource, nameof(ReflectionBinding.Source)));

        // Days-left text shows for every status except Expired, and the expired text added below
        // shows only for Expired, so they never appear together.
        var daysLeft = CreateTooltipText(BindingTo(CalibrationStatusPath, EnumEqualsConverter.NotEqual, "Expired"));
        // If the FormatText resource is missing or is not a multi-value converter, the `as` cast
        // passes null as the converter.
        daysLeft.Bind(TextBlock.TextProperty, new MultiBinding
        {
            Converter = this.FindResource("FormatText") as IMultiValueConverter,
            Bindings =
            {
                daysLeftSource,
                new ReflectionBinding { Path = "DeviceValidity.DaysBeforeInvalidCalibration", Mode = BindingMode.OneWay }
            }
        });

        var tip = new Panel();
        tip.Children.Add(daysLeft);
        tip.Children.Add(CreateTranslatedTooltip(
            BindingTo(CalibrationStatusPath, EnumEqualsConverter.Instance, "Expired"), "Calibration_expired"));
        ToolTip.SetTip(icon, tip);

        var calibrationPath = new ShapePath { Data = this.FindResource("DeviceCalibrationIcon") as Geometry };
        calibrationPath.Classes.Add("calibrationIcon");

        // The stream is disposed when the method returns, after the Bitmap has been built from it.
        // Each row opens and decodes the asset again.
        using var redX = AssetLoader.Open(new Uri("avares://Zalvimex.UI/Assets/Red_X.png"));
        var expiredMark = new Image
        {
            Source = new Bitmap(redX),
            IsHitTestVisible = false,
            Width = 14d,
            Height = 14d,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The bitmap is scaled to a 14-by-14 box, and high-quality interpolation smooths that
        // scaling.
        RenderOptions.SetBitmapInterpolationMode(expiredMark, BitmapInterpolationMode.HighQuality);
        // The red mark sits over the calibration glyph in the same panel and shows only for the
        // Expired status.
        expiredMark.Bind(Visual.IsVisibleProperty, BindingTo(CalibrationStatusPath, EnumEqualsConverter.Instance, "Expired"));

        var content = new Panel();
        content.Children.Add(calibrationPath);
        content.Children.Add(expiredMark);
        icon.Child = content;

        return icon;
    }

    /// <summary>
    /// Common setup for the three status icons: row placement, the statusIcon style class, a shared
    /// press handler and tooltips that open at once, to the right of the icon and 6 px away.
    /// </summary>
    private Border CreateStatusIcon(int row)
    {
        var icon = new Border();
        Grid.SetRow(icon, row);
        icon.Classes.Add("statusIcon");
        icon.PointerPressed += StatusIcon_OnPointerPressed;
        ToolTip.SetShowDelay(icon, 0);
        ToolTip.SetBetweenShowDelay(icon, 0);
        ToolTip.SetPlacement(icon, PlacementMode.Right);
        ToolTip.SetHorizontalOffset(icon, 6d);
        return icon;
    }

    /// <summary>
    /// Picks the picture from SerialNumber through the SerialNumberToImageConverter resource. If
    /// that resource is absent, the cast leaves the converter null and the raw serial number
    /// reaches Source.
    /// </summary>
    private Image CreateDeviceImage()
    {
        var image = new Image
        {
            Margin = new Thickness(3d, 5d, 3d, 5d),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(image, 2);
        image.Bind(Image.SourceProperty,
            BindingTo("SerialNumber", this.FindResource("SerialNumberToImageConverter") as IValueConverter));
        RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.HighQuality);
        return image;
    }

    private Button CreateSerialLink()
    {
        var link = new Button { VerticalAlignment = VerticalAlignment.Top };
        Grid.SetColumn(link, 3);
        link.Classes.Add("serialLink");
        // The row's DataContext is the device, so the command is taken from the enclosing view's
        // DataContext through an ancestor lookup, while the parameter is the device's ProtocolId.
        link.Bind(Button.CommandProperty, new ReflectionBinding
        {
            Path = "DataContext.OpenMirelorSeriesCommand",
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ConnectedDevicesView)
            }
        });
        link.Bind(Button.CommandParameterProperty, BindingTo("ProtocolId"));
        // The same translated text serves as tooltip and as accessibility name.
        SetTranslated(link, ToolTip.TipProperty, "Device_open_in_mirelor");
        SetTranslated(link, AutomationProperties.NameProperty, "Device_open_in_mirelor");

        var content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 6d
        };
        link.Content = content;

        var serialText = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        serialText.Classes.Add("serialText");
        serialText.Bind(TextBlock.TextProperty, BindingTo("SerialNumber"));
        BindResource(serialText, TextBlock.ForegroundProperty, "MainText");
        content.Children.Add(serialText);

        // Path coordinates lie within a 24-by-24 box. The canvas gives that box its size and the
        // Viewbox scales it down to 16 by 16.
        var glyph = new ShapePath
        {
            Data = Geometry.Parse(
                "M14,4 L20,4 L20,10 M20,4 L11,13 M18,14 L18,18 A2,2 0 0 1 16,20 L6,20 A2,2 0 0 1 4,18 L4,8 A2,2 0 0 1 6,6 L10,6")
        };
        glyph.Classes.Add("openInNewGlyph");

        var canvas = new Canvas { Width = 24d, Height = 24d };
        canvas.Children.Add(glyph);

        var viewbox = new Viewbox
        {
            Width = 16d,
            Height = 16d,
            VerticalAlignment = VerticalAlignment.Center,
            Child = canvas
        };
        Grid.SetColumn(viewbox, 1);
        content.Children.Add(viewbox);

        return link;
    }

    /// <summary>
    /// Static because it needs no resources from the view: the foreground comes from a resource
    /// observable bound on the TextBlock itself.
    /// </summary>
    private static TextBlock CreateInfoText(string path, VerticalAlignment verticalAlignment, Thickness margin)
    {
        var text = new TextBlock
        {
            VerticalAlignment = verticalAlignment,
            FontSize = 15d,
            Margin = margin
        };
        Grid.SetColumn(text, 3);
        text.Bind(TextBlock.TextProperty, BindingTo(path));
        BindResource(text, TextBlock.ForegroundProperty, "MainText");
        return text;
    }

    /// <summary>
    /// Compact busy indicator in column 4, tagged ringProgress. The panel is always present, but
    /// its ring is visible only while BackgroundTask.InProgress is true.
    /// </summary>
    private Panel CreateRingProgress()
    {
        var panel = new Panel { Margin = new Thickness(0d, 0d, 6d, 0d) };
        Grid.SetColumn(panel, 4);
        panel.Classes.Add("ringProgress");

        // Transparent background makes the whole ring cell clickable and hoverable for the press
        // handler and tooltip, not only the drawn arc and text.
        var ring = new Grid { Background = TransparentBrush };
        ring.Bind(Visual.IsVisibleProperty, BindingTo(IsBusyPath));
        ring.PointerPressed += Ring_OnPointerPressed;
        ToolTip.SetShowDelay(ring, 0);
        ToolTip.SetBetweenShowDelay(ring, 0);
        // Tooltip shows BackgroundTask.AdditionalData directly, with no formatting.
        ring.Bind(ToolTip.TipProperty, BindingTo(ProgressTextPath));
        panel.Children.Add(ring);

        var progress = new RadialProgressBar
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Width = 38d,
            Height = 38d,
            ArcWidth = 5d,
            Foreground = ProgressForeground,
            OuterBackgroundBrush = ProgressBackground
        };
        progress.Bind(RadialProgressBar.ValueProperty, BindingTo(ProgressValuePath));
        ring.Children.Add(progress);

        var percent = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.Bold,
            FontSize = 9.5
        };
        // The percentage is formatted with a space before the sign, so a Percent of 42 displays as
        // "42 %".
        percent.Bind(TextBlock.TextProperty, new ReflectionBinding { Path = ProgressValuePath, StringFormat = "{0} %" });
        ring.Children.Add(percent);

        return panel;
    }

    /// <summary>
    /// Wide layout for column 4, tagged landscapeActions. A progress block is shown while busy, and
    /// a row of action buttons aligned right has no visibility binding here.
    /// </summary>
    private Grid CreateLandscapeActions()
    {
        var actions = new Grid();
        Grid.SetColumn(actions, 4);
        actions.Classes.Add("landscapeActions");

        var progressGrid = new Grid
        {
            Margin = new Thickness(16d, 0d, 8d, 0d),
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        progressGrid.Bind(Visual.IsVisibleProperty, BindingTo(IsBusyPath));
        actions.Children.Add(progressGrid);

        // The range 0–100 matches the percent text beside the bar, so BackgroundTask.Percent is expected to
        // be a percentage.
        var progressBar = new ProgressBar
        {
            MinWidth = 0d,
            Minimum = 0d,
            Maximum = 100d,
            Height = 14d,
            CornerRadius = new CornerRadius(7d),
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = ProgressForeground,
            Background = ProgressBackground
        };
        Grid.SetColumn(progressBar, 0);
        progressBar.Bind(RangeBase.ValueProperty, BindingTo(ProgressValuePath));
        progressGrid.Children.Add(progressBar);

        var percent = new TextBlock
        {
            MinWidth = 64d,
            Margin = new Thickness(12d, 0d, 0d, 0d),
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.Bold,
            FontSize = 18d
        };
        Grid.SetColumn(percent, 1);
        percent.Bind(TextBlock.TextProperty, new ReflectionBinding { Path = ProgressValuePath, StringFormat = "{0} %" });
        progressGrid.Children.Add(percent);

        var progressText = new TextBlock
        {
            Margin = new Thickness(0d, 6d, 0d, 0d),
            FontSize = 14d,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // Row 1 spans both columns so the status text can use the bar's width plus the percent
        // label's, with an ellipsis when longer.
        Grid.SetRow(progressText, 1);
        Grid.SetColumnSpan(progressText, 2);
        progressText.Bind(TextBlock.TextProperty, BindingTo(ProgressTextPath));
        progressGrid.Children.Add(progressText);

        actions.Children.Add(new DeviceActionButtons
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0d, 0d, 8d, 0d)
        });

        return actions;
    }

    /// <summary>
    /// Menu variant for column 4, tagged menuActions: a three-dot button that opens a flyout
    /// holding the action buttons stacked vertically.
    /// </summary>
    private Panel CreateMenuActions()
    {
        var panel = new Panel();
        Grid.SetColumn(panel, 4);
        panel.Classes.Add("menuActions");

        var menuButton = new Button
        {
            Theme = this.FindResource("WhiteOnBlack") as ControlTheme,
            Background = TransparentBrush,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        menuButton.Classes.Add("touchAction");
        menuButton.Click += DeviceMenuButton_OnClick;
        menuButton.PointerEntered += DeviceMenuButton_OnPointerEntered;
        // Prefixing "!" negates the busy path, so the menu button is hidden exactly while the
        // progress displays are visible.
        menuButton.Bind(Visual.IsVisibleProperty, BindingTo("!" + IsBusyPath));

        var menuContent = new Border
        {
            Background = TransparentBrush,
            Padding = MenuPadding,
            Child = new DeviceActionButtons
            {
                Orientation = Orientation.Vertical,
                Floating = true
            }
        };
        // Click is a bubbling routed event, so this single handler on the flyout's border receives
        // clicks from every action button inside it.
        menuContent.AddHandler(Button.ClickEvent, DeviceMenu_OnActionClick);

        var flyout = new Flyout
        {
            Placement = PlacementMode.BottomEdgeAlignedRight,
            HorizontalOffset = MenuOffset,
            Content = menuContent
        };
        flyout.FlyoutPresenterClasses.Add("deviceMenu");
        menuButton.Flyout = flyout;

        var dots = new StackPanel
        {
            Spacing = 5d,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        dots.Classes.Add("menuDots");
        // Three 7-pixel dots, spaced 5 px, filled from the MainText resource.
        for (var i = 0; i < 3; i++)
        {
            var dot = new Ellipse { Width = 7d, Height = 7d };
            BindResource(dot, Shape.FillProperty, "MainText");
            dots.Children.Add(dot);
        }
        menuButton.Content = dots;

        panel.Children.Add(menuButton);
        return panel;
    }

    /// <summary>
    /// Width follows the resource observable, so it changes when the resource reachable from the
    /// grid changes, instead of being read once.
    /// </summary>
    private static ColumnDefinition CreateResourceColumn(Grid grid, string key)
    {
        var column = new ColumnDefinition();
        column.Bind(ColumnDefinition.WidthProperty, grid.GetResourceObservable(key));
        return column;
    }

    private static void BindResource(Control target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));

    /// <summary>
    /// Paths resolve against the DataContext at run time through reflection. A null converter or
    /// parameter leaves the value unconverted.
    /// </summary>
    private static ReflectionBinding BindingTo(string path, IValueConverter? converter = null, object? parameter = null) =>
        new() { Path = path, Converter = converter, ConverterParameter = parameter };

    /// <summary>
    /// Base for all tooltip lines: the tooltips style class plus a visibility binding chosen by the
    /// caller.
    /// </summary>
    private static TextBlock CreateTooltipText(BindingBase isVisible)
    {
        var text = new TextBlock();
        text.Classes.Add("tooltips");
        text.Bind(Visual.IsVisibleProperty, isVisible);
        return text;
    }

    private static TextBlock CreateTranslatedTooltip(BindingBase isVisible, string key)
    {
        var text = CreateTooltipText(isVisible);
        SetTranslated(text, TextBlock.TextProperty, key);
        return text;
    }

    private static Run CreateTranslatedRun(string key)
    {
        var run = new Run();
        SetTranslated(run, Run.TextProperty, key);
        return run;
    }

    /// <summary>
    /// OneWay because the text only displays the version and never writes back. The value is
    /// wrapped in parentheses by the format.
    /// </summary>
    private static Run CreateVersionRun(string path)
    {
        var run = new Run();
        run.Bind(Run.TextProperty, new ReflectionBinding { Path = path, StringFormat = "({0})", Mode = BindingMode.OneWay });
        return run;
    }

    /// <summary>
    /// TrExtension may yield either a binding or a plain value. A binding is attached to the
    /// property, and anything else is assigned once with SetValue.
    /// </summary>
    private static void SetTranslated(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new TrExtension(key).ProvideValue(new ValueTarget(target, property));
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Minimal provider for ProvideValue calls. It answers only IProvideValueTarget, returning
    /// itself, and returns null for any other service type.
    /// </summary>
    private sealed class ValueTarget(object targetObject, object targetProperty) : IServiceProvider, IProvideValueTarget
    {
        public object TargetObject { get; } = targetObject;
        public object TargetProperty { get; } = targetProperty;

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
