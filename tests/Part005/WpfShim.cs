// Test helper: the WPF types that 005's non-window files touch, which net10.0 on Linux lacks. The
// message box records the last text; the elements only hold the values set on them.
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton { OK }
    /// <summary>
    /// Warning comes first, so it is this enum's default value, though Show defaults its parameter
    /// to Information.
    /// </summary>
    public enum MessageBoxImage { Warning, Error, Information }
    public enum MessageBoxResult { None, OK }

    public static class MessageBox
    {
        /// <summary>
        /// One static value shared by every caller: each Show replaces it, so a test reads it right
        /// after the call it checks.
        /// </summary>
        public static string? LastText { get; private set; }

        /// <summary>
        /// Nothing is displayed and nothing blocks: it stores the text, ignores caption, button and
        /// image, and always returns OK.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Information)
        {
            LastText = text;
            return MessageBoxResult.OK;
        }
    }

    public enum Visibility { Visible, Hidden, Collapsed }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        /// <summary>
        /// A uniform value fills all four sides, so Thickness(4) gives Left, Top, Right and Bottom
        /// all 4.
        /// </summary>
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
    }
    public record struct CornerRadius(double Radius);
    public record struct FontWeight(int Weight);
    public static class FontWeights
    {
        /// <summary>
        /// Weights are plain numbers, and as record structs two weights with the same number
        /// compare equal.
        /// </summary>
        public static FontWeight Medium => new(500);
        public static FontWeight Bold => new(700);
    }

    public class UIElement
    {
        /// <summary>
        /// Auto-properties start at default, so a new element is Visible, the first member of the
        /// enum.
        /// </summary>
        public Visibility Visibility { get; set; }
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }
}

namespace System.Windows.Media
{
    public record struct Color(byte A, byte R, byte G, byte B);
    public static class ColorConverter
    {
        /// <summary>
        /// Reads hex pairs at offsets 1, 3 and 5: "#1A2B3C" gives R=26, G=43, B=60, and alpha is
        /// always 0xFF. A string shorter than seven characters throws from Substring.
        /// </summary>
        public static object ConvertFromString(string value) =>
            new Color(0xFF, Convert.ToByte(value.Substring(1, 2), 16), Convert.ToByte(value.Substring(3, 2), 16), Convert.ToByte(value.Substring(5, 2), 16));
    }
    public class Brush { }
    public class SolidColorBrush(Color color) : Brush
    {
        public Color Color { get; } = color;
        /// <summary>
        /// Does nothing, so code that freezes its brushes runs unchanged.
        /// </summary>
        public void Freeze() { }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Media;

    public enum Orientation { Horizontal, Vertical }

    public class TextBlock : UIElement
    {
        public string Text { get; set; } = "";
        public Brush? Foreground { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class Border : UIElement
    {
        public Brush? Background { get; set; }
        public Brush? BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }
        public UIElement? Child { get; set; }
    }

    public class StackPanel : UIElement
    {
        public Orientation Orientation { get; set; }
        /// <summary>
        /// Read-only and created per panel, so callers add children to it rather than replace it.
        /// </summary>
        public List<UIElement> Children { get; } = new();
    }

    public class ItemsControl : UIElement
    {
        public List<object> Items { get; } = new();
        /// <summary>
        /// Separate from Items: setting ItemsSource neither fills nor clears Items.
        /// </summary>
        public Collections.IEnumerable? ItemsSource { get; set; }
    }
}
