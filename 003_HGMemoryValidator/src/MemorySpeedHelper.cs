/*
 * Turns the firmware-reported memory speeds into display text, a short advisory note, a
 * theoretical bandwidth figure and a check for onboard LPDDR channel-split layouts. A configured
 * speed, when present, is preferred over the rated speed throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HG_Memory_Validator
{
    internal static class MemorySpeedHelper
    {
        /// <summary>
        /// Both speeds must be stored before the display text is built, because the formatter reads
        /// them from the slot. A uint above int.MaxValue turns negative and then fails every "&gt;
        /// 0" test.
        /// </summary>
        internal static void ApplyWmiSpeeds(MemorySlotInfo slot, uint configuredMtPerSec, uint ratedMtPerSec)
        {
            slot.ConfiguredSpeedMts = (int)configuredMtPerSec;
            slot.RatedSpeedMts = (int)ratedMtPerSec;
            slot.Speed = FormatSlotSpeedDisplay(slot);
        }

        /// <summary>
        /// Returns "不明" when neither speed is positive. Two different positive speeds are both
        /// shown, for example configured 6400 and rated 7467. Otherwise the configured speed is
        /// shown if present, else the rated speed.
        /// </summary>
        internal static string FormatSlotSpeedDisplay(MemorySlotInfo slot)
        {
            int cfg = slot.ConfiguredSpeedMts;
            int rated = slot.RatedSpeedMts;
            if (slot.OperationalSpeedMts <= 0) return "不明";
            if (cfg > 0 && rated > 0 && cfg != rated)
                return $"動作 {cfg} MT/s（ConfiguredClockSpeed）／定格報告 {rated} MT/s（Speed）";
            if (cfg > 0) return $"{cfg} MT/s（ConfiguredClockSpeed）";
            return $"{rated} MT/s（Speed／定格報告）";
        }

        /// <summary>
        /// Returns null unless at least one slot reports two different positive speeds.
        /// </summary>
        internal static string? BuildSpeedInterpretationNote(IReadOnlyList<MemorySlotInfo> slots)
        {
            if (!slots.Any(s => s.ConfiguredSpeedMts > 0 && s.RatedSpeedMts > 0
                && s.ConfiguredSpeedMts != s.RatedSpeedMts))
                return null;
            return "オンボード LPDDR では、SMBIOS の Speed（定格転送レート）と ConfiguredClockSpeed（動作設定）が別々に報告されることがあります。照合・帯域の参考計算では ConfiguredClockSpeed を優先しています。";
        }

        /// <summary>
        /// Uses 8 bytes per transfer, so 3200 MT/s gives 25.6 GB/s; zero or negative speeds give 0.
        /// </summary>
        internal static double TheoryBandwidthGBs(string memType, int operationalMtPerSec)
        {
            if (operationalMtPerSec <= 0) return 0;
            double bytesPerTransfer = 8;
            return operationalMtPerSec * bytesPerTransfer / 1000.0;
        }

        internal static bool IsControllerChannelSplitSlot(MemorySlotInfo slot)
        {
            if (!slot.MemoryType.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase)) return false;
            return slot.Slot.Contains("Controller", StringComparison.OrdinalIgnoreCase)
                && slot.Slot.Contains("Channel", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Needs at least two slots, and every one of them must be an LPDDR Controller/Channel
        /// slot.
        /// </summary>
        internal static bool IsOnboardChannelSplitLayout(IReadOnlyList<MemorySlotInfo> slots)
        {
            if (slots.Count < 2) return false;
            return slots.All(IsControllerChannelSplitSlot);
        }
    }
}
