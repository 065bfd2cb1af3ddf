/*
 * Lists every value the scan collected into SystemInfo, by member name; back returns to the
 * dashboard with the same data.
 */
using System.Collections;
using System.Linq;
using System.Windows;

namespace PelreNix;

public partial class AdvancedWindow : Window
{
    private readonly SystemInfo? _info;

    public AdvancedWindow(SystemInfo? info = null)
    {
        InitializeComponent();
        _info = info;
        if (info == null) return;
        GridValues.ItemsSource = typeof(SystemInfo).GetProperties()
            .Where(p => p.GetIndexParameters().Length == 0)
            .Select(p => new { Key = p.Name, Value = Format(p.GetValue(info)) })
            .ToList();
    }

    private static string Format(object? value) => value switch
    {
        null => "",
        string text => text,
        IEnumerable items => string.Join(", ", items.Cast<object?>()),
        _ => value.ToString() ?? ""
    };

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        new DashboardWindow(_info).Show();
        Close();
    }
}
