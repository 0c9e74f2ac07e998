// PLACEHOLDER
using Avalonia;
using Avalonia.Controls;
namespace GameLauncher.Controls
{
    public class RadialProgressBar : Control
    {
        public static readonly StyledProperty<float> ValueProperty = AvaloniaProperty.Register<RadialProgressBar, float>(nameof(Value));
        public float Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double ArcWidth { get; set; }
        public double ArcBackgroundWidth { get; set; }
        public Avalonia.Media.IBrush Foreground { get; set; }
    }
}
