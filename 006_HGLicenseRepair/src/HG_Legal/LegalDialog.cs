using System.Windows;
using System.Windows.Controls;

namespace HG_Legal;

/// <summary>
/// Modal dialog showing the terms of use for the application that opens it.
/// Written once here and built into each exe (003, 004, 005, 006).
/// </summary>
public static class LegalDialog
{
    public static void Show(Window owner, LegalApp app)
    {
        var text = new TextBox
        {
            Text = $"{app}\n\nThis software is provided as is, without warranty of any kind. " +
                   "Diagnostic results are for reference only; back up your data before any test.",
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(12)
        };
        var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(12) };
        var panel = new DockPanel();
        DockPanel.SetDock(ok, Dock.Bottom);
        panel.Children.Add(ok);
        panel.Children.Add(text);
        var dialog = new Window
        {
            Title = "Terms of Use",
            Width = 520,
            Height = 360,
            Owner = owner,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = panel
        };
        ok.Click += (_, _) => dialog.Close();
        dialog.ShowDialog();
    }
}
