/*
 * Reads the machine's Windows licensing state through WMI and, when that state allows it, replaces
 * the installed product key with the original key reported by the licensing service by running
 * slmgr.vbs four times. GetCurrentStatus fills a LicenseStatus from three queries. ExecuteRepair
 * then works only from the status it is given and does not query again, so its OemKeyFull must
 * already be filled. Every slmgr call goes through RunSlmgr, which turns the script's output or
 * exit code into a message and a pass/fail flag.
 */
using System.Diagnostics;
using System.Management;
using System.Text.RegularExpressions;

namespace HG_License_Repair;

public class LicenseRepairEngine
{
    // ----------------------------------------------------------------
    // ライセンス状態取得
    // ----------------------------------------------------------------
    public LicenseStatus GetCurrentStatus()
    {
        // Starts from a fresh LicenseStatus, so any field that no query reaches keeps whatever
        // default the LicenseStatus type gives it.
        var status = new LicenseStatus();

        // A failure in any WMI query stops the remaining queries, and the empty catch lets the
        // partly filled status be returned instead of throwing.
        try
        {
            // WMIでライセンス情報取得
            var searcher = new ManagementObjectSearcher(
                "SELECT LicenseStatus, Description, PartialProductKey " +
                "FROM SoftwareLicensingProduct " +
                "WHERE ApplicationId = '55c92734-d682-4d71-983e-d6ec3f16059f' " +
                "AND PartialProductKey IS NOT NULL");

            foreach (ManagementObject obj in searcher.Get())
            {
                var ls = obj["LicenseStatus"];
                // A missing LicenseStatus value leaves ActivationStatus untouched. Codes 0 to 5
                // map to fixed labels, and any other code, say 7, yields 不明(7).
                if (ls != null)
                {
                    var code = Convert.ToUInt32(ls);
                    status.ActivationStatus = code switch
                    {
                        0 => "未認証",
                        1 => "認証済み",
                        2 => "猶予期間（初期）",
                        3 => "猶予期間（OOT）",
                        4 => "猶予期間（非正規）",
                        5 => "通知モード",
                        _ => $"不明({code})"
                    };
                }

                // Descriptionからチャンネル情報を抽出
                var desc = obj["Description"]?.ToString() ?? "";
                // Description is never null here because a missing value becomes an empty string,
                // which ExtractChannel reports as 未取得.
                status.Channel = ExtractChannel(desc);

                // パーシャルキー
                var pk = obj["PartialProductKey"]?.ToString();
                if (!string.IsNullOrEmpty(pk))
                    status.PartialKey = pk;

                break; // 最初の1件のみ
            }

            // エディション取得
            var osSearcher = new ManagementObjectSearcher(
                "SELECT Caption FROM Win32_OperatingSystem");
            foreach (ManagementObject obj in osSearcher.Get())
            {
                // Only the first operating-system row is read, and a null Caption becomes 未取得.
                status.Edition = obj["Caption"]?.ToString() ?? "未取得";
                break;
            }

            // OEMキー取得
            var oemSearcher = new ManagementObjectSearcher(
                "SELECT OA3xOriginalProductKey FROM SoftwareLicensingService");
            foreach (ManagementObject obj in oemSearcher.Get())
            {
                var key = obj["OA3xOriginalProductKey"]?.ToString();
                // Keys shorter than five characters are ignored so that the Substring below cannot
                // start at a negative index; HasOemKey then keeps its default.
                if (!string.IsNullOrEmpty(key) && key.Length >= 5)
                {
                    status.HasOemKey = true;
                    // The full key is kept for the install step and for the window's show-key
                    // toggle. The partial form keeps only the last five characters, so for a
                    // 29-character key it is Substring(24).
                    status.OemKeyFull = key;
                    // 末尾5文字を部分表示用に
                    status.OemKeyPartial = "XXXXX-XXXXX-XXXXX-XXXXX-" +
                        key.Substring(key.Length - 5);
                }
                break;
            }
        }
        catch { }

        return status;
    }

    // ----------------------------------------------------------------
    // 修復実行
    // ----------------------------------------------------------------
    public List<RepairStep> ExecuteRepair(
        LicenseStatus status,
        Action<RepairStep>? onStepComplete = null)
    {
        // Steps are collected in run order and are also passed one at a time to onStepComplete, so
        // a caller can show progress before the list is returned.
        var steps = new List<RepairStep>();

        // When the status rules out repair, no command runs and the list holds a single step
        // numbered 0 that carries the status description.
        if (!status.CanRepair)
        {
            steps.Add(new RepairStep
            {
                StepNumber    = 0,
                Title         = "修復不可",
                Description   = "OEMキーが見つからないか、KMS認証ではありません。",
                Success       = false,
                ResultMessage = status.StatusDescription
            });
            return steps;
        }

        // ステップ1: 現在のKMSキー削除
        var step1 = new RepairStep
        {
            StepNumber  = 1,
            Title       = "現在のライセンスキーを削除",
            Description = "KMSで使用されているプロダクトキーを削除します",
            Command     = "slmgr /upk"
        };
        // Each step runs whether or not the previous one succeeded. Its result is stored, added to
        // the list and reported before the next command starts.
        step1.Success = RunSlmgr("/upk", out var out1);
        step1.ResultMessage = out1;
        steps.Add(step1);
        onStepComplete?.Invoke(step1);

        // ステップ2: レジストリのキー情報をクリア
        var step2 = new RepairStep
        {
            StepNumber  = 2,
            Title       = "レジストリからキー情報を消去",
            Description = "レジストリに残っているキー情報をクリアします",
            Command     = "slmgr /cpky"
        };
        step2.Success = RunSlmgr("/cpky", out var out2);
        step2.ResultMessage = out2;
        steps.Add(step2);
        onStepComplete?.Invoke(step2);

        // ステップ3: OEMキーインストール
        var step3 = new RepairStep
        {
            StepNumber  = 3,
            Title       = "OEMキーをインストール",
            Description = $"BIOSに埋め込まれている正規OEMキーをインストールします",
            Command     = $"slmgr /ipk XXXXX-XXXXX-XXXXX-XXXXX-{status.OemKeyFull[^5..]}"
        };
        // The recorded Command shows only the last five characters of the key, while the real call
        // below passes the full key.
        string out3;
        // The key is placed on the command line only after it matches the key pattern. Otherwise
        // the step fails without running slmgr.
        if (IsValidProductKey(status.OemKeyFull))
        {
            step3.Success = RunSlmgr($"/ipk {status.OemKeyFull}", out out3);
        }
        else
        {
            step3.Success = false;
            out3 = "プロダクトキーの形式が不正です";
        }
        step3.ResultMessage = out3;
        steps.Add(step3);
        onStepComplete?.Invoke(step3);

        // ステップ4: オンライン認証
        var step4 = new RepairStep
        {
            StepNumber  = 4,
            Title       = "Windowsをオンライン認証",
            Description = "Microsoftサーバーに接続してライセンスを認証します",
            Command     = "slmgr /ato"
        };
        // Online activation runs even if the key install failed, and its result counts toward the
        // window's all-steps-succeeded check.
        step4.Success = RunSlmgr("/ato", out var out4);
        step4.ResultMessage = out4;
        steps.Add(step4);
        onStepComplete?.Invoke(step4);

        return steps;
    }

    /// <summary>
    /// Accepts exactly five groups of five ASCII letters or digits joined by hyphens, 29 characters
    /// in all. Null or any other shape returns false.
    /// </summary>
    private static bool IsValidProductKey(string? key) =>
        key != null && Regex.IsMatch(key, "^[A-Za-z0-9]{5}(-[A-Za-z0-9]{5}){4}$");

    /// <summary>
    /// Runs slmgr.vbs under cscript in //B batch mode and returns true only for exit code 0. The
    /// message comes from trimmed stdout, then from trimmed stderr, and otherwise from a success or
    /// exit-code text.
    /// </summary>
    private bool RunSlmgr(string args, out string output)
    {
        try
        {
            using var proc = Process.Start(new ProcessStartInfo
            {
                FileName               = "cscript.exe",
                Arguments              = $"//NoLogo //B C:\\Windows\\System32\\slmgr.vbs {args}",
                UseShellExecute        = false,
                RedirectStandardOutput = true,
                RedirectStandardError  = true,
                CreateNoWindow         = true,
                StandardOutputEncoding = System.Text.Encoding.GetEncoding(932) // Shift-JIS
            });

            // Process.Start can return null, and that case is reported as a start failure rather
            // than as an exception.
            if (proc == null) { output = "プロセスの開始に失敗しました"; return false; }

            var stdout = proc.StandardOutput.ReadToEnd();
            var stderr = proc.StandardError.ReadToEnd();
            // Both streams are read to the end before the wait, and the wait itself is capped at
            // 30 seconds.
            proc.WaitForExit(30000);

            // Example: with blank stdout and stderr and exit code 3, the message is 終了コード: 3 and
            // the result is false.
            output = !string.IsNullOrWhiteSpace(stdout)
                ? stdout.Trim()
                : !string.IsNullOrWhiteSpace(stderr)
                    ? stderr.Trim()
                    : proc.ExitCode == 0 ? "成功" : $"終了コード: {proc.ExitCode}";

            return proc.ExitCode == 0;
        }
        catch (Exception ex)
        {
            // Any exception raised while starting or reading the process becomes an 実行エラー message
            // and a false result.
            output = $"実行エラー: {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Maps the WMI description to a channel name by substring match. Longer names are tested first
    /// because VOLUME_KMS is contained in VOLUME_KMSCLIENT, and OEM is contained in each OEM_
    /// variant.
    /// </summary>
    private string ExtractChannel(string desc)
    {
        if (string.IsNullOrEmpty(desc)) return "未取得";
        if (desc.Contains("VOLUME_KMSCLIENT"))   return "VOLUME_KMSCLIENT";
        if (desc.Contains("VOLUME_KMS"))          return "VOLUME_KMS";
        if (desc.Contains("VOLUME_MAK"))          return "VOLUME_MAK";
        if (desc.Contains("OEM_DM"))              return "OEM_DM";
        if (desc.Contains("OEM_SLP"))             return "OEM_SLP";
        if (desc.Contains("OEM_COA"))             return "OEM_COA";
        if (desc.Contains("OEM"))                 return "OEM";
        if (desc.Contains("RETAIL"))              return "RETAIL";
        // When no known channel is found, the description itself is returned, cut to 50
        // characters, so an 80-character text yields its first 50.
        return desc.Length <= 50 ? desc : desc.Substring(0, 50);
    }
}
