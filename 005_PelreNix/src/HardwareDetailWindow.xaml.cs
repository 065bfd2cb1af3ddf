/*
 * Shows one diagnostic SystemInfo snapshot across the CPU, storage, memory, battery and benchmark
 * sections of the window, and lets staff re-measure temperatures, check maker specifications and
 * open guides or validator tools. The constructor stores the snapshot, profile, rule evaluation
 * and assessment context. ApplyInfo then fills every named XAML control, handing formatting and
 * show/hide choices to helper classes through one Apply… method per panel. Button handlers work on
 * the same fields: manual temperature runs go to a worker thread, with a per-sensor
 * CancellationTokenSource as the busy flag; official-spec lookups write into the snapshot and
 * redraw the affected panels. Closing cancels running measurements, and the back button opens the
 * dashboard with the same four objects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using PelreNix.Assessment;

namespace PelreNix;

public partial class HardwareDetailWindow : Window
{
    /// <summary>
    /// Snapshot that every Apply… method reads; when it is null they return at once and the
    /// controls keep their XAML defaults.
    /// </summary>
    private SystemInfo? _info;
    /// <summary>
    /// Profile, evaluation and assessment context are not read for display here except by the
    /// status badge helper and the SSD guide, and are handed back unchanged to the dashboard.
    /// </summary>
    private DiagnosticProfile? _profile;
    private RulePackEvaluation? _eval;
    private ScanAssessmentContext? _assessmentContext;

    // 公式仕様照合結果
    private OfficialSpecResult? _officialSpecResult;
    /// <summary>
    /// Set by restore or lookup and passed to the memory upgrade guide, so the guide can use the
    /// maker's maximum-capacity data when a check has run.
    /// </summary>
    private MemoryMaxCapacityResult? _memoryOfficialSpecResult;
    /// <summary>
    /// Non-null only while a manual CPU measurement runs; the click handler and
    /// ApplyCpuManualTemperaturePanel both treat it as the busy flag.
    /// </summary>
    private CancellationTokenSource? _cpuTempManualCts;
    /// <summary>
    /// Last finished (or cancelled) CPU measurement, kept so each redraw of the manual panel can
    /// show it again.
    /// </summary>
    private CpuTemperatureReader.ManualMeasurementResult? _lastManualCpuTemp;
    /// <summary>
    /// Same busy-flag and last-result pair as the CPU fields, for the SSD manual measurement.
    /// </summary>
    private CancellationTokenSource? _ssdTempManualCts;
    private SsdTemperatureReader.ManualMeasurementResult? _lastManualSsdTemp;

    public HardwareDetailWindow(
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
        // Fill widths are absolute pixels computed from the track's ActualWidth, so they are
        // recomputed whenever the window size changes.
        SizeChanged += (_, _) => RefreshHealthBarWidths();
        // Must follow the field assignments, because every Apply… method reads _info and the other
        // fields.
        ApplyInfo();
    }

    // -------------------------
    // 画面へ情報適用
    // -------------------------
    private void ApplyInfo()
    {
        // With no snapshot nothing is filled in, including the manual temperature panels and the
        // validator panels.
        if (_info == null) return;

        TxtCpuName.Text = _info.CpuName;
        TxtCpuCores.Text = _info.CpuCores + " コア / " + _info.CpuThreads + " スレッド";
        TxtCpuClock.Text = HardwareProvenanceDisplayHelper.FormatCpuReportedBaseClock(_info);
        TxtCpuBoost.Text = CpuClockDisplayHelper.FormatOfficialBoostValue(_info);
        ApplyCpuClockProvenancePanel();
        ApplyCpuOfficialSpecPanel();
        TxtCpuTemp.Text = FormatCpuTemperatureDisplay(_info);
        ApplyCpuTemperaturePanel();
        ApplyCpuManualTemperaturePanel();
        ApplyDiskTemperaturePanel();
        ApplySsdManualTemperaturePanel();

        TxtDiskModel.Text = _info.DiskModel;
        TxtDiskMaker.Text = _info.DiskMaker;
        TxtDiskSerial.Text = _info.DiskSerial;
        TxtDiskInterface.Text = HardwareProvenanceDisplayHelper.FormatDiskInterfaceDisplay(_info);
        ApplyDiskInterfaceProvenancePanel();
        ApplyDiskMakerProvenancePanel();

        TxtDiskTotal.Text = _info.DiskTotal;
        
        // Appends a note relating the model name to the physical size when the helper finds one;
        // an empty result leaves the capacity text as it is.
        string conversionNote = SsdHealthHelper.GuessMarketingCapacityNote(_info.DiskModel, _info.DiskPhysicalTotal);
        if (!string.IsNullOrEmpty(conversionNote))
        {
            TxtDiskTotal.Text += "\n" + conversionNote;
        }

        TxtDiskFree.Text = _info.DiskFree;
        TxtDiskUsed.Text = _info.DiskUsed;
        ApplySsdHealthPanel();
        TxtSmartStatus.Text = _info.SmartStatus;
        TxtSmartPowerCycles.Text = _info.SmartPowerCycles;
        TxtSmartPowerHours.Text = _info.SmartPowerOnHours;

        // The power-cycle note is shown only when the helper judges the count suspicious, and is
        // collapsed otherwise so it does not stay visible from a previous state.
        if (SsdHealthHelper.IsSuspiciousPowerCycles(_info))
        {
            TxtSmartPowerCyclesNote.Text = HardwareSensorDisplayPolicy.FormatNvmePowerCycleSuspicionNote();
            TxtSmartPowerCyclesNote.Visibility = Visibility.Visible;
        }
        else
        {
            TxtSmartPowerCyclesNote.Visibility = Visibility.Collapsed;
        }
        ApplySsdHistoryDisclaimerNote();

        TxtSmartWritten.Text = SsdHealthHelper.FormatTotalWrittenDisplay(_info);
        TxtSmartRead.Text = _info.SmartTotalRead;

        TxtRamTotal.Text = _info.RamTotal;
        TxtRamUsed.Text = _info.RamUsed;
        TxtRamFree.Text = _info.RamFree;
        TxtRamSpec.Text = HardwareProvenanceDisplayHelper.FormatRamSpecDisplay(_info);
        TxtRamChannel.Text = HardwareProvenanceDisplayHelper.FormatRamChannelDisplay(_info);
        // Without a raw WMI report the note names only the source class; with one it quotes the
        // reported value, e.g. a report of "DDR4-3200" ends up inside the parentheses.
        TxtRamSpecNote.Text = string.IsNullOrWhiteSpace(_info.RamSpecWmiReport) ? "取得元：WMI／SMBIOS（Win32_PhysicalMemory）" : $"取得元：{"WMI／SMBIOS"}（報告値：{_info.RamSpecWmiReport}）";
        TxtRamChannelNote.Text = HardwareProvenanceDisplayHelper.BuildRamChannelProvenanceNote(_info) ?? "";
        ApplyMemoryLimitProvenancePanel();
        ApplyMemorySlotDisplay();
        ApplyRamAdviceDisplay();

        // Without a battery only the status text is set and the four-row detail grid is hidden, so
        // the detail fields stay empty.
        if (_info.Battery.HasBattery)
        {
            TxtBatteryStatus.Text = _info.Battery.Status;
            TxtBatteryDesign.Text = _info.Battery.DesignCapacity;
            TxtBatteryCurrent.Text = _info.Battery.CurrentCapacity;
            TxtBatteryDegradation.Text = _info.Battery.DegradationRate;
            TxtBatteryCycle.Text = _info.Battery.CycleCount;
        }
        else
        {
            TxtBatteryStatus.Text = "バッテリー非搭載";
            BatteryDetailPanel.Visibility = Visibility.Collapsed;
        }

        TxtSsdBusType.Text = _info.SsdBusType;
        ApplySsdWmiNote();

        // Empty or null advice falls back to a fixed "could not get SSD information" message.
        TxtSsdAdvice.Text = !string.IsNullOrEmpty(_info.SsdUpgradeAdvice)
            ? _info.SsdUpgradeAdvice
            : "SSD情報を取得できませんでした。";

        TxtBenchDiskRead.Text = _info.BenchDiskRead;
        TxtBenchDiskWrite.Text = _info.BenchDiskWriteCache;
        TxtBenchDiskWriteReal.Text = _info.BenchDiskWriteReal;
        TxtBenchRamRead.Text = _info.BenchRamRead;
        TxtBenchRamWrite.Text = _info.BenchRamWrite;
        ApplyBenchRamProvenancePanel();

        TxtNote.Text = "この画面の判定は診断時点の参考情報です。各Validatorで詳細確認できます。";

        // 総合ステータスバッジ
        ApplyHwStatusBadge();

        // 公式仕様照合結果の復元（JSON読み込み時に表示）
        RestoreOfficialSpecFromInfo();
        RestoreMemoryOfficialSpecFromInfo();
        // Runs after the two restores, so its hiding of buttons and result blocks decides their
        // final visibility for checks already done.
        ApplyOfficialSpecButtons();

        if (BtnMemoryGuide != null)
        {
            // Memory counts as onboard when the form factor mentions onboard or soldered memory;
            // the guide button then offers general memory information instead of an expansion
            // guide.
            bool isOnboard = _info.RamFormFactor != null && (_info.RamFormFactor.Contains("オンボード") || _info.RamFormFactor.Contains("はんだ"));
            BtnMemoryGuide.Content = isOnboard ? "📖 メモリについて詳しく調べる（外部サイト）" : "📖 メモリ増設ガイドを見る（外部サイト）";
        }

        // Validator案内の動的表示
        ApplyDriveValidatorPanel();
        ApplyMemValidatorPanel();
    }

    /// <summary>
    /// Passes every status control in one target object; the helper decides the badge, the counts
    /// and which of the lists are shown, from the assessment context, snapshot, evaluation and
    /// profile.
    /// </summary>
    private void ApplyHwStatusBadge()
    {
        HardwareAssessmentWindowHelper.ApplyHardwareUi(
            new HardwareAssessmentWindowHelper.HardwareUiTargets
            {
                StatusBadge = HwStatusBadge,
                StatusBadgeLabel = TxtHwStatusBadge,
                StatusSummary = TxtHwStatusSummary,
                StatusCounts = TxtHwStatusCounts,
                UnavailablePanel = PanelHwAssessmentUnavailable,
                UnavailableMessage = TxtHwAssessmentUnavailable,
                LegacySecondaryLabel = TxtHwLegacySecondary,
                ConfirmationsPanel = PanelHwConfirmations,
                ConfirmationsList = HwConfirmationList,
                UnconfirmedPanel = PanelHwUnconfirmed,
                UnconfirmedList = HwUnconfirmedList,
                InformationalPanel = ExpanderHwInformational,
                InformationalList = HwInformationalList,
                LegacyReasonsPanel = PanelHwStatusReasons,
                LegacyReasonsList = HwStatusReasonList,
            },
            _assessmentContext,
            _info,
            _eval,
            _profile);
    }

    /// <summary>
    /// Exactly one of the advice text and the "no advice" placeholder is visible; whitespace-only
    /// advice counts as none.
    /// </summary>
    private void ApplyRamAdviceDisplay()
    {
        if (_info == null) return;
        var hasAdvice = !string.IsNullOrWhiteSpace(_info.RamUpgradeAdvice);
        TxtRamAdvice.Text = hasAdvice ? _info.RamUpgradeAdvice! : "";
        TxtRamAdvice.Visibility = hasAdvice ? Visibility.Visible : Visibility.Collapsed;
        TxtRamAdviceEmpty.Visibility = hasAdvice ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Summary text and per-slot rows come from helpers; called once at load, and the rows are
    /// rebuilt from _info only when this runs again.
    /// </summary>
    private void ApplyMemorySlotDisplay()
    {
        if (_info == null) return;
        TxtRamSlotSummary.Text = MemoryLayoutHelper.FormatPhysicalSlotSummary(_info);
        MemoryInstallList.ItemsSource =
            HardwareMemoryDetailPresenter.BuildInstallRows(_info);
    }

    /// <summary>
    /// Headline colour follows the health tier through HealthBrush, and the evidence list and both
    /// bars come from precomputed SystemInfo fields.
    /// </summary>
    private void ApplySsdHealthPanel()
    {
        if (_info == null) return;

        TxtSsdHealthHeadline.Text = _info.SsdHealthHeadline;
        TxtSsdHealthAdvice.Text = _info.SsdHealthAdvice;
        TxtSsdHealthHeadline.Foreground = HealthBrush(_info.SsdHealthTier);

        SsdHealthEvidenceList.ItemsSource = SsdHealthHelper.BuildEvidence(_info);

        ApplyHealthBar(PanelHealthBar1, TxtHealthBar1Label, TxtHealthBar1Caption, BarHealth1Track, BarHealth1Fill,
            _info.SsdHealthBar1Label, _info.SsdHealthBar1Percent, _info.SsdHealthBar1Caption);
        ApplyHealthBar(PanelHealthBar2, TxtHealthBar2Label, TxtHealthBar2Caption, BarHealth2Track, BarHealth2Fill,
            _info.SsdHealthBar2Label, _info.SsdHealthBar2Percent, _info.SsdHealthBar2Caption);

        // The bars container is hidden only when both bars collapsed themselves, i.e. both labels
        // were blank.
        PanelHealthBars.Visibility = PanelHealthBar1.Visibility == Visibility.Visible ||
                                     PanelHealthBar2.Visibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;

        // The TBW comparison appears only for a positive TBW; zero or negative means no rating is
        // known and the block is hidden.
        if (_info.SmartTbwTb > 0)
        {
            PanelTbwCompare.Visibility = Visibility.Visible;
            var isNominal = _info.SmartTbwSource == "公称";
            // A TBW source of exactly "公称" marks a rated value; anything else is labelled as an
            // estimate for reference.
            TxtTbwNominalLabel.Text = isNominal ? "公称TBW" : "推定TBW（参考）";
            TxtOfficialTbw.Text = $"{_info.SmartTbwTb:F0} TBW";

            if (SsdHealthHelper.TryGetWrittenTerabytes(_info, out double writtenTb))
            {
                // Written share of the rating, e.g. 150 TB written against 600 TBW gives 25%; the
                // line is hidden when the written amount can't be parsed.
                double ratio = (writtenTb / _info.SmartTbwTb) * 100.0;
                TxtTbwWrittenRatio.Text = $"書き込み量換算: {writtenTb:F1} TB / {ratio:F0}%";
                TxtTbwWrittenRatio.Visibility = Visibility.Visible;
            }
            else
            {
                TxtTbwWrittenRatio.Text = "";
                TxtTbwWrittenRatio.Visibility = Visibility.Collapsed;
            }

            // Estimated ratings always show a provenance note, falling back to a fixed "estimated
            // from capacity band" text; rated ones show it only when the helper returns one.
            if (!isNominal)
            {
                TxtTbwNote.Text = HardwareProvenanceDisplayHelper.BuildTbwProvenanceNote(_info)
                    ?? "型番未登録のため容量帯からの推定です。公称TBWではありません。";
                TxtTbwNote.Visibility = Visibility.Visible;
            }
            else
            {
                var tbwNote = HardwareProvenanceDisplayHelper.BuildTbwProvenanceNote(_info);
                if (!string.IsNullOrWhiteSpace(tbwNote))
                {
                    TxtTbwNote.Text = tbwNote;
                    TxtTbwNote.Visibility = Visibility.Visible;
                }
                else
                {
                    TxtTbwNote.Visibility = Visibility.Collapsed;
                }
            }
        }
        else
        {
            PanelTbwCompare.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Re-runs both bars with the same data only to rescale the fill to the current track width.
    /// </summary>
    private void RefreshHealthBarWidths()
    {
        if (_info == null) return;

        ApplyHealthBar(PanelHealthBar1, TxtHealthBar1Label, TxtHealthBar1Caption, BarHealth1Track, BarHealth1Fill,
            _info.SsdHealthBar1Label, _info.SsdHealthBar1Percent, _info.SsdHealthBar1Caption);
        ApplyHealthBar(PanelHealthBar2, TxtHealthBar2Label, TxtHealthBar2Caption, BarHealth2Track, BarHealth2Fill,
            _info.SsdHealthBar2Label, _info.SsdHealthBar2Percent, _info.SsdHealthBar2Caption);
    }

    /// <summary>
    /// Draws one labelled bar: a blank label hides the whole bar, a negative percent keeps label
    /// and caption but hides the track, and otherwise the fill is a share of the track width.
    /// </summary>
    private static void ApplyHealthBar(
        UIElement panel,
        System.Windows.Controls.TextBlock label,
        System.Windows.Controls.TextBlock caption,
        FrameworkElement track,
        FrameworkElement fill,
        string barLabel,
        int percent,
        string barCaption)
    {
        if (string.IsNullOrWhiteSpace(barLabel))
        {
            panel.Visibility = Visibility.Collapsed;
            return;
        }

        panel.Visibility = Visibility.Visible;
        label.Text = barLabel;
        caption.Text = barCaption;

        // Negative percent means no value; the width is reset to zero so an earlier fill does not
        // stay behind the hidden track.
        if (percent < 0)
        {
            track.Visibility = Visibility.Collapsed;
            fill.Width = 0;
            return;
        }

        track.Visibility = Visibility.Visible;
        // Before layout ActualWidth is 0, so 200 px stands in until the next resize; e.g. 75%
        // gives 150 px then, and 225 px on a 300 px track.
        var trackWidth = track.ActualWidth > 1 ? track.ActualWidth : 200.0;
        var fillWidth = (Math.Clamp(percent, 0, 100) / 100.0) * trackWidth;
        fill.Width = fillWidth;
    }

    /// <summary>
    /// Sets the temperature label, source line and failure note; the label switches to a system
    /// reference reading when the policy says the value is not a CPU die temperature.
    /// </summary>
    private void ApplyCpuTemperaturePanel()
    {
        if (_info == null) return;

        var referenceOnly = HardwareSensorDisplayPolicy.IsCpuReferenceOnly(_info);
        TxtCpuTempLabel.Text = referenceOnly ? "システム温度（参考）" : "CPU 温度（診断時）";

        // The source line is shown only when a source is known and a value was read, with an
        // optional suffix and a core-to-package marker when range statistics exist.
        if (!string.IsNullOrWhiteSpace(_info.CpuTemperatureSource) && _info.CpuTemperature != "未取得")
        {
            var displaySource = CpuTemperatureReader.GetDisplaySourceLine(_info.CpuTemperatureSource);
            var suffix = CpuTemperatureReader.FormatDiagnosticTemperatureSourceSuffix(_info);
            if (!string.IsNullOrWhiteSpace(suffix))
                displaySource = displaySource + "・" + suffix;
            if (CpuTemperatureReader.HasRangeStats(_info))
                displaySource += "（コア〜パッケージ）";
            TxtCpuTempSource.Text = displaySource;
            TxtCpuTempSource.Visibility = Visibility.Visible;
        }
        else
        {
            TxtCpuTempSource.Visibility = Visibility.Collapsed;
        }

        // When the driver install should be promoted, the note is hidden and the manual panel's
        // download button carries the message instead.
        if (HardwareSensorDisplayPolicy.ShouldPromotePawnIoForCpu(_info))
        {
            TxtCpuTempNote.Visibility = Visibility.Collapsed;
            return;
        }

        // The note appears when no value was read or when the snapshot carries its own note.
        if (_info.CpuTemperature == "未取得" || !string.IsNullOrWhiteSpace(_info.CpuTemperatureNote))
        {
            ApplyCpuTemperatureNote();
            TxtCpuTempNote.Visibility = Visibility.Visible;
        }
        else
        {
            TxtCpuTempNote.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Replaces the inlines each call; the snapshot's note wins over the reader's generic failure
    /// text.
    /// </summary>
    private void ApplyCpuTemperatureNote()
    {
        TxtCpuTempNote.Inlines.Clear();
        var note = !string.IsNullOrWhiteSpace(_info?.CpuTemperatureNote)
            ? _info!.CpuTemperatureNote!
            : CpuTemperatureReader.BuildFailureNote();

        TxtCpuTempNote.Inlines.Add(new Run(note));
    }

    /// <summary>
    /// Opens the driver download page through the shell, so the default browser handles it.
    /// </summary>
    private void BtnPawnIoDownload_Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo("https://pawnio.eu") { UseShellExecute = true });
    }

    /// <summary>
    /// Redraws the manual CPU measurement panel from the busy flag and the last result; it is
    /// called at load and again after every measurement.
    /// </summary>
    private void ApplyCpuManualTemperaturePanel()
    {
        if (_info == null)
        {
            CpuTempManualPanel.Visibility = Visibility.Collapsed;
            return;
        }

        CpuTempManualPanel.Visibility = Visibility.Visible;
        var referenceOnly = HardwareSensorDisplayPolicy.IsCpuReferenceOnly(_info);
        var promotePawnIo = HardwareSensorDisplayPolicy.ShouldPromotePawnIoForCpu(_info);
        BtnPawnIoDownload.Visibility = promotePawnIo ? Visibility.Visible : Visibility.Collapsed;
        TxtCpuTempManualIntro.Text = referenceOnly
            ? "上の値は Windows ACPI などの参考温度です。PawnIO 導入後、下のボタンで CPU ダイ温度を計測できます。"
            : "診断スキャン後など負荷が落ち着いた状態で、約5秒間（10回）の温度を再計測できます。上の「診断時」とは別の参考値です。";

        // The manual button works only when the install guide is not needed and no measurement is
        // running; nulling the CTS first is what lets it re-enable.
        var hasPawnIo = !CpuTemperatureReader.ShouldShowPawnIoInstallGuide;
        BtnCpuTempManual.IsEnabled = hasPawnIo && _cpuTempManualCts == null;

        // Without the driver and with no earlier result, only an install hint is shown, worded
        // more directly when the policy promotes the install.
        if (!hasPawnIo && _lastManualCpuTemp == null)
        {
            TxtCpuTempManualResult.Text = promotePawnIo
                ? "PawnIO をインストール後、「5秒間のCPU温度を計測する」を実行してください。"
                : "手動計測には PawnIO のインストールが必要です。";
            TxtCpuTempManualResult.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8AA0B0")!);
            TxtCpuTempManualResult.Visibility = Visibility.Visible;
            TxtCpuTempManualSource.Visibility = Visibility.Collapsed;
            return;
        }

        // A kept result is shown with a success or failure colour, and its source line only for
        // successful runs that report a source label.
        if (_lastManualCpuTemp != null)
        {
            TxtCpuTempManualResult.Text = CpuTemperatureReader.FormatManualMeasurementDisplay(_lastManualCpuTemp);
            TxtCpuTempManualResult.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(
                    _lastManualCpuTemp.Success ? "#5DCAA5" : "#C0A060")!);
            TxtCpuTempManualResult.Visibility = Visibility.Visible;

            if (_lastManualCpuTemp.Success && !string.IsNullOrWhiteSpace(_lastManualCpuTemp.SourceLabel))
            {
                TxtCpuTempManualSource.Text =
                    CpuTemperatureReader.GetDisplaySourceLine(_lastManualCpuTemp.SourceLabel) + "（コア〜パッケージの手動計測範囲）";
                TxtCpuTempManualSource.Visibility = Visibility.Visible;
            }
            else
            {
                TxtCpuTempManualSource.Visibility = Visibility.Collapsed;
            }
        }
        else if (hasPawnIo)
        {
            TxtCpuTempManualResult.Visibility = Visibility.Collapsed;
            TxtCpuTempManualSource.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Runs the CPU re-measurement on a worker thread and stores the outcome in _lastManualCpuTemp
    /// for the panel to show.
    /// </summary>
    private async void BtnCpuTempManual_Click(object sender, RoutedEventArgs e)
    {
        // A second click while a run is active does nothing; the CTS field is the guard.
        if (_cpuTempManualCts != null)
            return;

        _cpuTempManualCts = new CancellationTokenSource();
        var token = _cpuTempManualCts.Token;
        var originalContent = (string?)BtnCpuTempManual.Content;

        BtnCpuTempManual.IsEnabled = false;
        TxtCpuTempManualResult.Visibility = Visibility.Visible;
        TxtCpuTempManualResult.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8AA0B0")!);
        TxtCpuTempManualResult.Text = "計測準備中...";
        TxtCpuTempManualSource.Visibility = Visibility.Collapsed;

        try
        {
            // Progress is reported from the worker thread, so the UI updates are marshalled
            // through Dispatcher.Invoke, e.g. pass 3 of 10 reads "3/10".
            void OnProgress(int pass, int total)
            {
                Dispatcher.Invoke(() =>
                {
                    BtnCpuTempManual.Content = $"計測中... {pass}/{total}";
                    TxtCpuTempManualResult.Text = $"計測中... {pass}/{total} 回目";
                });
            }

            // The token both stops a Task.Run that has not started and is passed to the reader so
            // a running measurement can stop when the window closes.
            _lastManualCpuTemp = await Task.Run(
                () => CpuTemperatureReader.RunManualMeasurement(OnProgress, cancellationToken: token),
                token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation becomes a normal failed result, so the panel shows an "interrupted"
            // message instead of the exception escaping the handler.
            _lastManualCpuTemp = new CpuTemperatureReader.ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "手動計測を中断しました。"
            };
        }
        finally
        {
            // Clearing the busy flag before the redraw matters: ApplyCpuManualTemperaturePanel
            // enables the button only when the field is null.
            _cpuTempManualCts?.Dispose();
            _cpuTempManualCts = null;
            BtnCpuTempManual.Content = originalContent;
            ApplyCpuManualTemperaturePanel();
        }
    }

    /// <summary>
    /// Cancels any running CPU or SSD measurement so the worker stops, then disposes the sources.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        _cpuTempManualCts?.Cancel();
        _cpuTempManualCts?.Dispose();
        _ssdTempManualCts?.Cancel();
        _ssdTempManualCts?.Dispose();
        base.OnClosed(e);
    }

    /// <summary>
    /// Fills the diagnostic-time SSD temperature, its level and operating guide, the source line
    /// and the SMART warning line.
    /// </summary>
    private void ApplyDiskTemperaturePanel()
    {
        if (_info == null) return;

        TxtDiskTemp.Text = SsdTemperatureReader.FormatDisplayValue(_info);
        TxtDiskTempLevel.Text = HardwareSensorDisplayPolicy.FormatSsdTemperatureLevel(_info.DiskTemperature);

        TxtDiskTempGuide.Text = HardwareSensorDisplayPolicy.FormatSsdOperatingGuide();

        if (!string.IsNullOrWhiteSpace(_info.DiskTemperatureSource) && _info.DiskTemperature != "未取得")
        {
            TxtDiskTempSource.Text = _info.DiskTemperatureSource!;
            TxtDiskTempSource.Visibility = Visibility.Visible;
        }
        else
        {
            TxtDiskTempSource.Visibility = Visibility.Collapsed;
        }

        // Only the bit tested by mask 0x02 drives this line, e.g. 0x03 shows the warning and 0x01
        // does not; other bits are ignored here.
        if ((_info.SmartNvmeCriticalWarning & 0x02) != 0)
        {
            TxtDiskTempSmartWarn.Text = "SMART温度警告：あり";
            TxtDiskTempSmartWarn.Visibility = Visibility.Visible;
        }
        else
        {
            TxtDiskTempSmartWarn.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The manual SSD panel is offered only when a temperature was read at diagnosis time,
    /// otherwise it stays collapsed.
    /// </summary>
    private void ApplySsdManualTemperaturePanel()
    {
        if (_info == null)
            return;

        var hasTemp = _info.DiskTemperature != "未取得";
        SsdTempManualPanel.Visibility = hasTemp ? Visibility.Visible : Visibility.Collapsed;
        if (!hasTemp)
            return;

        // Enabled unless a run is active; an earlier result is redrawn below it with the same
        // success/failure colouring as the CPU panel.
        BtnSsdTempManual.IsEnabled = _ssdTempManualCts == null;

        if (_lastManualSsdTemp != null)
        {
            TxtSsdTempManualResult.Text = SsdTemperatureReader.FormatManualMeasurementDisplay(_lastManualSsdTemp);
            TxtSsdTempManualResult.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(
                    _lastManualSsdTemp.Success ? "#5DCAA5" : "#C0A060")!);
            TxtSsdTempManualResult.Visibility = Visibility.Visible;

            if (_lastManualSsdTemp.Success && !string.IsNullOrWhiteSpace(_lastManualSsdTemp.SourceLabel))
            {
                TxtSsdTempManualSource.Text = _lastManualSsdTemp.SourceLabel!;
                TxtSsdTempManualSource.Visibility = Visibility.Visible;
            }
            else
            {
                TxtSsdTempManualSource.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Same flow as the CPU measurement, except that the reader also receives the snapshot to know
    /// which drive to read.
    /// </summary>
    private async void BtnSsdTempManual_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null || _ssdTempManualCts != null)
            return;

        _ssdTempManualCts = new CancellationTokenSource();
        var token = _ssdTempManualCts.Token;
        var originalContent = (string?)BtnSsdTempManual.Content;

        BtnSsdTempManual.IsEnabled = false;
        TxtSsdTempManualResult.Visibility = Visibility.Visible;
        TxtSsdTempManualResult.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8AA0B0")!);
        TxtSsdTempManualResult.Text = "計測準備中...";
        TxtSsdTempManualSource.Visibility = Visibility.Collapsed;

        try
        {
            void OnProgress(int pass, int total)
            {
                Dispatcher.Invoke(() =>
                {
                    BtnSsdTempManual.Content = $"計測中... {pass}/{total}";
                    TxtSsdTempManualResult.Text = $"計測中... {pass}/{total} 回目";
                });
            }

            // The snapshot is copied to a local so the worker lambda holds a fixed reference
            // instead of reading the field from another thread.
            var info = _info;
            _lastManualSsdTemp = await Task.Run(
                () => SsdTemperatureReader.RunManualMeasurement(info, OnProgress, token),
                token);
        }
        catch (OperationCanceledException)
        {
            _lastManualSsdTemp = new SsdTemperatureReader.ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "手動計測を中断しました。"
            };
        }
        finally
        {
            _ssdTempManualCts?.Dispose();
            _ssdTempManualCts = null;
            BtnSsdTempManual.Content = originalContent;
            ApplySsdManualTemperaturePanel();
        }
    }

    /// <summary>
    /// The clock label says the value is PC-reported, with a WMI source note, only when the helper
    /// finds such a base clock; otherwise it uses the plain label and no note.
    /// </summary>
    private void ApplyCpuClockProvenancePanel()
    {
        if (_info == null) return;

        if (CpuClockDisplayHelper.HasPcReportedBaseClock(_info))
        {
            TxtCpuClockLabel.Text = "PC報告ベースクロック";
            TxtCpuClockNote.Text = "取得元：WMI／SMBIOS（Win32_Processor）";
        }
        else
        {
            TxtCpuClockLabel.Text = "ベースクロック";
            TxtCpuClockNote.Text = "";
        }

        // The official base clock row needs both the policy to allow it and a non-null formatted
        // value; in every other case the row is hidden and emptied.
        if (HardwareProvenanceDisplayHelper.ShouldShowCpuOfficialBaseClock(_info))
        {
            var official = HardwareProvenanceDisplayHelper.FormatCpuOfficialBaseClock(_info);
            if (official != null)
            {
                RowCpuOfficialBaseClock.Visibility = Visibility.Visible;
                TxtCpuOfficialBaseClock.Text = official;
            }
            else
            {
                RowCpuOfficialBaseClock.Visibility = Visibility.Collapsed;
                TxtCpuOfficialBaseClock.Text = "";
            }
        }
        else
        {
            RowCpuOfficialBaseClock.Visibility = Visibility.Collapsed;
            TxtCpuOfficialBaseClock.Text = "";
        }

        // A null boost source means the boost value was not matched and is marked as reference
        // only.
        var boostSource = CpuBoostResolver.GetSourceLabel(_info);
        TxtCpuBoostNote.Text = boostSource != null ? "取得元：" + boostSource : "取得元：未照合（参考表示）";
    }

    /// <summary>
    /// Rebinds the memory limit rows from the current snapshot; it runs again after a memory spec
    /// lookup so the rows pick up the updated fields, and it always hides the contradiction panel.
    /// </summary>
    private void ApplyMemoryLimitProvenancePanel()
    {
        if (_info == null) return;

        MemoryLimitList.ItemsSource = HardwareProvenanceDisplayHelper.BuildMemoryLimitRows(_info);
        PanelMemoryContradiction.Visibility = Visibility.Collapsed;
        TxtMemoryContradiction.Text = "";
    }

    /// <summary>
    /// Keeps the benchmark contradiction note hidden and empty.
    /// </summary>
    private void ApplyBenchRamProvenancePanel()
    {
        if (_info == null) return;

        TxtBenchRamContradiction.Visibility = Visibility.Collapsed;
        TxtBenchRamContradiction.Text = "";
    }

    /// <summary>
    /// TDP and launch values show "not matched" in the note colour when the helper returns null,
    /// and the value colour when found.
    /// </summary>
    private void ApplyCpuOfficialSpecPanel()
    {
        if (_info == null) return;

        var tdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(_info);
        var launch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(_info);

        TxtCpuTdp.Text = tdp ?? "未照合";
        TxtCpuLaunch.Text = launch ?? "未照合";

        TxtCpuTdp.Foreground = tdp == null
            ? new SolidColorBrush(Color.FromRgb(0x6A, 0x8A, 0x9A))
            : new SolidColorBrush(Color.FromRgb(0xC0, 0xD8, 0xE8));
        TxtCpuLaunch.Foreground = launch == null
            ? new SolidColorBrush(Color.FromRgb(0x6A, 0x8A, 0x9A))
            : new SolidColorBrush(Color.FromRgb(0xC0, 0xD8, 0xE8));
    }

    /// <summary>
    /// The interface and maker notes are shown only when their helper returns non-blank text.
    /// </summary>
    private void ApplyDiskInterfaceProvenancePanel()
    {
        if (_info == null) return;

        var note = HardwareProvenanceDisplayHelper.BuildDiskInterfaceProvenanceNote(_info);
        TxtDiskInterfaceNote.Text = note ?? "";
        TxtDiskInterfaceNote.Visibility = string.IsNullOrWhiteSpace(note) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void ApplyDiskMakerProvenancePanel()
    {
        if (_info == null) return;

        var note = HardwareProvenanceDisplayHelper.BuildDiskMakerProvenanceNote(_info);
        TxtDiskMakerNote.Text = note ?? "";
        TxtDiskMakerNote.Visibility = string.IsNullOrWhiteSpace(note) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void ApplySsdWmiNote()
    {
        if (_info == null) return;

        var diskNote = HardwareProvenanceDisplayHelper.BuildDiskInterfaceProvenanceNote(_info);
        // The bus-type note needs both a provenance note and an acquired bus type; the bus type
        // and the note are joined in one line.
        var show = !string.IsNullOrWhiteSpace(diskNote) && !string.IsNullOrWhiteSpace(_info.SsdBusType) && _info.SsdBusType != "未取得";
        TxtSsdWmiNote.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        TxtSsdWmiNote.Text = show
            ? $"ストレージスタック報告: {_info.SsdBusType}。{diskNote}"
            : "";
    }

    /// <summary>
    /// Hides the check buttons once a check is stored in the snapshot, or when policy hides the
    /// storage spec panel.
    /// </summary>
    private void ApplyOfficialSpecButtons()
    {
        if (_info == null) return;

        var hideSsdOnly = AssessmentItemPresentationPolicy.ShouldHideOfficialSpecStoragePanel(_info);
        BtnOfficialSpec.Visibility = _info.OfficialSpecChecked || hideSsdOnly ? Visibility.Collapsed : Visibility.Visible;
        BtnMemOfficialSpec.Visibility = _info.MemoryOfficialSpecChecked ? Visibility.Collapsed : Visibility.Visible;

        if (hideSsdOnly)
            TxtOfficialSpecResult.Visibility = Visibility.Collapsed;

        // After a memory check the memory result text is hidden; before one it keeps whatever
        // visibility it already had.
        TxtMemOfficialSpecResult.Visibility = _info.MemoryOfficialSpecChecked
            ? Visibility.Collapsed
            : TxtMemOfficialSpecResult.Visibility;
    }

    /// <summary>
    /// Handles the source links in the memory limit rows; rows without a URL do nothing, and the
    /// event is always marked handled so WPF does not navigate itself.
    /// </summary>
    private void MemoryOfficialSourceLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.Uri?.AbsoluteUri))
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }

        e.Handled = true;
    }

    /// <summary>
    /// The power-history disclaimer appears only when the presentation policy asks for it for this
    /// snapshot.
    /// </summary>
    private void ApplySsdHistoryDisclaimerNote()
    {
        if (_info == null || !AssessmentItemPresentationPolicy.ShouldShowSsdHistoryDisclaimer(_info))
        {
            TxtSmartPowerHistoryNote.Visibility = Visibility.Collapsed;
            return;
        }

        TxtSmartPowerHistoryNote.Text = AssessmentItemPresentationPolicy.SsdHistoryDisclaimerText;
        TxtSmartPowerHistoryNote.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Maps the health tier string to the headline colour; any other or empty tier uses the default
    /// colour.
    /// </summary>
    private static Brush HealthBrush(string tier) => tier switch
    {
        "consider" => new SolidColorBrush(Color.FromRgb(0xEF, 0x9F, 0x27)),
        "watch" => new SolidColorBrush(Color.FromRgb(0xC0, 0xA0, 0x60)),
        "good" => new SolidColorBrush(Color.FromRgb(0xC0, 0xD8, 0xE8)),
        _ => new SolidColorBrush(Color.FromRgb(0x8A, 0xA0, 0xB0))
    };

    /// <summary>
    /// Kept as a single point for the CPU temperature text so ApplyInfo reads the same as the other
    /// formatted fields.
    /// </summary>
    private static string FormatCpuTemperatureDisplay(SystemInfo info)
        => CpuTemperatureReader.FormatDisplayValue(info);

    /// <summary>
    /// 既に取込済みの公式仕様照合結果があれば履歴として復元する。
    /// </summary>
    private void RestoreOfficialSpecFromInfo()
    {
        // Restores only checks already stored in the snapshot, e.g. one loaded from a saved
        // result, and not when the storage panel is hidden by policy.
        if (_info == null || !_info.OfficialSpecChecked) return;
        if (AssessmentItemPresentationPolicy.ShouldHideOfficialSpecStoragePanel(_info)) return;

        // Rebuilt from the stored fields so the SSD guide button gets the same object a fresh
        // lookup would provide.
        _officialSpecResult = OfficialSpecFetchHelper.ToOfficialSpecResult(_info);

        ShowOfficialSpecText(_info.OfficialSpecMessage, _info.OfficialSpecSourceUrl,
            _info.OfficialSpecSearchTerm, _info.OfficialSpecSearchMethod);
    }

    private void RestoreMemoryOfficialSpecFromInfo()
    {
        if (_info == null || !_info.MemoryOfficialSpecChecked) return;

        // Rebuilds the memory result for the guide, then redraws the limit rows, which read the
        // stored fields.
        _memoryOfficialSpecResult = OfficialSpecFetchHelper.ToMemoryMaxCapacityResult(_info);
        ApplyMemoryLimitProvenancePanel();
    }

    /// <summary>
    /// Replaces the storage result block with the message, an optional smaller search-details line
    /// and an optional source link.
    /// </summary>
    private void ShowOfficialSpecText(string message, string? sourceUrl,
        string? searchTerm = null, string? searchMethod = null)
    {
        TxtOfficialSpecResult.Visibility = Visibility.Visible;
        TxtOfficialSpecResult.Inlines.Clear();
        TxtOfficialSpecResult.Inlines.Add(new Run(message));

        // The details line is added only when the helper returns text for the search term and
        // method.
        var metaLine = PcIdentityHelper.FormatSearchMetaLine(searchTerm, searchMethod);
        if (!string.IsNullOrWhiteSpace(metaLine))
        {
            TxtOfficialSpecResult.Inlines.Add(new LineBreak());
            TxtOfficialSpecResult.Inlines.Add(new Run(metaLine)
            {
                Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0xAA, 0xBB)),
                FontSize = 11
            });
        }

        AppendSourceLink(TxtOfficialSpecResult, sourceUrl);
    }

    /// <summary>
    /// Same layout as ShowOfficialSpecText, written into the memory result block.
    /// </summary>
    private void ShowMemoryOfficialSpecText(string message, string? sourceUrl,
        string? searchTerm = null, string? searchMethod = null)
    {
        TxtMemOfficialSpecResult.Visibility = Visibility.Visible;
        TxtMemOfficialSpecResult.Inlines.Clear();
        TxtMemOfficialSpecResult.Inlines.Add(new Run(message));

        var metaLine = PcIdentityHelper.FormatSearchMetaLine(searchTerm, searchMethod);
        if (!string.IsNullOrWhiteSpace(metaLine))
        {
            TxtMemOfficialSpecResult.Inlines.Add(new LineBreak());
            TxtMemOfficialSpecResult.Inlines.Add(new Run(metaLine)
            {
                Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0xAA, 0xBB)),
                FontSize = 11
            });
        }

        AppendSourceLink(TxtMemOfficialSpecResult, sourceUrl);
    }

    /// <summary>
    /// Adds a line break and a clickable link when a URL is given; a blank URL adds nothing.
    /// </summary>
    private void AppendSourceLink(System.Windows.Controls.TextBlock target, string? sourceUrl)
    {
        if (string.IsNullOrWhiteSpace(sourceUrl))
            return;

        target.Inlines.Add(new LineBreak());
        // The URL must be absolute, because new Uri throws UriFormatException for relative or
        // malformed strings.
        var link = new Hyperlink(new Run("→ 確認したページを開く"))
        {
            NavigateUri = new Uri(sourceUrl),
            Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#00E5FF")!)
        };
        link.RequestNavigate += Hyperlink_RequestNavigate;
        target.Inlines.Add(link);
    }

    // -------------------------
    // ドライブ検証ツール案内の動的表示
    // -------------------------
    private void ApplyDriveValidatorPanel()
    {
        // Only switches the warning state on; with no warnings the badge, warning panel and
        // neutral note stay as in the XAML.
        if (_info == null) return;
        var orange = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF9F27")!);
        var warnings = new System.Collections.Generic.List<string>();

        // SMART警告
        if (IsSmartStatusWarning(_info.SmartStatus))
            warnings.Add($"SMART健康状態が「{_info.SmartStatus}」です。SSDの劣化が進んでいる可能性があります");

        // 速度警告
        if (!string.IsNullOrEmpty(_info.BenchDiskRead) && _info.BenchDiskRead != "未計測" && _info.BenchDiskRead != "計測不可")
        {
            // Takes the first run of digits in the benchmark text as MB/s, e.g. "480 MB/s" gives
            // 480.
            var m = System.Text.RegularExpressions.Regex.Match(_info.BenchDiskRead, @"[\d]+");
            if (m.Success && double.TryParse(m.Value, out double rv))
            {
                // The storage-stack bus type is used when acquired, otherwise the disk interface,
                // and an empty string if both are missing.
                var bus = !string.IsNullOrWhiteSpace(_info.SsdBusType) && _info.SsdBusType != "未取得"
                    ? _info.SsdBusType : _info.DiskInterface ?? "";
                // The expected speed is 2000 MB/s when the bus text contains "NVMe" and 400
                // otherwise, so the warning limit is 660 or 132; e.g. 120 MB/s on a non-NVMe bus
                // warns.
                double expected = bus.Contains("NVMe") ? 2000 : 400;
                if (rv < expected * 0.33)
                    warnings.Add($"読み込み速度（{rv:F0} MB/s）が規格の期待値を大幅に下回っています");
            }
        }

        // Warnings are listed one per line under the badge.
        if (warnings.Count > 0)
        {
            DriveValidatorBadge.Visibility = Visibility.Visible;
            DriveValidatorWarnPanel.Visibility = Visibility.Visible;
            TxtDriveValidatorNote.Text = "このSSDに確認推奨の項目があります。詳細検証ツールで調査することをお勧めします。";
            TxtDriveValidatorNote.Foreground = orange;
            TxtDriveValidatorWarn.Text = string.Join("\n", warnings);
        }
    }

    // -------------------------
    // メモリ検証ツール案内の動的表示
    // -------------------------
    private void ApplyMemValidatorPanel()
    {
        // Same badge logic as the drive panel, but the warnings come from the memory validator
        // launcher's own checks.
        if (_info == null) return;
        var purple = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7C5CBF")!);
        var warnings = new System.Collections.Generic.List<string>(
            HGMemoryValidatorLauncher.GetLaunchWarnings(_info));

        if (warnings.Count > 0)
        {
            MemValidatorBadge.Visibility = Visibility.Visible;
            MemValidatorWarnPanel.Visibility = Visibility.Visible;
            TxtMemValidatorNote.Text = "このメモリに確認推奨の項目があります。詳細検証ツールで調査することをお勧めします。";
            TxtMemValidatorNote.Foreground = purple;
            TxtMemValidatorWarn.Text = string.Join("\n", warnings);
        }
    }

    /// <summary>
    /// Launches the drive validator for drive C with the snapshot, or an empty SystemInfo when
    /// there is none; LaunchFeedback shows the launching state on the button.
    /// </summary>
    private void BtnDriveValidator_Click(object sender, RoutedEventArgs e)
    {
        LaunchFeedback.ShowLaunching(BtnDriveValidator, () =>
            HGDriveValidatorLauncher.Launch(_info ?? new SystemInfo(), "C"));
    }

    /// <summary>
    /// True only for a trimmed exact, case-sensitive match of one of five labels, e.g. " Caution "
    /// matches but "caution" and "Good" do not.
    /// </summary>
    private static bool IsSmartStatusWarning(string status)
    {
        if (string.IsNullOrWhiteSpace(status))
            return false;

        var normalized = status.Trim();
        return normalized == "Caution"
            || normalized == "Bad"
            || normalized == "注意"
            || normalized == "危険"
            || normalized == "要確認";
    }

    /// <summary>
    /// Memory validator launch, with the same empty-snapshot fallback as the drive validator.
    /// </summary>
    private void BtnMemValidator_Click(object sender, RoutedEventArgs e)
    {
        LaunchFeedback.ShowLaunching(BtnMemValidator, () =>
            HGMemoryValidatorLauncher.Launch(_info ?? new SystemInfo()));
    }

    /// <summary>
    /// CPU validator launch, with the same empty-snapshot fallback.
    /// </summary>
    private void BtnCpuValidator_Click(object sender, RoutedEventArgs e)
    {
        LaunchFeedback.ShowLaunching(BtnCpuValidator, () =>
            HGCpuValidatorLauncher.Launch(_info ?? new SystemInfo()));
    }

    // -------------------------
    // 公式メモリ増設案内
    // -------------------------
    private void BtnMemoryGuide_Click(object sender, RoutedEventArgs e)
    {
        // The guide needs a snapshot; any exception while opening it is shown as a browser
        // failure.
        if (_info == null)
        {
            MessageBox.Show("診断情報がありません。", "CALRIVAN PC Inspector");
            return;
        }
        try
        {
            // Passes PcType.None instead of the profile's PC type, unlike the SSD guide.
            UpgradeGuideHelper.OpenMemoryGuide(_info, _memoryOfficialSpecResult, PcType.None);
        }
        catch
        {
            MessageBox.Show("ブラウザを開けませんでした。", "CALRIVAN PC Inspector");
        }
    }

    // -------------------------
    // メーカー仕様照合（NVMe / メモリ自動検索）
    // -------------------------
    private async void BtnOfficialSpec_Click(object sender, RoutedEventArgs e)
    {
        // Checks storage and memory maker specs together and puts both results into the snapshot;
        // the button stays disabled and relabelled until the lookup ends.
        if (_info == null)
        {
            MessageBox.Show("診断情報がありません。", "CALRIVAN PC Inspector");
            return;
        }

        BtnOfficialSpec.IsEnabled = false;
        var originalContent = (string?)BtnOfficialSpec.Content;
        BtnOfficialSpec.Content = "🌐 確認中...";
        TxtOfficialSpecResult.Visibility = Visibility.Visible;
        TxtOfficialSpecResult.Text = "メーカー公式サイトを確認しています...";

        try
        {
            // Both data files must sit next to the executable; if either is missing, a message is
            // shown and the finally block restores the button.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var dbPath = System.IO.Path.Combine(baseDir, "OfficialSpecManufacturerDB.json");
            var patternsPath = System.IO.Path.Combine(baseDir, "NvmeDetectionPatterns.json");
            if (!System.IO.File.Exists(dbPath) || !System.IO.File.Exists(patternsPath))
            {
                TxtOfficialSpecResult.Text = "データベースファイルが見つかりませんでした。";
                return;
            }

            var service = new OfficialSpecLookupService(dbPath, patternsPath);
            // One lookup returns both results, so clicking the storage button also updates the
            // memory section.
            var (storageResult, memoryResult) = await service.LookupBothForSystemAsync(_info, OfficialSpecFetchOptions.Full);

            _officialSpecResult = storageResult;
            _memoryOfficialSpecResult = memoryResult;

            RenderOfficialSpecResult(_officialSpecResult);
            RenderMemoryOfficialSpecResult(_memoryOfficialSpecResult);
        }
        catch (Exception ex)
        {
            // Any failure is shown as text with the exception message, replacing the "checking"
            // text.
            TxtOfficialSpecResult.Inlines.Clear();
            TxtOfficialSpecResult.Inlines.Add(new Run("取得中にエラーが発生しました：" + ex.Message));
        }
        finally
        {
            BtnOfficialSpec.Content = originalContent;
            BtnOfficialSpec.IsEnabled = true;
        }
    }

    /// <summary>
    /// Shows the storage result text and writes it into the snapshot, so the stored fields match
    /// what is displayed.
    /// </summary>
    private void RenderOfficialSpecResult(OfficialSpecResult result)
    {
        ShowOfficialSpecText(result.ToDisplayText(null), result.SourceUrl, result.SearchTermUsed, result.SearchMethod);

        if (_info != null)
        {
            // When applying the result produced official upgrade advice, the SSD advice line is
            // refreshed from the snapshot's SSD advice.
            OfficialSpecFetchHelper.ApplyNvmeResult(_info, result);
            if (!string.IsNullOrWhiteSpace(_info.OfficialSpecUpgradeAdvice))
                TxtSsdAdvice.Text = _info.SsdUpgradeAdvice;
        }
    }

    /// <summary>
    /// Opens links added by AppendSourceLink in the default browser, shows a message if the shell
    /// launch throws, and always marks the event handled.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
        }
        catch
        {
            MessageBox.Show("ブラウザを開けませんでした。", "CALRIVAN PC Inspector");
        }
        e.Handled = true;
    }

    /// <summary>
    /// Same combined lookup as the storage button, except that the progress and error messages go
    /// to the memory result block.
    /// </summary>
    private async void BtnMemOfficialSpec_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null)
        {
            MessageBox.Show("診断情報がありません。", "CALRIVAN PC Inspector");
            return;
        }

        BtnMemOfficialSpec.IsEnabled = false;
        var originalContent = (string?)BtnMemOfficialSpec.Content;
        BtnMemOfficialSpec.Content = "🌐 確認中...";
        TxtMemOfficialSpecResult.Visibility = Visibility.Visible;
        TxtMemOfficialSpecResult.Text = "メーカー公式サイトを確認しています...";

        try
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var dbPath = System.IO.Path.Combine(baseDir, "OfficialSpecManufacturerDB.json");
            var patternsPath = System.IO.Path.Combine(baseDir, "NvmeDetectionPatterns.json");
            if (!System.IO.File.Exists(dbPath) || !System.IO.File.Exists(patternsPath))
            {
                TxtMemOfficialSpecResult.Text = "データベースファイルが見つかりませんでした。";
                return;
            }

            var service = new OfficialSpecLookupService(dbPath, patternsPath);
            // Both results are stored and rendered here as well, so the storage section updates
            // too.
            var (storageResult, memoryResult) = await service.LookupBothForSystemAsync(_info, OfficialSpecFetchOptions.Full);

            _officialSpecResult = storageResult;
            _memoryOfficialSpecResult = memoryResult;

            RenderOfficialSpecResult(_officialSpecResult);
            RenderMemoryOfficialSpecResult(_memoryOfficialSpecResult);
        }
        catch (Exception ex)
        {
            TxtMemOfficialSpecResult.Inlines.Clear();
            TxtMemOfficialSpecResult.Inlines.Add(new Run("取得中にエラーが発生しました：" + ex.Message));
        }
        finally
        {
            BtnMemOfficialSpec.Content = originalContent;
            BtnMemOfficialSpec.IsEnabled = true;
        }
    }

    /// <summary>
    /// With a snapshot, the result is written into it and the advice, limit rows and buttons are
    /// redrawn from the stored fields; the text view is used only when there is no snapshot.
    /// </summary>
    private void RenderMemoryOfficialSpecResult(MemoryMaxCapacityResult result)
    {
        if (_info != null)
        {
            OfficialSpecFetchHelper.ApplyMemoryResult(_info, result);
            ApplyRamAdviceDisplay();
            ApplyMemoryLimitProvenancePanel();
            ApplyOfficialSpecButtons();
            return;
        }

        // Reached only without a snapshot; shows the result as plain text with search details and
        // a source link.
        ShowMemoryOfficialSpecText(
            result.ToDisplayText(),
            result.SourceUrl,
            result.SearchTermUsed,
            result.SearchMethod);
    }

    /// <summary>
    /// The SSD guide uses the profile's detected PC type, or None without a profile, plus any
    /// storage spec result from a lookup or restore.
    /// </summary>
    private void BtnSsdGuide_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null)
        {
            MessageBox.Show("診断情報がありません。", "CALRIVAN PC Inspector");
            return;
        }
        try
        {
            var pc = _profile?.DetectedPcType ?? PcType.None;
            UpgradeGuideHelper.OpenSsdGuide(_info, pc, _officialSpecResult);
        }
        catch
        {
            MessageBox.Show("ブラウザを開けませんでした。", "CALRIVAN PC Inspector");
        }
    }


    /// <summary>
    /// Opens a new dashboard with the same four objects before closing, so the diagnostic state
    /// moves to it; closing also cancels any running measurement.
    /// </summary>
    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        var dashboard = new DashboardWindow(_info, _profile, _eval, _assessmentContext);
        dashboard.Show();
        Close();
    }
}
