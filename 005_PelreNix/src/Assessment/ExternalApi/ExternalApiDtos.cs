using System.Text.Json.Serialization;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// 外部 API のスキーマ版。本体表示フォーマット版（UI 上の表記用）とは別の概念である。
/// </summary>
public static class ExternalApiSchemaVersion
{
    /// <summary>現行版。</summary>
    public const int Current = 1;
}

/// <summary>外部 API の値送出可否宣言。</summary>
public enum ExternalApiValueHandling
{
    /// <summary>既定で送信を許可する値。</summary>
    Include,

    /// <summary>利用可能でも送信しない値。</summary>
    Exclude,

    /// <summary>取得不能、利用不能、評価不能、範囲外の場合は送信しない値。</summary>
    FailClosed,
}
