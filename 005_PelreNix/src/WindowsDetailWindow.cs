/*
 * Shows OS, PC identity, boot time and startup items from a finished scan in a detail window, and
 * returns to the dashboard. The constructor stores the scan, profile, evaluation and assessment
 * context, then fills the text blocks once; the stored objects are passed unchanged to a new
 * DashboardWindow when either back button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using PelreNix.Assessment;

namespace PelreNix
{
    public partial class WindowsDetailWindow : Window
    {
        /// <summary>
        /// The profile, evaluation and context are not shown here; they are held only so the
        /// dashboard can be reopened with the same state.
        /// </summary>
        private SystemInfo? _info;
        private DiagnosticProfile? _profile;
        private RulePackEvaluation? _eval;
        private ScanAssessmentContext? _assessmentContext;

        public WindowsDetailWindow(SystemInfo? info = null, DiagnosticProfile? profile = null, RulePackEvaluation? eval = null, ScanAssessmentContext? assessmentContext = null)
        {
            InitializeComponent();
            _info = info;
            _profile = profile;
            _eval = eval;
            _assessmentContext = assessmentContext;
            ApplyInfo();
        }

        private void ApplyInfo()
        {
            // Without scan data every text block keeps its XAML default and the startup list stays
            // empty.
            if (_info == null) return;

            TxtOsName.Text = _info.OsName;
            TxtBuild.Text = _info.OsBuild;
            TxtInstallDate.Text = _info.OsInstallDate;
            TxtPcMaker.Text = PcIdentityHelper.DisplayPcMaker(_info);
            TxtPcModel.Text = PcIdentityHelper.DisplayPcModel(_info);
            string pcNote = PcIdentityHelper.DisplayPcIdentityNote(_info);
            if (TxtPcIdentityNote != null)
            {
                // An empty note collapses the block so it takes no vertical space.
                if (string.IsNullOrWhiteSpace(pcNote))
                {
                    TxtPcIdentityNote.Visibility = System.Windows.Visibility.Collapsed;
                    TxtPcIdentityNote.Text = "";
                }
                else
                {
                    TxtPcIdentityNote.Text = pcNote;
                    TxtPcIdentityNote.Visibility = System.Windows.Visibility.Visible;
                }
            }
            TxtBios.Text = _info.BiosVersion;
            TxtLastBoot.Text = _info.LastBoot;
            TxtUptime.Text = _info.Uptime;
            TxtBootTime.Text = "起動 " + _info.LastBoot;
            TxtStartupCount.Text = _info.StartupItems.Count.ToString() + " 件";
            StartupList.ItemsSource = _info.StartupItems;
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Both back buttons route here; the new dashboard is shown before this window closes.
            new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
            this.Close();
        }
    }
}
