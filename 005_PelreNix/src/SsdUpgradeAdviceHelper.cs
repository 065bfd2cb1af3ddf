/*
 * Builds Japanese text for the SSD's connection note and for advice on buying a replacement drive,
 * branching on the bus detail string. Purchase lines are appended to the caller's list, and a form
 * factor parsed from the model narrows the advice.
 */
namespace PelreNix;

internal static class SsdUpgradeAdviceHelper
{
    internal static string FormatWmiConnectionNote(string busTypeDetail, string iface)
    {
        // WMI reporting IDE for a drive identified as SATA gets one fixed wording; any other pair
        // shows the detail with the WMI value in parentheses.
        if (string.Equals(iface, "IDE", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(busTypeDetail, "SATA", StringComparison.OrdinalIgnoreCase))
        {
            return "SATA（WMI報告: IDE ※SATAコントローラの互換表記）";
        }

        return $"{busTypeDetail}（WMI報告: {iface}）";
    }

    internal static void AppendPurchaseSpecLines(List<string> parts, string busTypeDetail, string? model)
    {
        // Null when the model gives no M.2 form factor; the NVMe branch then suggests 2280, and
        // the SATA branch lists general candidates.
        var m2 = SsdFormFactorHelper.TryParseM2FormFactorFromModel(model);

        // The branch tests use exact, case-sensitive comparison, unlike the case-insensitive test
        // in the connection note.
        if (busTypeDetail == "NVMe")
        {
            parts.Add("【換装・増設する場合の購入スペック】");
            parts.Add(m2 is not null
                ? $"  形状: {m2}"
                : "  形状: M.2 2280（最も一般的）");
            parts.Add("  接続: NVMe（PCIe）");
            parts.Add("  キー: M key");
            parts.Add("  現在のSSDと同等以上の容量を推奨");
            parts.Add("  Gen3 / Gen4 のどちらも使用可能な場合が多いです");
            return;
        }

        if (busTypeDetail == "SATA")
        {
            parts.Add("【換装・増設する場合の購入スペック】");

            if (m2 is not null)
            {
                parts.Add($"  形状: {m2} SATA");
                parts.Add("  接続: SATA III（6Gbps）");
                parts.Add("  現在のSSDと同等以上の容量を推奨");
                // Removing the "M.2 " prefix leaves the length code, so a value such as "M.2 2242"
                // prints as 2242.
                if (int.TryParse(m2.Replace("M.2 ", ""), out var m2Length) && m2Length < 2280)
                    parts.Add($"  ※ {m2.Replace("M.2 ", "")} は 2280 より短いため、2280 SSD は物理的に収まりません。");
                parts.Add("  ※ SATA接続のため NVMe SSD は使用できません。");
                return;
            }

            parts.Add("  形状: 2.5インチ SATA または M.2 2280 SATA（一般的な候補）");
            parts.Add("  接続: SATA III（6Gbps）");
            parts.Add("  現在のSSDと同等以上の容量を推奨");
            parts.Add("  ※ M.2 の場合は 2242 / 2280 等、マザーボード仕様を要確認");
            parts.Add("  NVMe対応スロットがあればNVMe SSDへの換装も検討できます");
            return;
        }

        if (busTypeDetail == "ATA/IDE")
        {
            parts.Add("【換装する場合】");
            parts.Add("  このPCのSSDはeMMCまたはIDE互換モードで接続されています。");
            parts.Add("  M.2スロットがある場合はNVMe SSDへの換装を検討してください。");
            parts.Add("  マザーボードの仕様を確認することを推奨します。");
            return;
        }

        // An unrecognized bus detail gets only a short notice, without the purchase heading.
        parts.Add("接続方式の詳細が取得できませんでした。");
        parts.Add("マザーボードの仕様を確認してください。");
    }
}
