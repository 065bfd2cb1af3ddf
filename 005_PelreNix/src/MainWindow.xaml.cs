/*
 * Start screen that loads the app settings once and opens a scan window for the chosen diagnostic
 * mode, then closes itself. Preset buttons pass a mode name through their Tag, and the default
 * button uses the mode stored in settings. The custom button first collects benchmark sizes from a
 * modal dialog. Every path builds a profile, attaches the same settings object and hands it to a
 * new ScanWindow.
 */
using HG_Legal;
using System.Windows;

namespace PelreNix
{
    public partial class MainWindow : Window
    {
        private AppSettings _settings;

        public MainWindow()
        {
            InitializeComponent();
            // The settings are loaded once here and reused by the hint and by every start path.
            _settings = AppSettings.Load();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TxtDefaultModeHint.Text = "設定のデフォルト: "
                + FormatModeLabel(_settings.DefaultMode);
            // The Tag is set, but BtnStartDefault_Click reads _settings.DefaultMode directly
            // rather than the Tag.
            BtnStartDefault.Tag = _settings.DefaultMode;
        }

        private static string FormatModeLabel(string mode)
        {
            // Any unrecognised name, including "Auto" or an empty value, shows the
            // automatic-diagnosis label.
            return mode switch
            {
                "Quick"    => "かんたん診断",
                "Standard" => "標準診断",
                "Detailed" => "詳細診断",
                "Review"   => "レビュー診断",
                _          => "おまかせ診断"
            };
        }

        private void BtnStartDefault_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace default becomes "Auto". Any other string reaches StartMode,
            // where an unknown name also maps to Auto.
            StartMode(string.IsNullOrWhiteSpace(_settings.DefaultMode) ? "Auto"
                : _settings.DefaultMode);
        }

        private void BtnMode_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons whose Tag is a string start a scan; other senders are ignored.
            if (sender is System.Windows.Controls.Button btn
                && btn.Tag is string tag)
                StartMode(tag);
        }

        private void StartMode(string tag)
        {
            // Tags are matched exactly: "Review" gives Review, while "review" or "Custom" gives
            // Auto. The Custom mode is reachable only through BtnCustom_Click.
            var mode = tag switch
            {
                "Auto"     => DiagnosticMode.Auto,
                "Quick"    => DiagnosticMode.Quick,
                "Standard" => DiagnosticMode.Standard,
                "Detailed" => DiagnosticMode.Detailed,
                "Review"   => DiagnosticMode.Review,
                _          => DiagnosticMode.Auto
            };

            var profile = DiagnosticProfileBuilder.Build(mode);
            profile.Settings = _settings;
            new ScanWindow(profile).Show();
            Close();
        }

        private void BtnCustom_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CustomBenchDialog();
            dlg.Owner = this;
            dlg.ShowDialog();

            // A cancelled dialog leaves this window open with nothing changed.
            if (!dlg.Confirmed) return;

            var profile = DiagnosticProfileBuilder.Build(DiagnosticMode.Custom);
            profile.Settings = _settings;
            // The dialog's values are copied onto the profile after Build, so they are set on top
            // of whatever the Custom profile starts with.
            profile.CustomSsdSizeMiB = dlg.SsdSizeMiB;
            profile.CustomSsdRuns = dlg.SsdRuns;
            profile.CustomRamSizeMiB = dlg.RamSizeMiB;
            profile.CustomIncludeRealWrite = dlg.IncludeRealWrite;
            new ScanWindow(profile).Show();
            Close();
        }

        private void BtnLegal_Click(object sender, RoutedEventArgs e)
        {
            LegalDialog.Show(this, LegalApp.Inspector);
        }
    }
}
