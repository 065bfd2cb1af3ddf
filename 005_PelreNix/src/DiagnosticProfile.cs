/*
 * Turns a chosen diagnostic mode into a profile of run settings, and supplies the Japanese name,
 * icon and description shown for it. DiagnosticProfileBuilder.Build fills in the switches that
 * depend on the mode: benchmark level, full scan and review report. ApplyAutoDetection is a
 * separate step that needs a SystemInfo. It stores the detected PC type and then passes that type
 * to the rule-pack selection. DiagnosticProfile itself holds only data and display strings derived
 * from it.
 */
using System.Collections.Generic;

namespace PelreNix
{
    /// <summary>
    /// Settings object that is later handed to the exporters. Build sets only Mode, BenchLevel,
    /// FullScan and GenerateReviewReport. DetectedPcType keeps its default value until
    /// ApplyAutoDetection runs.
    /// </summary>
    public class DiagnosticProfile
    {
        public DiagnosticMode       Mode                { get; set; }
        public PcType               DetectedPcType      { get; set; }
        public BenchmarkLevel       BenchLevel          { get; set; } = BenchmarkLevel.Standard;
        public bool                 GenerateReviewReport { get; set; }
        public bool                 FullScan           { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is never null, and Build does not fill it.
        /// </summary>
        public List<string>          EnabledPacks        { get; set; } = new();
        public AppSettings          Settings            { get; set; }

        // Custom mode options
        public int  CustomSsdSizeMiB  { get; set; } = 1024;
        /// <summary>
        /// Build never changes these options, so every profile carries 1024 MiB, 3 runs, 512 MiB
        /// and no real write, whatever its mode, until a caller overrides them.
        /// </summary>
        public int  CustomSsdRuns     { get; set; } = 3;
        public int  CustomRamSizeMiB  { get; set; } = 512;
        public bool CustomIncludeRealWrite { get; set; }

        // Display helpers
        public string ModeName => Mode switch
        {
            DiagnosticMode.Auto     => "おまかせ診断",
            DiagnosticMode.Quick    => "かんたん診断",
            DiagnosticMode.Standard => "標準診断",
            DiagnosticMode.Detailed => "詳細診断",
            DiagnosticMode.Review   => "レビュー診断",
            DiagnosticMode.Custom   => "カスタム診断",
            _                       => "診断"
        };

        public string ModeIcon => Mode switch
        {
            DiagnosticMode.Auto     => "🔍",
            DiagnosticMode.Quick    => "⚡",
            DiagnosticMode.Standard => "🔎",
            DiagnosticMode.Detailed => "🧪",
            DiagnosticMode.Review   => "📹",
            DiagnosticMode.Custom   => "🛠",
            _                       => "🔍"
        };

        public string ModeDescription => Mode switch
        {
            DiagnosticMode.Auto     => "PCの種類を自動判定して最適な診断を実行します",
            DiagnosticMode.Quick    => "ベンチマークなしで素早く診断します",
            DiagnosticMode.Standard => "標準的な診断を実行します",
            DiagnosticMode.Detailed => "全項目を最大精度で検査します",
            DiagnosticMode.Review   => "レビュー向けに詳細データを取得します",
            DiagnosticMode.Custom   => "ベンチマークの設定を自由にカスタマイズできます",
            _                       => ""
        };

        /// <summary>
        /// Lists every set flag in a fixed order, joined with a Japanese middle dot. For example,
        /// Laptop|Gaming gives ノートPC・ゲーミングPC. When none of the six flags is set, the text falls
        /// back to 一般PC.
        /// </summary>
        public string PcTypeDisplay
        {
            get
            {
                var parts = new List<string>();
                if (DetectedPcType.HasFlag(PcType.MiniPc))  parts.Add("ミニPC");
                if (DetectedPcType.HasFlag(PcType.Laptop))  parts.Add("ノートPC");
                if (DetectedPcType.HasFlag(PcType.Gaming))  parts.Add("ゲーミングPC");
                if (DetectedPcType.HasFlag(PcType.Desktop)) parts.Add("デスクトップPC");
                if (DetectedPcType.HasFlag(PcType.Business))parts.Add("ビジネスPC");
                if (DetectedPcType.HasFlag(PcType.UsedPc))  parts.Add("中古PC");
                return parts.Count > 0 ? string.Join("・", parts) : "一般PC";
            }
        }
    }

    /// <summary>モードから診断プロファイルを生成するヘルパー</summary>
    public static class DiagnosticProfileBuilder
    {
        public static DiagnosticProfile Build(DiagnosticMode mode)
        {
            var profile = new DiagnosticProfile { Mode = mode };

            // Each case sets all three mode-dependent switches, so a profile from Build has no
            // leftover values. Custom is the only mode that uses BenchmarkLevel.Custom.
            switch (mode)
            {
                case DiagnosticMode.Quick:
                    profile.BenchLevel   = BenchmarkLevel.Skip;
                    profile.FullScan     = false;
                    profile.GenerateReviewReport = false;
                    break;

                case DiagnosticMode.Standard:
                    profile.BenchLevel   = BenchmarkLevel.Standard;
                    profile.FullScan     = false;
                    profile.GenerateReviewReport = false;
                    break;

                case DiagnosticMode.Detailed:
                    profile.BenchLevel   = BenchmarkLevel.Full;
                    profile.FullScan     = true;
                    profile.GenerateReviewReport = false;
                    break;

                case DiagnosticMode.Review:
                    // Expected（SmartSummaryPanel）と初回ビルドを揃え、診断完了後 SMART 差し替えで
                    // リンク番号がずれないよう、レビュー系でもフル精度の SSD 計測を使う。
                    profile.BenchLevel   = BenchmarkLevel.Full;
                    profile.FullScan     = true;
                    profile.GenerateReviewReport = true;
                    break;

                case DiagnosticMode.Custom:
                    profile.BenchLevel   = BenchmarkLevel.Custom;
                    profile.FullScan     = true;
                    profile.GenerateReviewReport = false;
                    break;

                // Auto, and any mode value not listed above, gets the same settings as Standard.
                default: // Auto
                    profile.BenchLevel   = BenchmarkLevel.Standard;
                    profile.FullScan     = false;
                    profile.GenerateReviewReport = false;
                    break;
            }

            return profile;
        }

        /// <summary>SystemInfo から PC 種類を自動判定してプロファイルを更新する</summary>
        public static void ApplyAutoDetection(DiagnosticProfile profile, SystemInfo info)
        {
            // The type is computed and stored on the profile first. The pack selection then
            // receives both the profile and that type.
            profile.DetectedPcType = PcTypeClassifier.DetectPcType(info);
            RulePackSelectionPolicy.ApplyEnabledPacks(profile, profile.DetectedPcType);
        }
    }
}
