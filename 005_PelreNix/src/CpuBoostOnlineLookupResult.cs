/*
 * Carries the clock, TDP, launch and memory values matched from a vendor site, with helpers that
 * turn them into MHz and a hint string.
 */
using System;
using System.Net.Http;
using HtmlAgilityPack;

namespace PelreNix
{
    /// <summary>メーカー公式サイトからクロック・TDP・発売日を照合した結果。</summary>
    public sealed class CpuBoostOnlineLookupResult
    {
        public double MaxBoostGhz { get; init; }
        public double BaseClockGhz { get; init; }
        public string ModelCode { get; init; } = "";
        public string Vendor { get; init; } = "";
        public string SourceUrl { get; init; } = "";
        /// <summary>online_amd / online_intel / online_amd_search / online_intel_search</summary>
        public string SourceKind { get; init; } = "";
        public int DefaultTdpW { get; init; }
        public int CTdpMinW { get; init; }
        public int CTdpMaxW { get; init; }
        public string LaunchDisplay { get; init; }
        public int MaxMemoryGb { get; init; }

        public string DisplayHint
        {
            get
            {
                // The two search kinds and any other kind get the generic 公式照合 label, and every
                // online hint asks for verification on the machine.
                var src = SourceKind switch
                {
                    "online_amd" => CpuBoostDisplayHelper.SourceAmdOfficial,
                    "online_intel" => CpuBoostDisplayHelper.SourceIntelArk,
                    _ => "公式照合"
                };
                return CpuBoostDisplayHelper.FormatHint(MaxBoostGhz, ModelCode, src, requiresVerification: true);
            }
        }

        public int MaxBoostMhz => (int)Math.Round(MaxBoostGhz * 1000, MidpointRounding.AwayFromZero);
        /// <summary>
        /// A base clock of 0 or less gives 0 MHz; otherwise rounding matches MaxBoostMhz, e.g. 2.1
        /// GHz gives 2100.
        /// </summary>
        public int BaseClockMhz => BaseClockGhz > 0
            ? (int)Math.Round(BaseClockGhz * 1000, MidpointRounding.AwayFromZero)
            : 0;
    }
}
