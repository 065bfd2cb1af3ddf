/*
 * Compares sale-time specs typed by a technician with a diagnosed SystemInfo and keeps the entries
 * in AppSettings. The constructor restores the saved input. The compare button builds one row per
 * spec through CompareCpu, CompareSsd or the shared CompareItem text match, binds the rows to
 * ResultList, shows ResultPanel and only then saves the input. The SystemInfo passed in is used
 * both by the comparison and by the back button.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using PelreNix.Assessment;

namespace PelreNix
{
    public partial class SpecCompareWindow : Window
    {
        /// <summary>
        /// Null when the window is opened without diagnostic results. Comparison then stops with a
        /// message, while Back still passes the null on.
        /// </summary>
        private SystemInfo _info;
        private DiagnosticProfile? _profile;
        private RulePackEvaluation? _eval;
        private ScanAssessmentContext? _assessmentContext;

        public SpecCompareWindow(SystemInfo info = null, DiagnosticProfile? profile = null,
            RulePackEvaluation? eval = null, ScanAssessmentContext? assessmentContext = null)
        {
            InitializeComponent();
            _info = info;
            _profile = profile;
            _eval = eval;
            _assessmentContext = assessmentContext;
            LoadSavedInput();
        }

        /// <summary>入力値をAppSettingsから復元（再起動後も残る）</summary>
        private void LoadSavedInput()
        {
            var settings = AppSettings.Load();
            // A missing saved section falls back to a fresh SpecCompareInput, so the text boxes
            // are not filled from a null object.
            var sp = settings.SpecCompare ?? new SpecCompareInput();
            InputCpu.Text     = sp.Cpu;
            InputMaker.Text   = sp.Maker;
            InputModel.Text   = sp.Model;
            InputRam.Text     = sp.Ram;
            InputRamSpec.Text = sp.RamSpec;
            InputSsd.Text     = sp.Ssd;
            InputOs.Text      = sp.Os;
        }

        /// <summary>入力値をAppSettingsに保存</summary>
        private void SaveInput()
        {
            // Settings are reloaded and only the SpecCompare section is replaced, so every other
            // loaded setting stays in what Save writes.
            var settings = AppSettings.Load();
            settings.SpecCompare = new SpecCompareInput
            {
                Cpu     = InputCpu.Text.Trim(),
                Maker   = InputMaker.Text.Trim(),
                Model   = InputModel.Text.Trim(),
                Ram     = InputRam.Text.Trim(),
                RamSpec = InputRamSpec.Text.Trim(),
                Ssd     = InputSsd.Text.Trim(),
                Os      = InputOs.Text.Trim()
            };
            settings.Save();
        }

        private void BtnCompare_Click(object sender, RoutedEventArgs e)
        {
            // Without diagnostic data nothing is compared and the input is not saved, because
            // SaveInput runs only at the end of this handler.
            if (_info == null)
            {
                MessageBox.Show("診断情報がありません。先に診断を実行してください。",
                    "CALRIVAN PC Inspector");
                return;
            }

            // The order of the rows added here is the order they are displayed in. The memory-spec
            // row is left out when the machine value is missing or not obtained.
            var items = new List<SpecCompareItem>();

            items.Add(CompareCpu(InputCpu.Text.Trim(), _info.CpuName));
            items.Add(CompareItem("メモリ", InputRam.Text.Trim(), _info.RamTotal));
            // メモリ規格は実機から取得できた場合のみ比較
            if (!string.IsNullOrWhiteSpace(_info.RamSpec) && _info.RamSpec != "未取得")
                items.Add(CompareItem("メモリ規格", InputRamSpec.Text.Trim(), _info.RamSpec));
            items.Add(CompareSsd(InputSsd.Text.Trim(), _info.DiskTotal));
            items.Add(CompareItem("OS", InputOs.Text.Trim(), _info.OsName));
            items.Add(CompareItem("メーカー", InputMaker.Text.Trim(),
                PcIdentityHelper.DisplayPcMaker(_info)));
            items.Add(CompareItem("モデル", InputModel.Text.Trim(),
                PcIdentityHelper.DisplayPcModel(_info)));
            // This informational row is added only when the helper returns text.
            var smbiosNote = PcIdentityHelper.DisplayPcIdentityNote(_info);
            if (!string.IsNullOrWhiteSpace(smbiosNote))
            {
                items.Add(new SpecCompareItem
                {
                    Label = "SMBIOS補足",
                    InputValue = "—",
                    ActualValue = smbiosNote,
                    Judgment = "参考"
                });
            }

            ResultList.ItemsSource = items;
            ResultPanel.Visibility = Visibility.Visible;
            SaveInput();
        }

        private SpecCompareItem CompareCpu(string input, string actual)
        {
            if (string.IsNullOrEmpty(input))
                return new SpecCompareItem { Label = "CPU", InputValue = "（未入力）", ActualValue = actual, Judgment = "未入力" };

            var inputModel  = PcIdentityHelper.ExtractCpuModelToken(input);
            var actualModel = PcIdentityHelper.ExtractCpuModelToken(actual);
            // When both names yield a model token, a case-insensitive token match decides.
            // Otherwise, including when either token is null, the looser text containment in
            // CompareItem decides.
            if (inputModel != null && actualModel != null &&
                inputModel.Equals(actualModel, StringComparison.OrdinalIgnoreCase))
                return new SpecCompareItem { Label = "CPU", InputValue = input, ActualValue = actual, Judgment = "一致" };

            return CompareItem("CPU", input, actual);
        }

        private SpecCompareItem CompareSsd(string input, string actual)
        {
            if (string.IsNullOrEmpty(input))
                return new SpecCompareItem { Label = "SSD", InputValue = "（未入力）", ActualValue = actual, Judgment = "未入力" };
            if (actual == "未取得" || string.IsNullOrEmpty(actual))
                return new SpecCompareItem { Label = "SSD", InputValue = input, ActualValue = actual, Judgment = "未取得" };

            var normalInput  = input.ToUpper().Replace(" ", "").Replace("　", "");
            var normalActual = actual.ToUpper().Replace(" ", "").Replace("　", "");
            // After upper-casing and removing ASCII and full-width spaces, containment in either
            // direction counts as a match, so 512 GB and 512GB agree.
            bool exactMatch  = ContainsWhole(normalActual, normalInput) || ContainsWhole(normalInput, normalActual);

            if (exactMatch)
                return new SpecCompareItem { Label = "SSD", InputValue = input, ActualValue = actual, Judgment = "一致" };

            // ===== GBとGiBの差を正常表示として処理 =====
            // 例: メーカー1000GB → Windows表示931.51GB（正常な差であり故障判定しない）
            double inputGb  = ExtractGb(input);
            double actualGb = ExtractGb(actual);
            string ssdNote  = "";

            if (inputGb > 0 && actualGb > 0)
            {
                // Converts the maker's decimal gigabytes into binary GiB. For example, an input of
                // 1000GB against an actual 931.51GB gives 1e12 / 1073741824 = 931.32. The
                // difference of 0.19 is far below the 50 allowed at 5% of 1000, so the row is
                // judged a normal display difference.
                double calculatedGib = (inputGb * 1000 * 1000 * 1000) / (1024.0 * 1024.0 * 1024.0);
                double diff = Math.Abs(calculatedGib - actualGb);
                // 5%以内の差なら単位差として正常扱い
                if (diff <= inputGb * 0.05)
                    ssdNote = $"※ SSD容量の表示差は正常です。\n" +
                              $"メーカーは「{inputGb:F0}GB」と表記しますが、Windowsは単位の計算方式が異なるため「{actualGb:F0} GB」と表示します。\n" +
                              $"SSDは正常です。";
            }

            return new SpecCompareItem
            {
                Label = "SSD", InputValue = input, ActualValue = actual,
                Judgment = !string.IsNullOrEmpty(ssdNote) ? "表示差（正常）" : "差分あり",
                Note = ssdNote
            };
        }

        private static double ExtractGb(string text)
        {
            // Spaces are stripped and the text is upper-cased first, so 1 tb reads as 1TB. Only
            // the first number directly followed by TB or GB is used.
            var m = System.Text.RegularExpressions.Regex.Match(
                text.ToUpper().Replace(" ", ""), @"([\d\.]+)(TB|GB)");
            if (!m.Success) return 0;
            if (!double.TryParse(m.Groups[1].Value, out double v)) return 0;
            // TB values are decimal and multiplied by 1000, so 2TB returns 2000. A return of zero makes
            // CompareSsd skip the unit check.
            return m.Groups[2].Value == "TB" ? v * 1000.0 : v;
        }

        private static SpecCompareItem CompareItem(string label, string input, string actual)
        {
            // Empty input is reported first, then a missing or not-obtained machine value, and
            // only after that the text comparison.
            if (string.IsNullOrEmpty(input))
                return new SpecCompareItem { Label = label, InputValue = "（未入力）", ActualValue = actual, Judgment = "未入力" };
            if (actual == "未取得" || string.IsNullOrEmpty(actual))
                return new SpecCompareItem { Label = label, InputValue = input, ActualValue = actual, Judgment = "未取得" };

            var normalInput  = input.ToUpper().Replace(" ", "").Replace("　", "");
            var normalActual = actual.ToUpper().Replace(" ", "").Replace("　", "");
            // Uses the same space-stripped, upper-cased containment as CompareSsd, whose ends may not
            // split a number. For example, an input of Windows 11 matches an actual Microsoft
            // Windows 11 Pro, while 8GB does not match 127.8GB.
            bool match = ContainsWhole(normalActual, normalInput) || ContainsWhole(normalInput, normalActual);
            return new SpecCompareItem
            {
                Label = label, InputValue = input, ActualValue = actual,
                Judgment = match ? "一致" : "差分あり"
            };
        }

        private static bool ContainsWhole(string text, string part)
        {
            return Regex.IsMatch(text, @"(?<![\d\.])" + Regex.Escape(part) + @"(?![\d\.])");
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Opens a new dashboard with the same four values, which may be null, and then closes
            // this window.
            new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
    }
}
