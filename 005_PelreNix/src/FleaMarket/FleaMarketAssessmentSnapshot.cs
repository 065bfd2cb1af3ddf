using System.Collections.Generic;

namespace PelreNix.FleaMarket;

/// <summary>スキャン画面と OS 別画面で共有するフリマ向け判定文（統一ロジックの出力）</summary>
internal sealed class FleaMarketAssessmentSnapshot
{
    /// <summary>第1候補ヘッドライン（絵文字なし）</summary>
    public string HeadlinePrimary { get; init; } = "";

    /// <summary>第1候補ヘッドラインの色（#RRGGBB）</summary>
    public string HeadlineColor { get; init; } = "#5DCAA5";

    /// <summary>第2ヘッドライン。なければ null</summary>
    public string? HeadlineSecondary { get; init; }

    /// <summary>フリマ向けサマリーへの追記</summary>
    public IReadOnlyList<string> ActionRequiredNotes { get; init; } = [];

    /// <summary>説明ログのフリマ向け判定</summary>
    public IReadOnlyList<string> AdvisoryNotes { get; init; } = [];
}
