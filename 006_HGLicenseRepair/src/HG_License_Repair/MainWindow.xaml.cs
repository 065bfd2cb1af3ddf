/*
 * Shows the licensing state in a WPF window and runs the repair from a button. The engine's
 * queries and the repair run on worker threads. Results come back to the UI thread through await,
 * or through Dispatcher.Invoke for per-step progress. _status holds the latest snapshot: it is
 * filled on load, read by ApplyStatus, the repair button and the key toggle, and replaced after
 * every repair run.
 */
using HG_Legal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HG_License_Repair;

public partial class MainWindow : Window
{
    private LicenseRepairEngine _engine = new();
    private LicenseStatus?      _status;
    /// <summary>
    /// Tracks whether TxtOemKey shows the full key or the masked one; ApplyStatus resets it to
    /// masked.
    /// </summary>
    private bool                _keyVisible = false;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The WMI queries run off the UI thread. After the await, ApplyStatus runs back on the UI
        // thread, where it may touch controls.
        await Task.Run(() => _status = _engine.GetCurrentStatus());
        ApplyStatus();
    }

    private void ApplyStatus()
    {
        // Nothing is drawn until a status exists, so a call made before loading finishes does
        // nothing.
        if (_status == null) return;

        TxtActivation.Text  = _status.ActivationStatus;
        TxtChannel.Text     = _status.Channel;
        TxtPartialKey.Text  = _status.PartialKey;
        TxtEdition.Text     = _status.Edition;
        // The key always starts masked after a refresh, even if the user had revealed it before.
        TxtOemKey.Text      = _status.HasOemKey ? _status.OemKeyPartial : "見つかりません";
        _keyVisible         = false;
        BtnToggleKey.Content = "表示";

        // チャンネルの色
        TxtChannel.Foreground = _status.IsKms
            ? Brush("#EF9F27")
            : Brush("#5DCAA5");

        // OEMキーの色
        TxtOemKey.Foreground = _status.HasOemKey
            ? Brush("#5DCAA5")
            : Brush("#EF9F27");

        // 結果表示
        TxtStatusDesc.Text = _status.StatusDescription;

        // CanRepair is tested before IsOem, so a status that reports both gets the repair-enabled
        // styling.
        if (_status.CanRepair)
        {
            ResultBorder.Background   = Brush("#1A1A0A");
            ResultBorder.BorderBrush  = Brush("#854F0B");
            TxtStatusDesc.Foreground  = Brush("#EF9F27");
            BtnRepair.IsEnabled       = true;
        }
        else if (_status.IsOem)
        {
            ResultBorder.Background   = Brush("#0A2A1A");
            ResultBorder.BorderBrush  = Brush("#0F6E56");
            TxtStatusDesc.Foreground  = Brush("#5DCAA5");
            BtnRepair.IsEnabled       = false;
        }
        else
        {
            ResultBorder.Background   = Brush("#1A0A0A");
            ResultBorder.BorderBrush  = Brush("#6E0F0F");
            TxtStatusDesc.Foreground  = Brush("#E05555");
            BtnRepair.IsEnabled       = false;
        }
    }

    // ----------------------------------------------------------------
    // 修復ボタン
    // ----------------------------------------------------------------
    private async void BtnRepair_Click(object sender, RoutedEventArgs e)
    {
        // Guards against a click that comes before loading finishes or after the status no longer
        // allows repair.
        if (_status == null || !_status.CanRepair) return;

        var confirm = MessageBox.Show(
            "KMS認証を削除し、OEMキーで再認証を行います。\n\n" +
            "この操作にはインターネット接続が必要です。\n" +
            "実行しますか？",
            "CALRIVAN License Repair",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (confirm != MessageBoxResult.Yes) return;

        // The button stays disabled during the run; only ApplyStatus, after the status is queried
        // again, can enable it.
        BtnRepair.IsEnabled      = false;
        BtnRepair.Content        = "修復中...";
        StepsPanel.Visibility    = Visibility.Visible;

        // Row controls are indexed by StepNumber minus one, so step 1 fills Step1Icon and
        // Step1Result.
        var stepControls = new[]
        {
            (Step1Icon, Step1Result),
            (Step2Icon, Step2Result),
            (Step3Icon, Step3Result),
            (Step4Icon, Step4Result),
        };

        List<RepairStep>? steps = null;

        await Task.Run(() =>
        {
            // _status is non-null here because of the guard above, and the callback fires on the
            // worker thread.
            steps = _engine.ExecuteRepair(_status!, step =>
            {
                // Controls may only be changed on the UI thread, so each step's result is sent
                // there with a blocking Invoke.
                Dispatcher.Invoke(() =>
                {
                    int idx = step.StepNumber - 1;
                    // Step 0, the cannot-repair entry, gives index -1 and updates no row.
                    if (idx >= 0 && idx < stepControls.Length)
                    {
                        var (icon, result) = stepControls[idx];
                        if (step.Success)
                        {
                            icon.Text       = "✔";
                            icon.Foreground = Brush("#5DCAA5");
                            result.Text     = step.ResultMessage;
                            result.Foreground = Brush("#5DCAA5");
                        }
                        else
                        {
                            icon.Text       = "✗";
                            icon.Foreground = Brush("#E05555");
                            result.Text     = step.ResultMessage;
                            result.Foreground= Brush("#E05555");
                        }
                    }
                });
            });
        });

        // 再状態取得
        await Task.Run(() => _status = _engine.GetCurrentStatus());
        // The status is queried again and redrawn, which may re-enable the button if repair is
        // still possible; the lines below then overwrite its caption.
        ApplyStatus();

        // A null list counts as failure. Otherwise every step, including online activation, must
        // have succeeded.
        bool allOk = steps != null && steps.TrueForAll(s => s.Success);
        BtnRepair.Content = allOk ? "修復完了" : "一部失敗";

        // This runs after ApplyStatus so that the success message replaces the description it just
        // wrote.
        if (allOk)
        {
            ResultBorder.Background   = Brush("#0A2A1A");
            ResultBorder.BorderBrush  = Brush("#0F6E56");
            TxtStatusDesc.Text        = "修復が完了しました。ライセンスがOEMに戻りました。";
            TxtStatusDesc.Foreground  = Brush("#5DCAA5");
        }
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

    private void BtnToggleKey_Click(object sender, RoutedEventArgs e)
    {
        // Without a key there is nothing to reveal, so the toggle does nothing.
        if (_status == null || !_status.HasOemKey) return;
        _keyVisible = !_keyVisible;
        if (_keyVisible)
        {
            TxtOemKey.Text         = _status.OemKeyFull;
            BtnToggleKey.Content   = "隠す";
        }
        else
        {
            TxtOemKey.Text         = _status.OemKeyPartial;
            BtnToggleKey.Content   = "表示";
        }
    }

    /// <summary>
    /// Parses a #RRGGBB string into an opaque brush, and expects exactly that seven-character form.
    /// For example, #EF9F27 gives red 239, green 159 and blue 39.
    /// </summary>
    private static SolidColorBrush Brush(string hex) =>
        new(Color.FromRgb(
            Convert.ToByte(hex.Substring(1, 2), 16),
            Convert.ToByte(hex.Substring(3, 2), 16),
            Convert.ToByte(hex.Substring(5, 2), 16)));

    /// <summary>
    /// Opens the shared legal dialog and tells it which app is asking.
    /// </summary>
    private void BtnLegal_Click(object sender, RoutedEventArgs e) => LegalDialog.Show(this, LegalApp.LicenseRepair);
}
