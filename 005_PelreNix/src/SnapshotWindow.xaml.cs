/*
 * Lists the saved snapshots, saves the current state as a new one, compares a chosen snapshot
 * with the current state row by row and deletes a snapshot; back returns to the dashboard.
 */
using System.Linq;
using System.Windows;

namespace PelreNix;

public partial class SnapshotWindow : Window
{
    private readonly SystemInfo? _info;
    private readonly DiagnosticProfile? _profile;
    private readonly RulePackEvaluation? _eval;
    private readonly Assessment.ScanAssessmentContext? _assessmentContext;
    /// <summary>
    /// One engine per window serves the list, save, compare and delete actions below.
    /// </summary>
    private readonly SnapshotEngine _engine = new();

    public SnapshotWindow(SystemInfo? info = null, DiagnosticProfile? profile = null, RulePackEvaluation? eval = null,
        Assessment.ScanAssessmentContext? assessmentContext = null)
    {
        InitializeComponent();
        _info = info;
        _profile = profile;
        _eval = eval;
        _assessmentContext = assessmentContext;
        LoadList();
    }

    /// <summary>
    /// Rebuilds the list from whatever the engine loads, so it is called again after each save and
    /// delete. Each row shows SavedAt, Label and HealthStatus separated by two spaces.
    /// </summary>
    private void LoadList() =>
        LstSnapshots.ItemsSource = _engine.LoadAll()
            .Select(s => new Entry(s, $"{s.SavedAt}  {s.Label}  {s.HealthStatus}"))
            .ToList();

    private Snapshot? Selected => (LstSnapshots.SelectedItem as Entry)?.Snapshot;

    internal sealed record Entry(Snapshot Snapshot, string DisplayText);

    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        // Without current system info the window cannot build a snapshot, so Save does nothing.
        if (_info == null) return;
        _engine.Save(_engine.FromSystemInfo(_info, eval: _eval, profile: _profile));
        LoadList();
    }

    private void BtnCompare_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null || Selected is not { } before) return;
        // Compares the chosen saved snapshot, as the earlier state, with a new snapshot built from
        // the current info. That new snapshot is not saved.
        GridDiff.ItemsSource = _engine.Compare(before, _engine.FromSystemInfo(_info, eval: _eval, profile: _profile));
    }

    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
        if (Selected is not { } snap) return;
        _engine.Delete(snap.Id);
        // Clears the diff so that rows from the deleted snapshot do not stay on screen.
        GridDiff.ItemsSource = null;
        LoadList();
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        // Passes all four values back so the dashboard opens with the same state.
        new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
        Close();
    }
}
