/*
 * Sets the labels and values for the CPU clock rows. The official base-clock row appears only when
 * the PC reported no usable clock of its own. The official boost is formatted from a stored MHz
 * value, or taken from the stored hint text when no MHz value exists.
 */
using PelreNix.Assessment;

namespace PelreNix;

/// <summary>CPU 詳細のベースクロック／公式ブーストの表示方針。</summary>
internal static class CpuClockDisplayHelper
{
	public const string LabelBaseClock = "ベースクロック";

	public const string LabelOfficialBoost = "公式最大ブースト";

	/// <summary>PC から取得できたベースクロックがあるか。</summary>
	public static bool HasPcReportedBaseClock(SystemInfo info)
		=> !CategoryEvaluationStateResolver.IsUnavailable(info.CpuClock);

	public static string FormatOfficialBoostValue(SystemInfo info)
	{
		int mhz = info.CpuOfficialBoostClockMhz;
		if (mhz > 0)
		{
			// For example, 5400 MHz becomes "5.40 GHz" followed by a nominal-reference note.
			double ghz = mhz / 1000.0;
			return $"{ghz:F2} GHz（参考・公称）";
		}

		return info.CpuBoostClockHint!;
	}

	/// <summary>ベースクロック行を表示するか（OS から取れない場合は常に表示）。</summary>
	public static bool ShouldShowOfficialBaseClock(SystemInfo info)
		=> !HasPcReportedBaseClock(info);
}
