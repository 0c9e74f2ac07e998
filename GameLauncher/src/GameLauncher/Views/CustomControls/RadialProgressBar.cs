using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace GameLauncher.Controls
{
    public class RadialProgressBar : Control
    {
        public static readonly StyledProperty<float> ValueProperty = AvaloniaProperty.Register<RadialProgressBar, float>(nameof(Value));
        public static readonly StyledProperty<double> ArcWidthProperty = AvaloniaProperty.Register<RadialProgressBar, double>(nameof(ArcWidth), 10);
        public static readonly StyledProperty<double> ArcBackgroundWidthProperty = AvaloniaProperty.Register<RadialProgressBar, double>(nameof(ArcBackgroundWidth), 10);
        public static readonly StyledProperty<IBrush> ForegroundProperty = AvaloniaProperty.Register<RadialProgressBar, IBrush>(nameof(Foreground));

        private static readonly IBrush TrackBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255));

        public float Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double ArcWidth { get => GetValue(ArcWidthProperty); set => SetValue(ArcWidthProperty, value); }
        public double ArcBackgroundWidth { get => GetValue(ArcBackgroundWidthProperty); set => SetValue(ArcBackgroundWidthProperty, value); }
        public IBrush Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

        static RadialProgressBar()
        {
            AffectsRender<RadialProgressBar>(ValueProperty, ArcWidthProperty, ArcBackgroundWidthProperty, ForegroundProperty);
        }

        public override void Render(DrawingContext context)
        {
            Point center = new(Bounds.Width / 2, Bounds.Height / 2);
            double radius = Math.Min(Bounds.Width, Bounds.Height) / 2 - Math.Max(ArcWidth, ArcBackgroundWidth) / 2;
            if (radius <= 0)
            {
                return;
            }

            context.DrawEllipse(null, new Pen(TrackBrush, ArcBackgroundWidth), center, radius, radius);

            double percent = Math.Clamp(Value, 0f, 100f);
            if (Foreground == null || percent <= 0)
            {
                return;
            }

            Pen arcPen = new(Foreground, ArcWidth, lineCap: PenLineCap.Round);
            if (percent >= 100)
            {
                context.DrawEllipse(null, arcPen, center, radius, radius);
                return;
            }

            double angle = percent / 100 * 2 * Math.PI;
            Point start = new(center.X, center.Y - radius);
            Point end = new(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));

            StreamGeometry arc = new();
            using (StreamGeometryContext geometry = arc.Open())
            {
                geometry.BeginFigure(start, false);
                geometry.ArcTo(end, new Size(radius, radius), 0, percent > 50, SweepDirection.Clockwise);
                geometry.EndFigure(false);
            }
            context.DrawGeometry(null, arcPen, arc);
        }
    }
}
