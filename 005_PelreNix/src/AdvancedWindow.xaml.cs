/*
 * Lists every value the scan collected into SystemInfo, by member name; back returns to the
 * dashboard with the same data.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using PelreNix.Assessment;

namespace PelreNix;

public partial class AdvancedWindow : Window
{
    /// <summary>
    /// Kept only so the back button can rebuild the dashboard from the same objects; any of them
    /// may be null.
    /// </summary>
    private readonly SystemInfo? _info;
    private readonly DiagnosticProfile? _profile;
    private readonly RulePackEvaluation? _eval;
    private readonly ScanAssessmentContext? _assessmentContext;

    public AdvancedWindow(SystemInfo? info = null, DiagnosticProfile? profile = null,
        RulePackEvaluation? eval = null, ScanAssessmentContext? assessmentContext = null)
    {
        InitializeComponent();
        _info = info;
        _profile = profile;
        _eval = eval;
        _assessmentContext = assessmentContext;
        if (info == null) return;
        // Every public property of SystemInfo without index parameters becomes a name and
        // formatted-value row, in the order reflection returns them.
        GridValues.ItemsSource = typeof(SystemInfo).GetProperties()
            .Where(p => p.GetIndexParameters().Length == 0)
            .Select(p => new { Key = p.Name, Value = Format(p.GetValue(info)) })
            .ToList();
    }

    /// <summary>
    /// String is matched before IEnumerable because a string is itself enumerable; otherwise "abc"
    /// would show as "a, b, c". Null items join as empty text.
    /// </summary>
    private static string Format(object? value) => value switch
    {
        null => "",
        string text => text,
        IEnumerable items => string.Join(", ", items.Cast<object?>()),
        _ => value.ToString() ?? ""
    };

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
        Close();
    }
}
