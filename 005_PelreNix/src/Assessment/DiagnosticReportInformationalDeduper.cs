/*
 * Drops informational rule-pack rows whose topic already appears as a hardware-detail row,
 * deciding by code alone. It collects the hardware rows' non-blank codes, then removes
 * power-cycle, SSD-temperature and total-written informational codes only when the matching
 * hardware code is present. Neither input list is modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>
/// <c>total_written</c> を <c>hardware-detail</c> に ID 正規化で表示する前提で、
/// informational ルールパック行の表示のみ抑止する（<c>calc_evidence</c> は変更しない）。
/// </summary>
internal static class DiagnosticReportInformationalDeduper
{
    public static IReadOnlyList<DiagnosticReportItem> Filter(
        IReadOnlyList<DiagnosticReportItem> informationalItems,
        IReadOnlyList<DiagnosticHardwareDetailItem> hardwareItems)
    {
        // An empty input is returned as the same instance. Any other input produces a new list.
        if (informationalItems.Count == 0)
            return informationalItems;

        var hardwareCodes = hardwareItems
            .Select(i => i.Code)
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .ToHashSet(StringComparer.Ordinal);

        bool hasPowerCycles = hardwareCodes.Contains("hardware.ssd.power_cycles");
        bool hasSsdTemp = hardwareCodes.Contains("hardware.ssd.temperature");
        bool hasTotalWritten = hardwareCodes.Contains("hardware.ssd.total_written");

        var filtered = new List<DiagnosticReportItem>(informationalItems.Count);
        foreach (DiagnosticReportItem item in informationalItems)
        {
            if (ShouldSuppress(item.Code, hasPowerCycles, hasSsdTemp, hasTotalWritten))
                continue;

            filtered.Add(item);
        }

        return filtered;
    }

    private static bool ShouldSuppress(
        string code,
        bool hasPowerCycles,
        bool hasSsdTemp,
        bool hasTotalWritten)
    {
        // Power-cycle and temperature codes need an exact match. The two total_written families
        // match by ordinal prefix, so any code starting "rulepack.total_written." is removed when
        // hardware.ssd.total_written is present.
        if (hasPowerCycles
            && code == "smart.power_cycles.reference")
        {
            return true;
        }

        if (hasSsdTemp)
        {
            if (code == "smart.temp.warm" || code == "smart.temp.smart_warn")
                return true;
        }

        if (hasTotalWritten)
        {
            if (code.StartsWith("rulepack.total_written.", StringComparison.Ordinal)
                || code.StartsWith("rulepack.total_written_mixed.", StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}
