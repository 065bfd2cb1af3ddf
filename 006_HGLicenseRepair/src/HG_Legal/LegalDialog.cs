/*
 * Builds a dialog window entirely in code and blocks on it with ShowDialog until the user closes
 * it. The LegalApp value picks the product name, which goes into both the window title and the
 * first line of the notice text. A DockPanel lays out a read-only TextBox above an OK button.
 */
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
        // Any value other than the four listed, including values added to LegalApp later, falls
        // through to the License Repair name.
        string name = app switch
        {
            LegalApp.Inspector => "CALRIVAN PC Inspector",
            LegalApp.CpuValidator => "CALRIVAN CPU Validator",
            LegalApp.DriveValidator => "CALRIVAN Drive Validator",
            LegalApp.MemoryValidator => "CALRIVAN Memory Validator",
            _ => "CALRIVAN License Repair"
        };
        var text = new TextBox
        {
            Text = $"{name}\n\n本ソフトウェアは現状のまま提供され、いかなる保証もありません。" +
                   "診断結果は参考情報です。検査の前に必ずデータをバックアップしてください。",
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(12)
        };
        // With both IsDefault and IsCancel set, Enter and Esc both press OK.
        var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(12) };
        var panel = new DockPanel();
        // The button is docked to the bottom and added before the TextBox. The TextBox is the last
        // child, so the DockPanel's default LastChildFill makes it take the remaining space.
        DockPanel.SetDock(ok, Dock.Bottom);
        panel.Children.Add(ok);
        panel.Children.Add(text);
        var dialog = new Window
        {
            Title = $"{name} — 法的情報",
            Width = 520,
            Height = 360,
            Owner = owner,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = panel
        };
        ok.Click += (_, _) => dialog.Close();
        // Blocks until the dialog closes; the OK click handler closes it.
        dialog.ShowDialog();
    }
}
