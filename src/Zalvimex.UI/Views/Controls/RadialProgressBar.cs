/*
 * Draws a ring-shaped progress indicator: an optional track circle, optional thin borders inside
 * and outside it, and a foreground arc whose length is Value divided by Maximum. Render rebuilds
 * every shape from Bounds and the seven styled properties on each pass, so the control keeps no
 * drawing state of its own.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System.Diagnostics.CodeAnalysis;

namespace Zalvimex.Views.Controls
{
    [SuppressMessage("Performance", "CA1861:Avoid constant arrays as arguments")]
    public class RadialProgressBar : Control
    {
        public static readonly StyledProperty<double> ValueProperty = AvaloniaProperty.Register<RadialProgressBar, double>(nameof(Value), 0.0);
        /// <summary>
        /// With the default Maximum of 100, Value reads as a percentage.
        /// </summary>
        public static readonly StyledProperty<double> MaximumProperty = AvaloniaProperty.Register<RadialProgressBar, double>(nameof(Maximum), 100f);

        public static readonly StyledProperty<double> ArcWidthProperty = AvaloniaProperty.Register<RadialProgressBar, double>(nameof(ArcWidth), 8f);
        public static readonly StyledProperty<double> BorderThicknessProperty = AvaloniaProperty.Register<RadialProgressBar, double>(nameof(BorderThickness), 0f);

        public static readonly StyledProperty<IBrush?> BorderBrushProperty = AvaloniaProperty.Register<RadialProgressBar, IBrush?>(nameof(BorderBrush), null);
        public static readonly StyledProperty<IBrush?> ForegroundProperty = AvaloniaProperty.Register<RadialProgressBar, IBrush?>(nameof(Foreground), Brushes.DeepSkyBlue);
        public static readonly StyledProperty<IBrush?> OuterBackgroundBrushProperty = AvaloniaProperty.Register<RadialProgressBar, IBrush?>(nameof(OuterBackgroundBrush), Brushes.Gray);

        static RadialProgressBar()
        {
            // This registration makes a change to any of these properties invalidate the visual.
            // Without it, the ring would keep showing stale progress.
            AffectsRender<RadialProgressBar>(
                ValueProperty,
                MaximumProperty,
                ArcWidthProperty,
                BorderThicknessProperty,
                BorderBrushProperty,
                ForegroundProperty,
                OuterBackgroundBrushProperty
            );
        }

        public double Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Maximum
        {
            get => GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double ArcWidth
        {
            get => GetValue(ArcWidthProperty);
            set => SetValue(ArcWidthProperty, value);
        }

        public double BorderThickness
        {
            get => GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public IBrush? BorderBrush
        {
            get => GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public IBrush? Foreground
        {
            get => GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public IBrush? OuterBackgroundBrush
        {
            get => GetValue(OuterBackgroundBrushProperty);
            set => SetValue(OuterBackgroundBrushProperty, value);
        }

        public override void Render(DrawingContext context)
        {
            // The ring fits the smaller side and is centred. A 200x100 control gets a ring of
            // diameter 100 centred at (100,50).
            double size = Math.Min(Bounds.Width, Bounds.Height);

            if (size <= 0)
                return;

            Point center = new(Bounds.Width / 2, Bounds.Height / 2);

            // Reduce radius slightly to accommodate for the inner borders including arc width
            double radius = ((size - ArcWidth) / 2) - BorderThickness;

            // The radius is the centre line of the stroke. For example, size 100, ArcWidth 8 and
            // BorderThickness 2 give (100-8)/2-2 = 44. A thick arc or border in a small control
            // can make it zero or negative, and then nothing is drawn.
            if (radius <= 0)
                return;

            // Render Inner and Outer Borders
            if (BorderBrush != null && BorderThickness > 0)
            {
                Pen borderPen = new(BorderBrush, BorderThickness);
                // The outer border sits just outside the stroke at radius + half arc width + half
                // border width. With the numbers above that is 44+4+1 = 49, so its outer edge
                // lands on 50, half the size.
                context.DrawEllipse(null, borderPen, center, radius + (ArcWidth / 2) + (BorderThickness / 2), radius + (ArcWidth / 2) + (BorderThickness / 2));
                // The inner border mirrors the outer one inside the stroke, at 44-4-1 = 39.
                context.DrawEllipse(null, borderPen, center, radius - (ArcWidth / 2) - (BorderThickness / 2), radius - (ArcWidth / 2) - (BorderThickness / 2));
            }

            // Render Base Circle (Background Bar / OuterBackgroundBrush)
            if (OuterBackgroundBrush != null)
            {
                Pen backgroundPen = new(OuterBackgroundBrush, ArcWidth);
                context.DrawEllipse(null, backgroundPen, center, radius, radius);
            }

            // Render Progress Arc
            double percentage = Maximum <= 0 ? 0 : Math.Clamp(Value / Maximum, 0.0, 1.0);

            // The ratio is clamped to 0..1 and forced to 0 when Maximum is zero or negative. So an
            // empty or invalid value leaves only the track and borders.
            if (percentage <= 0 || Foreground == null)
                return;

            Pen foregroundPen = new(Foreground, ArcWidth);

            // Full circle case
            if (percentage >= 1.0)
            {
                // A complete ring is drawn as an ellipse because an arc whose end point equals its
                // start point has no defined sweep.
                context.DrawEllipse(null, foregroundPen, center, radius, radius);
                return;
            }

            // For example, 25% gives an angle of pi/2 and 75% gives 3pi/2.
            double angle = percentage * 2 * Math.PI;

            // Start at 0 radians (top) and draw clockwise (+Y is down in Avalonia)
            Point startPoint = new(center.X, center.Y - radius);
            // The angle is measured from the top and grows clockwise because Y points down. At
            // pi/2 the end point is (center.X+radius, center.Y), the rightmost point of the ring.
            Point endPoint = new(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));

            StreamGeometry geometry = new();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(startPoint, isFilled: false);
                // Two arcs of this radius join the same endpoints, and isLargeArc picks between
                // them. At 75% the long arc is needed so the stroke passes through the right and
                // bottom rather than taking the short quarter from top to left.
                ctx.ArcTo(
                    endPoint,
                    size: new Size(radius, radius),
                    rotationAngle: 0,
                    isLargeArc: percentage > 0.5,
                    sweepDirection: SweepDirection.Clockwise
                );
                ctx.EndFigure(isClosed: false);
            }

            // A null fill means the open figure is only stroked. It uses the same width as the
            // track pen so it covers the track exactly.
            context.DrawGeometry(null, foregroundPen, geometry);
        }
    }
}
