/*
 * Carries the text a listing card shows as plain strings and flags, plus the outcome of saving the
 * card images and the text file; neither class formats or draws anything itself.
 */
using System;
using System.Collections.Generic;

namespace PelreNix.FleaMarket;

/// <summary>
/// フリマ用カードの描画モデル。プレーンテキスト正（UI・語彙はここまで）。
/// </summary>
internal sealed class FleaMarketListingModel
{
    public DateTimeOffset DiagnosedAt { get; set; }
    public bool BlockExport { get; set; }
    public string? BlockReason { get; set; }

    public string HeadlinePrimary { get; set; } = "";
    public string? HeadlineSecondary { get; set; }
    /// <summary>
    /// Held as a hex color string rather than a WPF color value.
    /// </summary>
    public string HeadlineColor { get; set; } = "#5DCAA5";

    /// <summary>
    /// Starts as an empty array, so code reading a card with no action notes needs no null check;
    /// the same holds for AdvisoryNotes.
    /// </summary>
    public IReadOnlyList<string> ActionRequiredNotes { get; set; } = Array.Empty<string>();

    public string? CpuLine { get; set; }
    public string? CpuMetaLine { get; set; }
    public string? GpuMemoryLine { get; set; }
    public string? OsLicenseLine { get; set; }
    public string? OnboardMemoryNote { get; set; }

    public string? OsPreviewWarning { get; set; }

    public string? StorageCapacityLine { get; set; }
    public string? StorageFreeLine { get; set; }
    public string? StorageWearLine { get; set; }
    public string? StorageWarningLine { get; set; }

    public string? StorageUsageLine { get; set; }
    public string? StoragePowerCycleLine { get; set; }

    public bool ShowStoragePowerCycleNote { get; set; }

    public bool ShowBatteryBlock { get; set; }
    public string? BatteryLine1 { get; set; }
    public string? BatteryLine2 { get; set; }
    public string? BatteryLine3 { get; set; }

    public string? MemoryLine { get; set; }
    public string? StorageOsCapacityLine { get; set; }

    public IReadOnlyList<string> AdvisoryNotes { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Has default footer text, so a model whose footer is never set still carries a footer line.
    /// </summary>
    public string FooterLine { get; set; } = "※PCから取得できた情報をもとにした診断結果です";
}

/// <summary>
/// フリマ用カードの保存パック生成結果（画像 + テキスト）。
/// 失敗の場合は ErrorMessage を設定。
/// </summary>
public sealed class FleaMarketListingPackResult
{
    /// <summary>
    /// Properties are init-only, so a result is fixed once built; ImagePathSecondary stays null
    /// unless a second image path is given.
    /// </summary>
    public bool IsSuccess { get; init; }
    public string? ImagePath { get; init; }

    public string? ImagePathSecondary { get; init; }

    public string? TextPath { get; init; }
    public string? ErrorMessage { get; init; }
}
