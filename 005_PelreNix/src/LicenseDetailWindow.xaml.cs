/*
 * Shows the detected Windows licence status, type and BIOS version. Depending on the licence type,
 * it highlights one licence card, sets a coloured status badge and fills a warning box. ApplyInfo
 * runs once from the constructor and picks a branch by exact match on the type string. For the
 * volume-licence branches it also reveals a note box, the guide button and a repair panel, whose
 * button leads to the repair launcher. LicenseRepairMessaging (its own file) builds the related repair and
 * advisory texts from the same SystemInfo. The profile, evaluation and context are kept only so
 * that Back can rebuild the dashboard with the same data.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PelreNix.Assessment;

namespace PelreNix
{
    public partial class LicenseDetailWindow : Window
    {
        /// <summary>
        /// All four fields may be null. Only _info drives what this window shows.
        /// </summary>
        private SystemInfo? _info;
        private DiagnosticProfile? _profile;
        private RulePackEvaluation? _eval;
        private ScanAssessmentContext? _assessmentContext;

        public LicenseDetailWindow(
            SystemInfo? info = null,
            DiagnosticProfile? profile = null,
            RulePackEvaluation? eval = null,
            ScanAssessmentContext? assessmentContext = null)
        {
            InitializeComponent();
            _info = info;
            _profile = profile;
            _eval = eval;
            _assessmentContext = assessmentContext;
            // The view is filled once at construction; later changes to the fields are not shown.
            ApplyInfo();
        }

        private void ApplyInfo()
        {
            // With no info, every control keeps the state defined in its markup.
            if (_info is null) return;

            TxtLicStatus.Text = _info.LicenseStatus;
            TxtLicType.Text   = _info.LicenseType;
            TxtBios.Text      = _info.BiosVersion;

            string type = _info.LicenseType;

            var colorGreenBg     = (Color)ColorConverter.ConvertFromString("#0A2A1A");
            var colorGreenBorder = (Color)ColorConverter.ConvertFromString("#0F6E56");
            var colorGreenText   = (Color)ColorConverter.ConvertFromString("#5DCAA5");

            var colorAmberBg     = (Color)ColorConverter.ConvertFromString("#1A1200");
            var colorAmberBorder = (Color)ColorConverter.ConvertFromString("#854F0B");
            var colorAmberText   = (Color)ColorConverter.ConvertFromString("#EF9F27");

            var colorRedBg       = (Color)ColorConverter.ConvertFromString("#1A0808");
            var colorRedBorder   = (Color)ColorConverter.ConvertFromString("#8B2020");
            var colorRedText     = (Color)ColorConverter.ConvertFromString("#E05555");

            // The comparisons are exact and case-sensitive. For example, "OEM" takes the green
            // branch, while "oem" or "OEM (Digital)" falls to the last branch.
            if (type == "OEM")
            {
                HighlightCard(OemCard, colorGreenBg, colorGreenBorder);
                SetBadge(colorGreenBg, colorGreenBorder, colorGreenText, "良好");
                TxtWarnBody.Text =
                    "PC購入時にWindowsが正規にインストールされています。このPCに紐づいたライセンスです。\n\n" +
                    "将来別のPCへライセンスを移管することはできませんが、そのまま使う分には最も安定した状態です。";
                WarnBox.Visibility      = Visibility.Visible;
                WarnBox.Background      = new SolidColorBrush(colorGreenBg);
                WarnBox.BorderBrush     = new SolidColorBrush(colorGreenBorder);
                TxtWarnTitle.Text       = "正規ライセンスです";
                TxtWarnTitle.Foreground = new SolidColorBrush(colorGreenText);
                if (BtnLicenseGuide != null) BtnLicenseGuide.Visibility = Visibility.Collapsed;
            }
            else if (type == "Retail")
            {
                HighlightCard(RetailCard, colorGreenBg, colorGreenBorder);
                SetBadge(colorGreenBg, colorGreenBorder, colorGreenText, "良好");
                TxtWarnBody.Text =
                    "店頭やMicrosoftから個人向けに販売された正規ライセンスです。\n\n" +
                    "将来PCを買い替えた際、古いPCからライセンスを削除すれば新しいPCへ移管して使い続けることができます。";
                WarnBox.Visibility      = Visibility.Visible;
                WarnBox.Background      = new SolidColorBrush(colorGreenBg);
                WarnBox.BorderBrush     = new SolidColorBrush(colorGreenBorder);
                TxtWarnTitle.Text       = "正規ライセンスです";
                TxtWarnTitle.Foreground = new SolidColorBrush(colorGreenText);
                if (BtnLicenseGuide != null) BtnLicenseGuide.Visibility = Visibility.Collapsed;
            }
            else if (type == "OEM + KMS" || type == "OEM + Volume" || type == "OEM + MAK")
            {
                HighlightCard(KmsCard, colorAmberBg, colorAmberBorder);
                SetBadge(colorAmberBg, colorAmberBorder, colorAmberText, "確認推奨");
                WarnBox.Visibility      = Visibility.Visible;
                NoteBox.Visibility      = Visibility.Visible;
                TxtWarnTitle.Text       = "確認推奨：企業向けボリュームライセンスが検出されました";
                TxtWarnTitle.Foreground = new SolidColorBrush(colorAmberText);
                TxtWarnBody.Text =
                    "PC購入時にインストールされたWindowsですが、現在は企業向けの一括認証方式が使われています。\n\n" +
                    "格安ミニPCや中古の法人PCでよく見られる構成です。この認証方式は180日ごとに社内サーバーへの接続が必要なため、長期間接続しないと認証が切れる場合があります。\n\n" +
                    "購入元が信頼できる販売店であれば多くの場合は問題ありませんが、PC本来のOEM/Retailライセンスに修復できる場合があります。";
                // SetRepairButton is called only from the three volume branches, so the repair
                // panel stays as in markup for OEM, Retail and unknown types.
                SetRepairButton();
                if (BtnLicenseGuide != null) BtnLicenseGuide.Visibility = Visibility.Visible;
            }
            else if (type == "KMS")
            {
                HighlightCard(KmsCard, colorRedBg, colorRedBorder);
                SetBadge(colorRedBg, colorRedBorder, colorRedText, "警告");
                WarnBox.Visibility      = Visibility.Visible;
                NoteBox.Visibility      = Visibility.Visible;
                TxtWarnTitle.Text       = "警告：企業向けボリュームライセンス（KMS認証）";
                TxtWarnTitle.Foreground = new SolidColorBrush(colorRedText);
                TxtWarnBody.Text =
                    "企業や学校向けのボリュームライセンス（KMS認証）が検出されました。個人向けPCでは通常見られない構成です。\n\n" +
                    "不正なアクティベーションツールが使われている可能性が極めて高く、180日以内に認証が失効するリスクや、セキュリティ上の危険性があります。\n\n" +
                    "購入元への確認を強くおすすめします。";
                SetRepairButton();
                if (BtnLicenseGuide != null) BtnLicenseGuide.Visibility = Visibility.Visible;
            }
            else if (type == "Volume" || type == "Volume (MAK)")
            {
                HighlightCard(KmsCard, colorRedBg, colorRedBorder);
                SetBadge(colorRedBg, colorRedBorder, colorRedText, "警告");
                WarnBox.Visibility      = Visibility.Visible;
                NoteBox.Visibility      = Visibility.Visible;
                TxtWarnTitle.Text       = "警告：企業向けボリュームライセンス（転売の可能性）";
                TxtWarnTitle.Foreground = new SolidColorBrush(colorRedText);
                TxtWarnBody.Text =
                    "企業向けボリュームライセンス用の一括プロダクトキーが検出されました。\n\n" +
                    "ネットで数百円等で不正転売されているケースが多く、現在は認証されていても、Microsoftの監査によって将来突然ライセンスが強制失効する可能性があります。\n\n" +
                    "購入元への確認をおすすめします。";
                SetRepairButton();
                if (BtnLicenseGuide != null) BtnLicenseGuide.Visibility = Visibility.Visible;
            }
            else
            {
                SetBadge(colorAmberBg, colorAmberBorder, colorAmberText, "確認推奨");
                if (BtnLicenseGuide != null) BtnLicenseGuide.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The guide is built from _info. Any exception from opening it is caught and shown as a
        /// message that the browser could not be opened.
        /// </summary>
        private void BtnLicenseGuide_Click(object sender, RoutedEventArgs e)
        {
            if (_info is null)
            {
                MessageBox.Show("診断情報がありません。", "CALRIVAN PC Inspector");
                return;
            }

            try
            {
                UpgradeGuideHelper.OpenLicenseGuide(_info);
            }
            catch
            {
                MessageBox.Show(
                    "ブラウザを開けませんでした。\nブラウザが正しく設定されているか確認してください。",
                    "CALRIVAN PC Inspector");
            }
        }

        private void SetRepairButton()
        {
            if (_info is null) return;

            RepairButtonPanel.Visibility = Visibility.Visible;

            // The button is enabled only for these two exact status strings. The status line text
            // comes from GetRepairStatusLine, which makes its own check through the launcher. The
            // text colour follows this string test.
            if (_info.LicenseRepairStatus == "修復可能" || _info.LicenseRepairStatus == "修復可能（デジタルライセンス）")
            {
                BtnRepair.IsEnabled = true;
                TxtRepairStatus.Text = LicenseRepairMessaging.GetRepairStatusLine(_info);
                TxtRepairStatus.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DCAA5"));
            }
            else
            {
                BtnRepair.IsEnabled = false;
                TxtRepairStatus.Text = LicenseRepairMessaging.GetRepairStatusLine(_info);
                TxtRepairStatus.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E05555"));
            }
        }

        /// <summary>
        /// Assumes card.Child is a StackPanel; any other child makes the cast throw
        /// InvalidCastException. Only direct TextBlock children are recoloured, and all get the
        /// same text colour whatever bg and border are passed.
        /// </summary>
        private void HighlightCard(System.Windows.Controls.Border card, Color bg, Color border)
        {
            card.Background  = new SolidColorBrush(bg);
            card.BorderBrush = new SolidColorBrush(border);
            foreach (var child in ((System.Windows.Controls.StackPanel)card.Child).Children)
            {
                if (child is System.Windows.Controls.TextBlock tb)
                    tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0B8C8"));
            }
        }

        private void SetBadge(Color bg, Color border, Color text, string label)
        {
            StatusBadge.Background      = new SolidColorBrush(bg);
            StatusBadge.BorderBrush     = new SolidColorBrush(border);
            TxtStatusBadge.Text         = label;
            TxtStatusBadge.Foreground   = new SolidColorBrush(text);
        }

        private void BtnRepair_Click(object sender, RoutedEventArgs e)
        {
            if (_info is null) return;
            // Hands the whole SystemInfo to the launcher; this window stays open.
            HGLicenseRepairLauncher.Launch(_info);
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // The new dashboard is shown before this window closes and receives the same four
            // values this window was given.
            new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
    }
}
