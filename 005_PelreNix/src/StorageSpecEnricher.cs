/*
 * Finishes storage fields after collection: it resolves the user-facing connection, then maps the
 * TBW source label to a stable kind key. The kind reflects SmartTbwSource as it stands at call
 * time, so it is empty unless TBW enrichment set a label beforehand.
 */
namespace PelreNix;

/// <summary>
/// ストレージ連携情報の確定・補完（出典を分離して保持する）。
/// </summary>
public static class StorageSpecEnricher
{
    public const string TbwSourceCatalog = "catalog";

    public const string TbwSourceCapacityEstimate = "capacity_estimate";

    /// <summary>収集済み <see cref="SystemInfo"/> にストレージ補完情報を付与する。</summary>
    public static void Enrich(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        StorageConnectionDisplayResolver.ApplyUserFacingConnection(info);
        ApplyTbwSourceKind(info);
    }

    private static void ApplyTbwSourceKind(SystemInfo info)
    {
        // The catalog label maps to "catalog" and the estimate label to "capacity_estimate";
        // anything else, including an unset label, maps to an empty string.
        info.SmartTbwSourceKind = info.SmartTbwSource switch
        {
            "公称" => TbwSourceCatalog,
            "推定" => TbwSourceCapacityEstimate,
            _ => ""
        };
    }
}
