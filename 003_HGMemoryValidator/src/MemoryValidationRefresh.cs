/*
 * Re-runs the pre-diagnosis when a companion handoff carries a slot inventory, and also reports
 * whether the installed memory has changed since that inventory was taken.
 */
using System.Threading.Tasks;
using CALRIVAN.MemoryDiagnostics;

namespace HG_Memory_Validator
{
    internal static class MemoryValidationRefresh
    {
        internal static async Task<(MemoryPreDiag PreDiag, string? InventoryChangeLine)> RefreshForValidationAsync(
            MemoryValidator validator,
            MemoryPreDiag currentPreDiag,
            string? inspectorMemType,
            MemoryHandoffPayload? handoff)
        {
            // Without a usable handoff (none, schema below 2, or no slots), the current
            // pre-diagnosis is returned unchanged.
            if (handoff == null || handoff.SchemaVersion < 2 || handoff.Inventory.Slots.Count == 0)
                return (currentPreDiag, null);

            var current = await Task.Run(MemoryInventoryCollector.Collect).ConfigureAwait(false);
            var diff = MemoryInventoryDiff.Compare(handoff.Inventory, current);
            // The pre-diagnosis is re-run even when no change was found; only the summary line
            // depends on the diff.
            var refreshed = await Task.Run(() => validator.RunPreDiag(inspectorMemType)).ConfigureAwait(false);
            return (refreshed, diff.HasChanges ? diff.SummaryLine : null);
        }
    }
}
