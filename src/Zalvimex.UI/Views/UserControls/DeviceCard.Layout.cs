/*
 * Builds the whole card in code. BuildLayout first puts the card's style rules into its own
 * Styles, then creates a bordered five-row grid: a header with the serial link, a hero image, two
 * version blocks, a wrapping row of status chips, and a row of action buttons that shares the last
 * row with a progress panel. Content binds by path to the card's DataContext, the device.
 * Card-level sizes bind to DeviceCard properties through an ancestor lookup. Commands bind to the
 * DataContext of an enclosing ConnectedDevicesView, with ProtocolId as the parameter. Chip colours
 * and the busy state are switched by toggling style classes with BindClass.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Zalvimex.Cultures;
using Zalvimex.Views.Converters;
using Path = Avalonia.Controls.Shapes.Path;

namespace Zalvimex.Views.UserControls;

public partial class DeviceCard : UserControl
{
    /// <summary>
    /// Builds the styles and the visual tree of the card.
    /// </summary>
    private void BuildLayout(IServiceProvider serviceProvider)
    {
        // The rules go into this control's own Styles collection, so they reach only elements
        // inside this card; the classes added below (deviceCard, chip, cardAction and so on)
        // select them.
        AddStyles(serviceProvider);

        // CardBorder, CardGrid and HeroPanel are registered here. The scope is attached to the
        // card and completed only at the very end, because a completed NameScope accepts no
        // further registrations.
        var nameScope = new NameScope();

        var cardBorder = new Border { Name = "CardBorder" };
        nameScope.Register("CardBorder", cardBorder);
        cardBorder.Classes.Add("deviceCard");
        // The minimum height comes from the card's MinCardHeight property; CardBinding looks up
        // the nearest DeviceCard ancestor, which for this border is the card itself.
        cardBorder.Bind(Layoutable.MinHeightProperty, CardBinding(MinCardHeightProperty));
        Content = cardBorder;

        // Row 0 is the header, row 1 the hero (its own height is bound, and the star row takes any
        // extra height), row 2 the versions, row 3 the chips, and row 4 holds both the actions and
        // the progress grid on top of each other.
        var cardGrid = new Grid
        {
            Name = "CardGrid",
            RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto,Auto"),
            RowSpacing = 10,
        };
        nameScope.Register("CardGrid", cardGrid);
        cardBorder.Child = cardGrid;

        // Header: small device image and the serial number link
        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        Grid.SetRow(header, 0);
        cardGrid.Children.Add(header);

        var headerImage = new Image
        {
            Width = 30,
            Height = 30,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The small image shows only while IsHeroCollapsed is true, so the device picture still
        // appears in the header when the hero is collapsed.
        headerImage.Bind(Visual.IsVisibleProperty, CardBinding(IsHeroCollapsedProperty));
        // SerialImageBinding turns the serial number into an image source; the hero image uses the
        // same binding, so both show the same picture.
        headerImage.Bind(Image.SourceProperty, SerialImageBinding());
        // High-quality interpolation smooths the bitmap as it is scaled down into the 30 by 30
        // box.
        RenderOptions.SetBitmapInterpolationMode(headerImage, BitmapInterpolationMode.HighQuality);
        header.Children.Add(headerImage);

        var serialLink = new Button();
        serialLink.Classes.Add("serialLink");
        // The serial link passes the same ProtocolId parameter as the action buttons, so its command
        // targets the device this card shows.
        serialLink.Bind(Button.CommandProperty, ViewModelBinding("OpenMirelorSeriesCommand"));
        // ProtocolId is read from the device in the card's DataContext, while the command itself
        // comes from the view model of the surrounding view.
        serialLink.Bind(Button.CommandParameterProperty, new ReflectionBinding("ProtocolId"));
        SetTranslated(serialLink, ToolTip.TipProperty, "Device_open_in_mirelor", serviceProvider);
        SetTranslated(serialLink, AutomationProperties.NameProperty, "Device_open_in_mirelor", serviceProvider);
        header.Children.Add(serialLink);

        var serialContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        serialLink.Content = serialContent;

        var serialText = new TextBlock
        {
            FontSize = 20,
            FontWeight = FontWeight.Bold,
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center,
        };
        serialText.Bind(TextBlock.TextProperty, new ReflectionBinding("SerialNumber"));
        serialContent.Children.Add(serialText);

        // The glyph is drawn in a 24 by 24 coordinate space; the Canvas keeps that space and the
        // 18 by 18 Viewbox scales it by 0.75 so it lines up with the serial text. Its look comes
        // from the openInNewGlyph class.
        var openInNewGlyph = new Path
        {
            Data = Geometry.Parse("M14,4 L20,4 L20,10 M20,4 L11,13 M18,14 L18,18 A2,2 0 0 1 16,20 L6,20 A2,2 0 0 1 4,18 L4,8 A2,2 0 0 1 6,6 L10,6"),
        };
        openInNewGlyph.Classes.Add("openInNewGlyph");
        serialContent.Children.Add(new Viewbox
        {
            Width = 18,
            Height = 18,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Canvas { Width = 24, Height = 24, Children = { openInNewGlyph } },
        });

        // Hero: large device image on a glow
        var heroPanel = new Panel { Name = "HeroPanel", ClipToBounds = true };
        nameScope.Register("HeroPanel", heroPanel);
        Grid.SetRow(heroPanel, 1);
        // The height comes from the card's HeroHeight property. Because the panel clips to its
        // bounds, a HeroHeight below 190 cuts the glow ellipse at the top and bottom; for example,
        // 120 leaves only its middle 120 pixels.
        heroPanel.Bind(Layoutable.HeightProperty, CardBinding(HeroHeightProperty));
        cardGrid.Children.Add(heroPanel);

        // The radial gradient runs from a partly transparent colour at the centre to the same
        // colour with zero alpha at the edge, so the glow fades out. It ignores hit testing, so it
        // never takes pointer input meant for the image.
        heroPanel.Children.Add(new Ellipse
        {
            Width = 190,
            Height = 190,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false,
            Fill = new RadialGradientBrush
            {
                GradientStops =
                {
                    new GradientStop(Color.Parse("#474FD0FF"), 0),
                    new GradientStop(Color.Parse("#004FD0FF"), 1),
                },
            },
        });

        // The hero image has no fixed size, so Uniform stretch fits the picture into the panel's
        // bound height and the card's width while keeping its aspect ratio.
        var heroImage = new Image
        {
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        heroImage.Bind(Image.SourceProperty, SerialImageBinding());
        RenderOptions.SetBitmapInterpolationMode(heroImage, BitmapInterpolationMode.HighQuality);
        heroPanel.Children.Add(heroImage);

        // Versions
        var versionGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,*") };
        // The column definitions give two equal star columns with an 8-pixel gap column between
        // them; the blocks are placed in columns 0 and 2.
        Grid.SetRow(versionGrid, 2);
        cardGrid.Children.Add(versionGrid);
        versionGrid.Children.Add(CreateVersionBlock(0, "Card_label_software", "SoftwareVersion", serviceProvider));
        versionGrid.Children.Add(CreateVersionBlock(2, "Card_label_database", "DatabaseVersion", serviceProvider));

        // Status chips
        var chips = new WrapPanel { Orientation = Orientation.Horizontal };
        // The WrapPanel lets the chips flow onto another line when the card is narrow; the chip
        // style's right and bottom margins of 6 space them in both directions.
        Grid.SetRow(chips, 3);
        cardGrid.Children.Add(chips);

        // The chips appear in this order: Mirelor recognition, update status, calibration. The
        // calibration chip can be hidden by its own binding.
        chips.Children.Add(CreateMirelorChip(serviceProvider));
        chips.Children.Add(CreateUpdateChip(serviceProvider));
        chips.Children.Add(CreateCalibrationChip(serviceProvider));

        // Actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 6,
        };
        Grid.SetRow(actions, 4);
        actions.Classes.Add("cardActions");
        // While BackgroundTask.InProgress is true, the busy class sets the actions to zero opacity
        // and turns off hit testing, and IsEnabled goes false, so the buttons can't be used.
        // Opacity 0, rather than hiding them, keeps the actions in layout, so row 4 keeps its
        // height while the progress grid is shown on top.
        actions.BindClass("busy", new ReflectionBinding("BackgroundTask.InProgress"), null);
        actions.Bind(InputElement.IsEnabledProperty, new ReflectionBinding("!BackgroundTask.InProgress"));
        cardGrid.Children.Add(actions);

        // CreateActionButton binds the named command on the surrounding view's DataContext and
        // passes ProtocolId. The icon geometry is looked up by resource key, and the cast throws
        // if that resource isn't a Geometry.
        var updateButton = CreateActionButton("UpdateDeviceCommand", new Path
        {
            Fill = Brushes.White,
            Stretch = Stretch.Uniform,
            Height = 26,
            Margin = new Thickness(1, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Data = (Geometry?)FindStaticResource("DeviceUpdateIcon"),
        });
        // The primary class lets the two-class cardAction.primary style give the update button its
        // own background.
        updateButton.Classes.Add("primary");
        var updateAction = CreateAction(updateButton, "Card_action_update", serviceProvider);
        // Visibility is bound on the wrapping StackPanel, so the button and its label hide
        // together and the horizontal row closes the gap.
        updateAction.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsUpdateAvailable"));
        actions.Children.Add(updateAction);

        var calibrationButton = CreateActionButton("OpenMirelorCalibrationRequestCommand", new Path
        {
            Fill = Brushes.White,
            Stretch = Stretch.Uniform,
            Height = 26,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Data = (Geometry?)FindStaticResource("DeviceCalibrationIcon"),
        });
        var calibrationAction = CreateAction(calibrationButton, "Card_action_calibration", serviceProvider);
        // The button shares CalibrationVisibleBinding with the calibration chip, so both appear
        // together. When DeviceValidity is null, the IsNotNull check and the FallbackValue of
        // false keep them hidden.
        calibrationAction.Bind(Visual.IsVisibleProperty, CalibrationVisibleBinding());
        actions.Children.Add(calibrationAction);

        var settingsButton = CreateActionButton("OpenDeviceSettingsCommand", new SlidersIcon
        {
            Width = 26,
            Height = 26,
            Stroke = new ImmutableSolidColorBrush(Colors.White),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        });
        var settingsAction = CreateAction(settingsButton, "Card_action_settings", serviceProvider);
        // The settings action is shown only for devices whose HasSettings is true.
        settingsAction.Bind(Visual.IsVisibleProperty, new ReflectionBinding("HasSettings"));
        actions.Children.Add(settingsAction);

        var ejectButton = CreateActionButton("EjectDeviceCommand", new Path
        {
            Fill = Brush("#FFFF9AA2"),
            Stretch = Stretch.Uniform,
            Height = 22,
            Margin = new Thickness(1, 0, 0, 2),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Data = (Geometry?)FindStaticResource("DeviceEjectIcon"),
        });
        // The eject action has no visibility binding of its own, so it shows whenever the actions
        // row does.
        actions.Children.Add(CreateAction(ejectButton, "Card_action_eject", serviceProvider));

        // Progress of a running operation, shown in place of the actions
        var progressGrid = new Grid
        {
            Height = 72,
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };
        // The progress grid shares row 4 with the actions and is visible exactly while
        // BackgroundTask.InProgress is true, the same condition that adds the busy class to the
        // actions.
        Grid.SetRow(progressGrid, 4);
        progressGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("BackgroundTask.InProgress"));
        cardGrid.Children.Add(progressGrid);

        var progressText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White,
            TextAlignment = TextAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // The status text spans both columns of the first row, and the ellipsis cuts a long
        // AdditionalData string instead of widening the card.
        Grid.SetColumnSpan(progressText, 2);
        progressText.Bind(TextBlock.TextProperty, new ReflectionBinding("BackgroundTask.AdditionalData"));
        progressGrid.Children.Add(progressText);

        // The range 0 to 100 means BackgroundTask.Percent is read as a percentage.
        var progressBar = new ProgressBar
        {
            MinWidth = 0,
            Minimum = 0,
            Maximum = 100,
            Height = 14,
            CornerRadius = new CornerRadius(7),
            Margin = new Thickness(0, 12, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Brush("#FF4FD0FF"),
            Background = Brush("#FF8592A3"),
        };
        Grid.SetRow(progressBar, 1);
        Grid.SetColumn(progressBar, 0);
        // The bar sits in row 1, column 0, taking the star width left over after the percentage
        // label.
        progressBar.Bind(RangeBase.ValueProperty, new ReflectionBinding("BackgroundTask.Percent"));
        progressGrid.Children.Add(progressBar);

        // The minimum width of 56 keeps the Auto column from changing width as the text grows from
        // "5 %" to "100 %", so the bar doesn't jump while the value rises.
        var progressValue = new TextBlock
        {
            MinWidth = 56,
            Margin = new Thickness(10, 12, 0, 0),
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.Bold,
            FontSize = 16,
            Foreground = Brushes.White,
        };
        Grid.SetRow(progressValue, 1);
        Grid.SetColumn(progressValue, 1);
        // The format appends a spaced percent sign; for example, a Percent of 42 shows "42 %".
        progressValue.Bind(TextBlock.TextProperty, new ReflectionBinding("BackgroundTask.Percent") { StringFormat = "{0} %" });
        progressGrid.Children.Add(progressValue);

        // The scope is attached to the card before Complete is called, once all three names are
        // registered.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Adds every style the card's tree relies on. Within one Styles collection later rules take
    /// precedence over earlier ones, so the variant chip styles are added after the base chip style
    /// they override.
    /// </summary>
    private void AddStyles(IServiceProvider serviceProvider)
    {
        // The card background runs top to bottom: the start and end points sit at relative x 0.5,
        // y 0 and y 1, and the middle stop sits at 0.55.
        Styles.Add(new Style(x => x.OfType<Border>().Class("deviceCard"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(24)),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, Brush("#24FFFFFF")),
                new Setter(Decorator.PaddingProperty, new Thickness(16, 16, 16, 14)),
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 10 24 0 #59000000")),
                new Setter(Border.BackgroundProperty, new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0.5, 0, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(0.5, 1, RelativeUnit.Relative),
                    GradientStops =
                    {
                        new GradientStop(Color.Parse("#FF355680"), 0),
                        new GradientStop(Color.Parse("#FF2A4A72"), 0.55),
                        new GradientStop(Color.Parse("#FF223F63"), 1),
                    },
                }),
            },
        });

        Styles.Add(new Style(x => x.OfType<Border>().Class("versionBlock"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(14)),
                new Setter(Decorator.PaddingProperty, new Thickness(12, 8, 12, 8)),
                new Setter(Border.BackgroundProperty, Brush("#33000000")),
            },
        });

        // The DynamicResourceExtension resolves LabelText through the service provider, so the
        // label colour follows changes to that resource instead of being fixed when the style is
        // built.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("versionLabel"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("LabelText").ProvideValue(serviceProvider)),
            },
        });

        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("versionValue"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 16d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, Brushes.White),
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
            },
        });

        // This base chip style also applies to chips with no variant class. The ok and calibration
        // classes have no style here, so an ok chip keeps these base colours. The text foreground
        // and font size are inherited properties, so the TextBlocks and Runs inside the chip pick
        // them up.
        Styles.Add(new Style(x => x.OfType<Border>().Class("chip"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(16)),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Decorator.PaddingProperty, new Thickness(8, 4, 11, 4)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 6)),
                new Setter(Border.BackgroundProperty, Brush("#4728A745")),
                new Setter(Border.BorderBrushProperty, Brush("#8C28A745")),
                new Setter(TextElement.ForegroundProperty, Brushes.White),
                new Setter(TextElement.FontSizeProperty, 12.5),
            },
        });

        // Descendant selectors match any Path below the chip's StackPanel, including the
        // calibration icon nested in its own Panel, and size each one to 15 by 15. The expired
        // mark is an Image, so it is not affected.
        Styles.Add(new Style(x => x.OfType<Border>().Class("chip").Descendant().OfType<StackPanel>().Descendant().OfType<Path>())
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 15d),
                new Setter(Layoutable.HeightProperty, 15d),
                new Setter(Shape.StretchProperty, Stretch.Uniform),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Shape.FillProperty, Brushes.White),
            },
        });

        // Child selectors match only the TextBlocks placed directly in the Panel that is a direct
        // child of the chip's StackPanel, which are the stacked status texts. Wrapping lets long
        // translated text break inside the chip.
        Styles.Add(new Style(x => x.OfType<Border>().Class("chip").Child().OfType<StackPanel>().Child().OfType<Panel>().Child().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
            },
        });

        // Each call takes a variant class, then background, border and foreground colours; the
        // foreground also becomes the icon fill for that variant.
        AddChipStyles("upd", "#40D8434F", "#A6D8434F", "#FFFFB3B9");
        AddChipStyles("warn", "#38FFC107", "#99FFC107", "#FFFFE08A");
        AddChipStyles("urgent", "#40C82333", "#A6C82333", "#FFFFB3B9");
        AddChipStyles("exp", "#B3343A40", "#40FFFFFF", "#FFE3E7EB");
        AddChipStyles("grey", "#388592A3", "#808592A3", "#FFCFD8E3");

        // A 52 by 52 button with a corner radius of 26 is a circle, and a padding of 13 on each
        // side leaves 52 − 2 × 13 = 26 pixels for content, which matches the 26-pixel icons.
        Styles.Add(new Style(x => x.OfType<Button>().Class("cardAction"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 52d),
                new Setter(Layoutable.HeightProperty, 52d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(26)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(13)),
                new Setter(TemplatedControl.BackgroundProperty, Brush("#FF1B2F4D")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
            },
        });

        // Both classes must be present, so this rule changes only the buttons marked primary.
        Styles.Add(new Style(x => x.OfType<Button>().Class("cardAction").Class("primary"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush("#FF1F6FB8")),
            },
        });

        // The actions panel carries both cardActions and busy only while a background task runs,
        // through the class binding in BuildLayout.
        Styles.Add(new Style(x => x.OfType<StackPanel>().Class("cardActions").Class("busy"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 0d),
                new Setter(InputElement.IsHitTestVisibleProperty, false),
            },
        });

        // The label's width is limited by the 72-wide column built in CreateAction, so long
        // translations are cut with an ellipsis.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("actionLabel"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11.5),
                new Setter(TextBlock.ForegroundProperty, Brush("#FFE9F1F9")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center),
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
            },
        });
    }

    /// <summary>
    /// Adds the colour style of a chip variant and the fill of its icon.
    /// </summary>
    private void AddChipStyles(string variant, string background, string border, string foreground)
    {
        // The variant name becomes a second class in the selector, so this rule applies only to
        // chips that carry both chip and that variant.
        Styles.Add(new Style(x => x.OfType<Border>().Class("chip").Class(variant))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brush(background)),
                new Setter(Border.BorderBrushProperty, Brush(border)),
                new Setter(TextElement.ForegroundProperty, Brush(foreground)),
            },
        });

        // Setting the icon fill to the same foreground colour keeps a chip's icon and text the
        // same colour for each variant.
        Styles.Add(new Style(x => x.OfType<Border>().Class("chip").Class(variant).Descendant().OfType<StackPanel>().Descendant().OfType<Path>())
        {
            Setters =
            {
                new Setter(Shape.FillProperty, Brush(foreground)),
            },
        });
    }

    /// <summary>
    /// Builds one label-and-value block for versionGrid. The label is translated from labelKey, the
    /// value is bound to valuePath on the device, and column places the block in the grid.
    /// </summary>
    private Border CreateVersionBlock(int column, string labelKey, string valuePath, IServiceProvider serviceProvider)
    {
        var label = new TextBlock();
        label.Classes.Add("versionLabel");
        SetTranslated(label, TextBlock.TextProperty, labelKey, serviceProvider);

        var value = new TextBlock();
        value.Classes.Add("versionValue");
        value.Bind(TextBlock.TextProperty, new ReflectionBinding(valuePath));

        var block = new Border { Child = new StackPanel { Children = { label, value } } };
        Grid.SetColumn(block, column);
        block.Classes.Add("versionBlock");
        return block;
    }

    private Border CreateMirelorChip(IServiceProvider serviceProvider)
    {
        var chip = new Border();
        chip.Classes.Add("chip");
        // A boolean IsSeriesFetched makes exactly one of ok and grey apply. With ok, the base chip
        // colours stay in place; with grey, the grey variant overrides them.
        chip.BindClass("ok", new ReflectionBinding("IsSeriesFetched"), null);
        chip.BindClass("grey", new ReflectionBinding("!IsSeriesFetched"), null);

        // The 2-pixel top margin moves the icon down slightly relative to the text.
        var icon = new Path
        {
            Data = (Geometry?)FindStaticResource("DeviceMirelorIcon"),
            Margin = new Thickness(0, 2, 0, 0),
        };

        // Both texts sit in one Panel, and only one of them is visible at a time, so the chip
        // sizes to whichever status is shown.
        var recognizedText = new TextBlock();
        recognizedText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsSeriesFetched"));
        SetTranslated(recognizedText, TextBlock.TextProperty, "Device_status_mirelor_recognized", serviceProvider);

        var unknownText = new TextBlock();
        unknownText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("!IsSeriesFetched"));
        SetTranslated(unknownText, TextBlock.TextProperty, "Device_status_mirelor_unknown", serviceProvider);

        chip.Child = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { icon, new Panel { Children = { recognizedText, unknownText } } },
        };
        return chip;
    }

    private Border CreateUpdateChip(IServiceProvider serviceProvider)
    {
        var chip = new Border();
        chip.Classes.Add("chip");
        // The classes swap on IsUpdateAvailable: upd when an update exists, otherwise ok with the
        // base colours. The icons and texts below switch on the same flag.
        chip.BindClass("ok", new ReflectionBinding("!IsUpdateAvailable"), null);
        chip.BindClass("upd", new ReflectionBinding("IsUpdateAvailable"), null);

        var updateIcon = new Path { Data = (Geometry?)FindStaticResource("DeviceUpdateIcon") };
        updateIcon.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsUpdateAvailable"));

        var upToDateIcon = new Path { Data = (Geometry?)FindStaticResource("DeviceUpToDateIcon") };
        upToDateIcon.Bind(Visual.IsVisibleProperty, new ReflectionBinding("!IsUpdateAvailable"));

        var updateAvailableRun = new Run();
        SetTranslated(updateAvailableRun, Run.TextProperty, "Device_status_update_available", serviceProvider);

        var versionRun = new Run();
        // The format puts the version in brackets; for example, an AvailableUpdateVersion of 2.1
        // shows "(2.1)" after the translated text and a space.
        versionRun.Bind(Run.TextProperty, new ReflectionBinding("AvailableUpdateVersion")
        {
            StringFormat = "({0})",
            Mode = BindingMode.OneWay,
        });

        var updateAvailableText = new TextBlock();
        updateAvailableText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsUpdateAvailable"));
        updateAvailableText.Inlines!.Add(updateAvailableRun);
        updateAvailableText.Inlines.Add(new Run(" "));
        updateAvailableText.Inlines.Add(versionRun);

        var upToDateRun = new Run();
        SetTranslated(upToDateRun, Run.TextProperty, "Device_status_up_to_date", serviceProvider);

        var upToDateText = new TextBlock();
        upToDateText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("!IsUpdateAvailable"));
        upToDateText.Inlines!.Add(upToDateRun);

        chip.Child = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { updateIcon, upToDateIcon, new Panel { Children = { updateAvailableText, upToDateText } } },
        };
        return chip;
    }

    private Border CreateCalibrationChip(IServiceProvider serviceProvider)
    {
        // Each status class comes from comparing DeviceValidity.Status with a status name passed
        // as the converter parameter, so a status of Ok adds ok, Warning adds warn, and so on.
        // Only the visibility binding decides whether the chip shows.
        var chip = new Border();
        chip.Classes.Add("chip");
        chip.Classes.Add("calibration");
        chip.BindClass("ok", CalibrationStatusBinding(EnumEqualsConverter.Instance, "Ok"), null);
        chip.BindClass("warn", CalibrationStatusBinding(EnumEqualsConverter.Instance, "Warning"), null);
        chip.BindClass("urgent", CalibrationStatusBinding(EnumEqualsConverter.Instance, "Urgent"), null);
        chip.BindClass("exp", CalibrationStatusBinding(EnumEqualsConverter.Instance, "Expired"), null);
        chip.Bind(Visual.IsVisibleProperty, CalibrationVisibleBinding());

        // The asset stream is disposed when the method returns, after the Bitmap below has been
        // created from it.
        using var redX = AssetLoader.Open(new Uri("avares://Zalvimex.UI/Assets/Red_X.png"));
        // The 11 by 11 mark is centred over the calibration icon in the same Panel and shows only
        // when the status is Expired.
        var expiredMark = new Image
        {
            Source = new Bitmap(redX),
            IsHitTestVisible = false,
            Width = 11,
            Height = 11,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        RenderOptions.SetBitmapInterpolationMode(expiredMark, BitmapInterpolationMode.HighQuality);
        expiredMark.Bind(Visual.IsVisibleProperty, CalibrationStatusBinding(EnumEqualsConverter.Instance, "Expired"));

        var icon = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new Path { Data = (Geometry?)FindStaticResource("DeviceCalibrationIcon") },
                expiredMark,
            },
        };

        // The days-left text shows for any status other than Expired. For None the whole chip is
        // already hidden by its visibility binding.
        var daysLeftText = new TextBlock();
        daysLeftText.Bind(Visual.IsVisibleProperty, CalibrationStatusBinding(EnumEqualsConverter.NotEqual, "Expired"));
        daysLeftText.Bind(TextBlock.TextProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter?)FindStaticResource("FormatText"),
            Bindings =
            {
                new ReflectionBinding("Value")
                {
                    // The format text is read through the translated source's Value. FormatText
                    // then gets the format as its first value and DaysBeforeInvalidCalibration as its second.
                    Source = new TrSourceExtension("Card_calibration_days_left").ProvideValue(serviceProvider),
                },
                new ReflectionBinding("DeviceValidity.DaysBeforeInvalidCalibration") { Mode = BindingMode.OneWay },
            },
        });

        // The expired text shows under exactly the opposite condition to the days-left text, so
        // the two never overlap in their shared Panel.
        var expiredText = new TextBlock();
        expiredText.Bind(Visual.IsVisibleProperty, CalibrationStatusBinding(EnumEqualsConverter.Instance, "Expired"));
        SetTranslated(expiredText, TextBlock.TextProperty, "Calibration_expired", serviceProvider);

        chip.Child = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { icon, new Panel { Children = { daysLeftText, expiredText } } },
        };
        return chip;
    }

    /// <summary>
    /// Every action button gets the WhiteOnBlack theme from resources, the cardAction class, the
    /// named command from the surrounding view model, and the device's ProtocolId as the command
    /// parameter.
    /// </summary>
    private Button CreateActionButton(string command, Control content)
    {
        var button = new Button
        {
            Theme = (ControlTheme?)FindStaticResource("WhiteOnBlack"),
            Content = content,
        };
        button.Classes.Add("cardAction");
        button.Bind(Button.CommandProperty, ViewModelBinding(command));
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding("ProtocolId"));
        return button;
    }

    /// <summary>
    /// Stacks the button above its translated label in a fixed 72-wide column, wider than the
    /// 52-pixel button, so the labels have room and the actions are evenly spaced.
    /// </summary>
    private static StackPanel CreateAction(Button button, string labelKey, IServiceProvider serviceProvider)
    {
        var label = new TextBlock();
        label.Classes.Add("actionLabel");
        SetTranslated(label, TextBlock.TextProperty, labelKey, serviceProvider);

        return new StackPanel { Spacing = 5, Width = 72, Children = { button, label } };
    }

    /// <summary>
    /// Each call returns a new binding, so the header image and the hero image each get their own
    /// binding instance.
    /// </summary>
    private ReflectionBinding SerialImageBinding() =>
        new("SerialNumber") { Converter = (IValueConverter?)FindStaticResource("SerialNumberToImageConverter") };

    /// <summary>
    /// The status name is given to the converter as its parameter, and the converter's result is
    /// used as a boolean for a class or for visibility.
    /// </summary>
    private static ReflectionBinding CalibrationStatusBinding(IValueConverter converter, string status) =>
        new("DeviceValidity.Status") { Converter = converter, ConverterParameter = status };

    /// <summary>
    /// Visible when the device has a calibration whose status is not "None".
    /// </summary>
    private static MultiBinding CalibrationVisibleBinding() => new()
    {
        Converter = BoolConverters.And,
        FallbackValue = false,
        Bindings =
        {
            new ReflectionBinding("DeviceValidity") { Converter = ObjectConverters.IsNotNull },
            CalibrationStatusBinding(EnumEqualsConverter.NotEqual, "None"),
        },
    };

    /// <summary>
    /// The property's name becomes the binding path; for example, MinCardHeightProperty gives
    /// "MinCardHeight", read from the nearest DeviceCard ancestor.
    /// </summary>
    private static ReflectionBinding CardBinding(AvaloniaProperty property) =>
        new(property.Name)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(DeviceCard) },
        };

    /// <summary>
    /// Commands live on the DataContext of the enclosing ConnectedDevicesView, not on the device
    /// the card is bound to. The card therefore has to sit inside that view, or every action button
    /// and the serial link lose their command. The device's ProtocolId is passed as the parameter to say
    /// which device is meant.
    /// </summary>
    private static ReflectionBinding ViewModelBinding(string command) =>
        new($"DataContext.{command}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ConnectedDevicesView) },
        };

    /// <summary>
    /// TrExtension can return a binding or a plain value. A binding is attached, so the property
    /// follows its updates; any other value is set once.
    /// </summary>
    private static void SetTranslated(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        // The service provider passed into BuildLayout is what lets the markup extension resolve
        // here, outside XAML.
        var value = new TrExtension(key).ProvideValue(serviceProvider);

        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// The card's own resource lookup runs first; only when it fails is the application queried,
    /// and a null Application.Current gives null.
    /// </summary>
    private object? FindStaticResource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    /// <summary>
    /// Each call parses the colour string and creates a new immutable brush; no brushes are cached
    /// or shared.
    /// </summary>
    private static ImmutableSolidColorBrush Brush(string color) => new(Color.Parse(color));
}
