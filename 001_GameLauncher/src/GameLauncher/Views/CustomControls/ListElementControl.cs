// PLACEHOLDER
using Avalonia.Controls;
namespace GameLauncher.Controls
{
    public class ListElementControl : UserControl
    {
        public Category Category { get; set; }
        public string LabelContent { get; set; }
        public bool IsSelected { get; set; }
        public string Count { get; set; }
    }
}
