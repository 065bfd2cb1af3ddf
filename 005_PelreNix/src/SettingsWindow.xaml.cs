/*
 * Edits the persisted application settings. The constructor loads an AppSettings instance and
 * copies each value into its control. The Save button copies the controls back into that same
 * instance and then persists it, so edits are discarded unless Save runs. Combo boxes are matched
 * to settings by their Tag strings, so the Tag values in the markup are the stored values.
 */
using System.Windows;
using System.Windows.Controls;
using PelreNix.Assessment;

namespace PelreNix
{
    public partial class SettingsWindow : Window
    {
        private AppSettings _settings;

        public SettingsWindow()
        {
            InitializeComponent();
            _settings = AppSettings.Load();
            LoadSettingsToUI();
        }

        private void LoadSettingsToUI()
        {
            // 既定モード
            SelectComboByTag(CmbDefaultMode, _settings.DefaultMode);

            // レポート形式
            SelectComboByTag(CmbReportFormat, _settings.ReportFormat);

            // Runs the stored language through GetReportLanguage and back through
            // ReportLanguageCodec.Serialize before matching, so the lookup uses the serialized
            // form rather than the raw loaded string. The normalized value is only written to disk
            // if Save is pressed.
            _settings.ReportLanguage = PelreNix.Assessment.ReportLanguageCodec.Serialize(_settings.GetReportLanguage());
            SelectComboByTag(CmbReportLanguage, _settings.ReportLanguage);

            // フォルダ
            TxtReportFolder.Text = string.IsNullOrEmpty(_settings.ReportFolder) ? "（毎回選択）" : _settings.ReportFolder;

            // マスキング
            ChkMaskUser.IsChecked = _settings.MaskUserName;
            ChkMaskPc.IsChecked = _settings.MaskPcName;
            ChkMaskIp.IsChecked = _settings.MaskIpAddress;
            ChkMaskMac.IsChecked = _settings.MaskMacAddress;
            ChkMinimizeTrace.IsChecked = _settings.MinimizeTrace;
            ChkUseHardwareAssessmentV2Ui.IsChecked = _settings.UseHardwareAssessmentV2Ui;
            ChkUseSnapshotSchemaV2.IsChecked = _settings.UseSnapshotSchemaV2;
        }

        private void SaveUIToSettings()
        {
            // A null tag means no item is selected. That happens when SelectComboByTag found no
            // item for the loaded value: for example, a stored DefaultMode of "Turbo" leaves the
            // box empty, and saving then writes "Auto".
            _settings.DefaultMode = GetComboTag(CmbDefaultMode) ?? "Auto";
            _settings.ReportFormat = GetComboTag(CmbReportFormat) ?? "HTML";
            _settings.ReportLanguage = GetComboTag(CmbReportLanguage) ?? "ja-JP";
            var folder = TxtReportFolder.Text;
            // The placeholder shown for an empty folder is turned back into an empty string, so
            // the "choose each time" value round-trips through the read-only text box.
            _settings.ReportFolder = folder == "（毎回選択）" ? "" : folder;
            _settings.MaskUserName = ChkMaskUser.IsChecked ?? false;
            _settings.MaskPcName = ChkMaskPc.IsChecked ?? false;
            _settings.MaskIpAddress = ChkMaskIp.IsChecked ?? false;
            _settings.MaskMacAddress = ChkMaskMac.IsChecked ?? false;
            _settings.MinimizeTrace = ChkMinimizeTrace.IsChecked ?? false;
            _settings.UseHardwareAssessmentV2Ui = ChkUseHardwareAssessmentV2Ui.IsChecked ?? false;
            _settings.UseSnapshotSchemaV2 = ChkUseSnapshotSchemaV2.IsChecked ?? false;
        }

        private void BtnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = "レポート保存先フォルダを選択"
            };
            if (dialog.ShowDialog() == true)
            {
                // Only the text box changes here; the folder reaches the settings when Save calls
                // SaveUIToSettings.
                TxtReportFolder.Text = dialog.FolderName;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The controls must be copied into _settings before Save, otherwise the file would get
            // back the values loaded at startup.
            SaveUIToSettings();
            _settings.Save();
            System.Windows.MessageBox.Show("設定を保存しました", "CALRIVAN PC Inspector");
            Close();
        }

        private void BtnRulePack_Click(object sender, RoutedEventArgs e)
        {
            var win = new RulePackWindow();
            win.ShowDialog();
        }

        private void BtnLegal_Click(object sender, RoutedEventArgs e)
        {
            HG_Legal.LegalDialog.Show(this, HG_Legal.LegalApp.Inspector);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SelectComboByTag(ComboBox cmb, string tag)
        {
            // Stops at the first matching Tag. If none matches, the selection is left as it was,
            // which on a freshly built window means nothing is selected.
            foreach (ComboBoxItem item in cmb.Items)
            {
                if (item.Tag?.ToString() == tag)
                {
                    item.IsSelected = true;
                    break;
                }
            }
        }

        private string? GetComboTag(ComboBox cmb)
        {
            var item = cmb.SelectedItem as ComboBoxItem;
            return item?.Tag?.ToString();
        }
    }
}
