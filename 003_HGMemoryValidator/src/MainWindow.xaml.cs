/*
 * Reads an optional handoff file named after "--handoff-mem" on the command line, then runs the
 * pre-check on a background thread and fills in the memory details, warnings and duration
 * estimates. The constructor loads the handoff synchronously before starting the pre-check, so the
 * handoff fields are already set when the pre-check reads them. A null _preDiag is the guard that
 * the option and start handlers share. The Start button is enabled only after a successful
 * pre-check. On click it confirms the chosen mode, refreshes the pre-check for v2 handoffs that
 * carry slots, opens ValidationWindow and closes this window.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using CALRIVAN.MemoryDiagnostics;

namespace HG_Memory_Validator;

public partial class MainWindow : Window
{
    private readonly MemoryValidator _validator = new();
    private MemoryPreDiag?                _preDiag;
    /// <summary>
    /// Set only when the handoff file parsed; it can be non-null yet still be rejected by
    /// IsValidInspectorHandoff.
    /// </summary>
    private MemoryHandoffPayload?         _handoff;
    /// <summary>
    /// Inventory normalised from a valid handoff; while it is null, the pre-check collects a local
    /// inventory instead.
    /// </summary>
    private MemoryInventorySnapshot?      _displayInventory;
    /// <summary>
    /// True as soon as the flag appears with a following argument, even when loading then fails;
    /// this is what makes the pre-check show the load warning.
    /// </summary>
    private bool                          _hadHandoffArg;
    private string?                       _handoffLoadError;
    /// <summary>
    /// Written inside the Task.Run worker and read on the UI thread after the await; it stays zero
    /// until the pre-check finishes.
    /// </summary>
    private long                          _availableTestBytes;

    public MainWindow()
    {
        InitializeComponent();

        // Must run first, because RunPreDiagAsync reads _hadHandoffArg, _handoff and
        // _displayInventory.
        TryLoadHandoff();
        // Not awaited; failures inside its try block are written to the status text.
        _ = RunPreDiagAsync();
    }

    private void TryLoadHandoff()
    {
        try
        {
            var args = Environment.GetCommandLineArgs();
            // Stops one short of the end so args[i + 1] always exists; a trailing "--handoff-mem"
            // with no path is ignored, and only the first occurrence is handled.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] != "--handoff-mem")
                    continue;

                _hadHandoffArg = true;
                _handoff = MemoryHandoffLoader.TryLoad(args[i + 1], out _handoffLoadError);
                // Throwing sends a failed load to the catch below, which keeps the message in
                // _handoffLoadError.
                if (_handoff is null)
                    throw new InvalidDataException(_handoffLoadError ?? "引き渡しデータを読み取れませんでした。");

                // The file is deleted only after a successful load, and a failed delete is
                // ignored.
                try { File.Delete(args[i + 1]); } catch { /* 使用後削除 */ }
                break;
            }
        }
        catch (Exception ex)
        {
            _handoffLoadError = ex.Message;
        }

        // The panels are set even when no flag was passed, so a standalone launch shows the
        // no-handoff panel.
        var linked = MemoryValidator.IsValidInspectorHandoff(_handoff);
        PanelNoHandoff.Visibility      = linked ? Visibility.Collapsed : Visibility.Visible;
        PanelInspectorLinked.Visibility= linked ? Visibility.Visible : Visibility.Collapsed;
        if (linked && _handoff is not null)
        {
            _displayInventory = ResolveDisplayInventory(_handoff);
            TxtInspectorSummary.Text = MemoryDisplayFormatter.FormatInspectorLinkSummary(_displayInventory);
        }
    }

    /// <summary>
    /// 旧ランチャー（schema=1）は検証側で 1 枚扱いに正規化できるインベントリを補う。
    /// </summary>
    private static MemoryInventorySnapshot ResolveDisplayInventory(MemoryHandoffPayload handoff)
    {
        MemoryInventorySnapshot inv;
        // v2 payloads with at least one slot keep their inventory; otherwise a with-copy takes
        // spec, form factor and bench speeds from the payload's top-level fields.
        if (handoff.SchemaVersion >= 2 && handoff.Inventory.Slots.Count > 0)
        {
            inv = handoff.Inventory;
        }
        else
        {
            inv = handoff.Inventory with
            {
                AggregatedSpec = handoff.MemorySpec,
                FormFactor     = handoff.FormFactor,
                BenchReadMBs   = handoff.BenchReadMBs,
                BenchWriteMBs  = handoff.BenchWriteMBs
            };
        }

        // Only ever turns the onboard flag on; a flag that is already set is never cleared.
        if (!inv.IsOnboardMemory && MemoryLayoutRules.ShouldUseOnboardMemorySummary(inv))
            inv = inv with { IsOnboardMemory = true };

        return inv;
    }

    private async Task RunPreDiagAsync()
    {
        TxtPreDiagStatus.Text    = "事前診断中...";
        // Only the success path re-enables the button, so after an exception it stays disabled.
        BtnStart.IsEnabled       = false;
        try
        {
            // The dialog appears only when the flag was passed and the payload is missing or
            // invalid; a plain standalone launch shows nothing.
            if (_hadHandoffArg && !MemoryValidator.IsValidInspectorHandoff(_handoff))
            {
                var reason = string.IsNullOrWhiteSpace(_handoffLoadError)
                    ? "JSON ファイルが見つからないか、規格情報が空です。"
                    : _handoffLoadError;
                MessageBox.Show(
                    "CALRIVAN PC Inspector からの連携データを読み込めませんでした。\n" +
                    $"単体モードで起動します。\n\n{reason}",
                    "CALRIVAN Memory Validator", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            var inspectorType = MemoryValidator.IsValidInspectorHandoff(_handoff)
                ? _handoff!.MemoryType : null;

            // RunPreDiag and the byte query both run off the UI thread, and both results are
            // stored before any label is computed.
            _preDiag = await Task.Run(() => {
                var result = _validator.RunPreDiag(inspectorType);
                _availableTestBytes = MemoryValidator.QueryAvailableTestBytes();
                return result;
            });

            // A handoff inventory takes priority; without one, the local inventory is collected,
            // also on a worker thread.
            if (_displayInventory is not null)
                ApplyDisplayInventory(_displayInventory);
            else
            {
                var collected = await Task.Run(MemoryInventoryCollector.Collect);
                ApplyDisplayInventory(collected);
            }

            // Warnings, labels and the plan summary depend on _preDiag and _availableTestBytes, so
            // they run after both are set and before Start is enabled.
            ApplyPreDiagWarnings();
            UpdateScanTimeLabels();
            UpdateSelectedPlanSummary();
            BtnStart.IsEnabled        = true;
        }
        catch (Exception ex)
        {
            TxtPreDiagStatus.Text     = "事前診断エラー：" + ex.Message;
        }
    }

    private void ApplyDisplayInventory(MemoryInventorySnapshot inv)
    {
        TxtWindowsRam.Text  = MemoryDisplayFormatter.FormatCapacityGiB(inv.WindowsRecognizedBytes);
        // A zero SPD total shows the not-obtained text instead of 0 GiB.
        TxtSpdRam.Text      = inv.SpdDeclaredBytes > 0
            ? MemoryDisplayFormatter.FormatCapacityGiB(inv.SpdDeclaredBytes)
            : "未取得";
        TxtMemType.Text     = MemoryDisplayFormatter.FormatAggregatedSpec(inv);
        TxtMemMaker.Text    = MemoryDisplayFormatter.FormatManufacturersWithPartNumbers(inv);
        TxtMemSpeed.Text    = inv.Slots.Count > 0
            ? MemoryDisplayFormatter.FormatSpeedVoltageLine(inv)
            : "未取得";

        SlotList.ItemsSource = MemoryDisplayFormatter.BuildValidatorSlotRows(inv);
        TxtSlotHeader.Text   = MemoryDisplayFormatter.FormatSlotSectionHeader(inv);
    }

    private void ApplyPreDiagWarnings()
    {
        if (_preDiag is null) return;

        var warnings = new System.Collections.Generic.List<string>();
        if (_preDiag.CapacityMismatch) warnings.Add(_preDiag.CapacityMismatchReason);
        if (_preDiag.TypeMismatch)     warnings.Add(_preDiag.TypeMismatchReason);
        if (_preDiag.SlotSpeedMismatch) warnings.Add(_preDiag.SlotSpeedMismatchReason);

        if (warnings.Count > 0)
        {
            PreDiagWarnPanel.Visibility = Visibility.Visible;
            TxtPreDiagWarn.Text         = string.Join("\n\n", warnings);
            // Capacity or type mismatches are actionable (amber). A speed mismatch on its own is
            // informational: for example, only SlotSpeedMismatch set gives one warning,
            // hasActionable false and the purple status.
            var hasActionable = _preDiag.CapacityMismatch || _preDiag.TypeMismatch;
            TxtPreDiagStatus.Text       = hasActionable
                ? "⚠ 事前診断：確認推奨の項目があります"
                : "ℹ 事前診断：参考情報があります";
            TxtPreDiagStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                    hasActionable ? "#EF9F27" : "#7C5CBF"));
        }
        else
        {
            PreDiagWarnPanel.Visibility = Visibility.Collapsed;
            TxtPreDiagStatus.Text       = "簡易チェック：異常なし（詳細な仕様整合性検証は検証完了後に表示されます）";
            TxtPreDiagStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5DCAA5"));
        }
    }

    private MemoryTestMode GetSelectedMode()
    {
        if (RadioDetail.IsChecked == true) return MemoryTestMode.Detail;
        if (RadioWide.IsChecked   == true) return MemoryTestMode.Wide;
        return MemoryTestMode.Quick;
    }

    private void ScanOption_Changed(object sender, RoutedEventArgs e)
    {
        // Checked also fires while InitializeComponent applies RadioQuick's IsChecked="True",
        // before the window is loaded; this guard skips that call and any call made before the
        // pre-check result exists.
        if (!IsLoaded || _preDiag is null) return;
        UpdateSelectedPlanSummary();
    }

    private void UpdateScanTimeLabels()
    {
        var quick  = MemoryValidator.EstimateQuickCheckDuration(_availableTestBytes, _handoff);
        var wide   = MemoryValidator.EstimateWideDuration(_availableTestBytes, _handoff);
        var detail = MemoryValidator.EstimateDetailDuration(_availableTestBytes, _handoff);
        RunQuickTitle.Text  = $"クイックチェック（推奨・{quick}）";
        RunWideTitle.Text   = $"ワイドスポット（{wide}）";
        RunDetailTitle.Text = $"詳細テスト（{detail}）";
        // The note cites the Inspector read speed only when it is positive.
        var bench = (_handoff?.BenchReadMBs ?? 0) > 0
            ? $"Inspector実測 {_handoff!.BenchReadMBs:F0} MB/s をもとに見積もっています"
            : "空きメモリ量から見積もっています";
        TxtScanTimeNote.Text = $"所要時間の目安はテスト領域の大きさにより変わります（{bench}）。";
    }

    /// <summary>
    /// Uses the same duration estimators as the radio titles, so the confirmation text and footer
    /// show the same durations.
    /// </summary>
    private static string PlanLabel(MemoryTestMode mode, long availableBytes, MemoryHandoffPayload? handoff) => mode switch
    {
        MemoryTestMode.Wide   => "ワイドスポット（" + MemoryValidator.EstimateWideDuration(availableBytes, handoff) + "）",
        MemoryTestMode.Detail => "詳細テスト（"   + MemoryValidator.EstimateDetailDuration(availableBytes, handoff) + "）",
        _                     => "クイックチェック（" + MemoryValidator.EstimateQuickCheckDuration(availableBytes, handoff) + "）"
    };

    private void UpdateSelectedPlanSummary()
    {
        if (_preDiag is null) return;
        var label = PlanLabel(GetSelectedMode(), _availableTestBytes, _handoff);
        TxtSelectedPlan.Text = label;
        TxtFooterPlan.Text   = "選択中：" + label;
    }

    private async void BtnStart_Click(object sender, RoutedEventArgs e)
    {
        if (_preDiag is null) return;

        var mode  = GetSelectedMode();
        var label = PlanLabel(mode, _availableTestBytes, _handoff);
        var confirm = MessageBox.Show(
            $"次の内容で検証を開始します。\n\n{label}\n\nよろしいですか？",
            "CALRIVAN Memory Validator — 検証内容の確認",
            MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (confirm != MessageBoxResult.Yes) return;

        // Disabled before the awaited refresh so a second click cannot start a second run.
        BtnStart.IsEnabled = false;
        var inspectorType = MemoryValidator.IsValidInspectorHandoff(_handoff)
            ? _handoff!.MemoryType : null;

        // Starts from the first pre-check result and is replaced only when the refresh below runs.
        var preDiagForValidation = _preDiag;
        // The same v2-with-slots condition as in the loader and ResolveDisplayInventory; a null
        // handoff makes the lifted comparison false.
        if (_handoff?.SchemaVersion >= 2 && _handoff.Inventory.Slots.Count > 0)
        {
            TxtPreDiagStatus.Text = "検証用に最新のメモリ情報を再取得しています...";
            var (refreshed, notice) = await MemoryValidationRefresh.RefreshForValidationAsync(
                _validator, preDiagForValidation!, inspectorType, _handoff!);
            preDiagForValidation = refreshed;
            if (!string.IsNullOrWhiteSpace(notice))
            {
                MessageBox.Show(notice, "CALRIVAN Memory Validator — 構成変更の参考",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // The validation window receives the possibly refreshed pre-check, the mode, the inspector
        // type and the handoff.
        var validation = new ValidationWindow(preDiagForValidation!, mode, inspectorType, _handoff);
        validation.Show();
        Close();
    }

    private void BtnLegal_Click(object sender, RoutedEventArgs e)
    {
        HG_Legal.LegalDialog.Show(this, HG_Legal.LegalApp.MemoryValidator);
    }
}

/// <summary>後方互換ヘルパー（ValidationWindow 等から参照）。</summary>
internal static class MemoryHandoffCompat
{
    internal static bool IsValid(MemoryHandoffPayload? h) =>
        MemoryHandoffPayload.IsValid(h);

    internal static string BuildBenchNote(MemoryHandoffPayload? h)
    {
        // Returns an empty string when there is no positive read speed. The write part is added
        // only when that speed is positive: read 25000.4 with write 0 yields "…読み込み 25000
        // MB/s（…）".
        if (h is null || h.BenchReadMBs <= 0) return "";
        var w = h.BenchWriteMBs > 0 ? $" / 書き込み {h.BenchWriteMBs:F0} MB/s" : "";
        return $"CALRIVAN PC Inspector 実測：読み込み {h.BenchReadMBs:F0} MB/s{w}（本検証では再計測しません）";
    }
}
