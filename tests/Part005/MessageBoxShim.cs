// Test helper: the launchers' WPF message box, which net10.0 on Linux lacks; it records the last text.
namespace System.Windows;

public enum MessageBoxButton { OK }
public enum MessageBoxImage { Warning, Error, Information }

public static class MessageBox
{
    public static string? LastText { get; private set; }

    public static void Show(string text, string caption, MessageBoxButton button, MessageBoxImage image) => LastText = text;
}
