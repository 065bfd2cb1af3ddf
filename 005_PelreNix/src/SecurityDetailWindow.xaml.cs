/*
 * Shows the security state held in one SystemInfo as four status cards, a header badge and a
 * summary note, and reveals repair panels when that data flags proxy, hosts, dangerous auto-start
 * or leftover auto-start problems. ApplyInfo draws everything and calls ApplyRepairPanels; it runs
 * once from the constructor and again from RefreshAfterRepair. Each repair handler asks for
 * confirmation, changes registry values or files, collapses its own panel, then RefreshAfterRepair
 * collects a new SystemInfo into _info and redraws. The back buttons hand the current _info, with
 * the other three constructor values, to a new DashboardWindow and close this window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using PelreNix.Assessment;

namespace PelreNix
{
    public partial class SecurityDetailWindow : Window
    {
        /// <summary>
        /// _info is the only field replaced after construction; the other three stay as passed in
        /// and go back to the dashboard unchanged.
        /// </summary>
        private SystemInfo _info;
        private DiagnosticProfile _profile;
        private RulePackEvaluation _eval;
        private ScanAssessmentContext? _assessmentContext;

        /// <summary>
        /// Every parameter is optional; when info is null, ApplyInfo returns at once and the cards,
        /// badge and note stay empty.
        /// </summary>
        public SecurityDetailWindow(
            SystemInfo? info = null,
            DiagnosticProfile? profile = null,
            RulePackEvaluation? eval = null,
            ScanAssessmentContext? assessmentContext = null)
        {
            // Must run before ApplyInfo, which writes to the XAML elements this call creates.
            InitializeComponent();
            _info             = info!;
            _profile          = profile!;
            _eval             = eval!;
            _assessmentContext = assessmentContext;
            ApplyInfo();
        }

        // ── 表示更新（初回＋修復後に呼ぶ共通処理）──────────────────
        private void ApplyInfo()
        {
            // Also guards the refresh path, so a null result from a rescan leaves the previous
            // display in place.
            if (_info == null) return;

            TxtDefenderCard.Text  = _info.DefenderStatus;
            TxtRealtimeCard.Text  = _info.DefenderRealtime;
            TxtSecureBootCard.Text = _info.SecureBoot;
            TxtTpmCard.Text       = _info.TpmVersion;

            // The "orange" brush marks the expected value. Defender and real-time states other
            // than "有効" turn yellow as warnings, while secure boot and TPM fall back to neutral
            // gray. All tests are exact string matches, e.g. TPM "2.0" is orange but "1.2" is
            // gray.
            var orange = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DCAA5"));
            var yellow = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF9F27"));
            var gray   = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C0D8E8"));

            TxtDefenderCard.Foreground  = _info.DefenderStatus  == "有効" ? orange : yellow;
            TxtRealtimeCard.Foreground  = _info.DefenderRealtime == "有効" ? orange : yellow;
            TxtSecureBootCard.Foreground = _info.SecureBoot     == "有効" ? orange : gray;
            TxtTpmCard.Foreground       = _info.TpmVersion      == "2.0"  ? orange : gray;

            // 修復パネル表示制御
            ApplyRepairPanels();

            // ステータスバッジ＋サマリー
            bool hasIssue = _info.DefenderStatus != "有効"
                         || _info.StartupWarn
                         || _info.CertWarn;
            bool hasInfo = _info.NetworkWarn;

            // Any of Defender not "有効", StartupWarn, CertWarn or NetworkWarn selects the warning
            // branch; for example NetworkWarn alone is enough. Real-time protection, secure boot
            // and TPM never reach this branch.
            if (hasIssue || hasInfo)
            {
                TxtStatusBadge.Text       = "確認推奨";
                TxtStatusBadge.Foreground = yellow;

                // Every flag that can enter this branch adds one entry, so the list is never empty
                // here.
                var issues = new List<string>();
                if (_info.DefenderStatus != "有効")
                    issues.Add("Windows Defender が無効です。ウイルス対策が機能していない可能性があります");
                if (_info.NetworkWarn)
                    issues.Add(!string.IsNullOrEmpty(_info.NetworkWarnReason)
                        ? _info.NetworkWarnReason
                        : "ネットワーク設定に確認が必要な項目があります");
                if (_info.StartupWarn)
                    issues.Add(!string.IsNullOrEmpty(_info.StartupWarnReason)
                        ? "自動起動の項目に注意が必要なものがあります（" + _info.StartupWarnReason + "）"
                        : "確認が必要なスタートアップ項目が見つかりました");
                if (_info.CertWarn)
                    issues.Add(!string.IsNullOrEmpty(_info.CertWarnReason)
                        ? "証明書に注意が必要なものがあります（" + _info.CertWarnReason + "）"
                        : "確認が必要な証明書が見つかりました");

                // Entries are joined with "。\n" and closed with a final "。" and the repair hint;
                // issues A and B give "A。\nB。\n上の修復ボタン…".
                TxtNote.Text = string.Join("。\n", issues)
                    + "。\n上の修復ボタンから対処できます。";
            }
            else if (_info.SecureBoot == "無効")
            {
                // Reached only when no flag above is set. Secure boot exactly "無効" gets a
                // reassuring note instead of a warning, while any other non-"有効" value falls to
                // the last branch.
                TxtStatusBadge.Text       = "良好";
                TxtStatusBadge.Foreground = orange;
                TxtNote.Text =
                    "Defender は正常に動作しています。\n\n" +
                    "Secure Boot は無効ですが、ミニPCや一部のPCでは無効のままでも通常通り使用できます。" +
                    "気になる場合は BIOS 設定から有効にできますが、必須ではありません。";
            }
            else
            {
                TxtStatusBadge.Text       = "良好";
                TxtStatusBadge.Foreground = orange;
                var okMessage = "セキュリティの主要項目はすべて正常です。特別な操作は必要ありません。";
                // The leftover-entry notice is only added in this fully good branch; when an issue
                // exists it is left out of the note, though its panel can still show.
                if (_info.StartupCleanupNotice && !string.IsNullOrEmpty(_info.StartupCleanupReason))
                {
                    okMessage += "\n\n自動起動に登録残骸があります（" + _info.StartupCleanupReason + "）。整理は任意です。";
                }
                TxtNote.Text = okMessage;
            }
        }

        // ── 修復パネルの表示制御 ──────────────────────────────────
        private void ApplyRepairPanels()
        {
            if (_info == null) return;

            // Proxy パネル
            bool showProxy = _info.NetworkWarn
                          && !string.IsNullOrEmpty(_info.NetworkWarnReason)
                          && _info.NetworkWarnReason.Contains("Proxy");
            // Proxy and Hosts panels both key on substrings of the same NetworkWarnReason, using
            // case-sensitive ordinal Contains; a reason naming both shows both panels with
            // identical text.
            ProxyRepairPanel.Visibility = showProxy ? Visibility.Visible : Visibility.Collapsed;
            if (showProxy)
                TxtProxyDetail.Text = _info.NetworkWarnReason;

            // Hosts パネル
            bool showHosts = _info.NetworkWarn
                          && !string.IsNullOrEmpty(_info.NetworkWarnReason)
                          && _info.NetworkWarnReason.Contains("Hosts");
            HostsRepairPanel.Visibility = showHosts ? Visibility.Visible : Visibility.Collapsed;
            if (showHosts)
                TxtHostsDetail.Text = _info.NetworkWarnReason;

            // Startup パネル
            bool showStartup = _info.StartupWarn
                            && _info.StartupItems != null
                            && _info.StartupItems.Any(s => s.IsDangerous);
            // Visibility depends on any item being dangerous, but the listing drops blank names,
            // so cnt can be 0 while the panel shows; the text then omits the target list. With
            // five named dangerous items the text reads "5 件…" followed by only the first three
            // names.
            StartupRepairPanel.Visibility = showStartup ? Visibility.Visible : Visibility.Collapsed;
            if (showStartup)
            {
                var dangerous = _info.StartupItems!
                    .Where(s => s.IsDangerous && !string.IsNullOrWhiteSpace(s.Name))
                    .ToList();
                int cnt = dangerous.Count;
                string names = string.Join("、",
                    dangerous.Select(s => s.Name).Take(3));
                TxtStartupDetail.Text = cnt > 0
                    ? $"{cnt} 件の危険な自動起動項目が見つかりました。対象: {names}"
                    : $"{cnt} 件の危険な自動起動項目が見つかりました。";
            }

            // Startup cleanup (stale entries only — not dangerous items)
            bool showStartupCleanup = _info.StartupCleanupNotice
                                   && _info.StartupItems != null
                                   && _info.StartupItems.Any(s => s.IsStaleEntry && !s.IsDangerous);
            // Excluding dangerous items keeps this panel and the dangerous one from ever listing
            // the same entry.
            StartupCleanupPanel.Visibility = showStartupCleanup ? Visibility.Visible : Visibility.Collapsed;
            if (showStartupCleanup)
            {
                var staleItems = _info.StartupItems!
                    .Where(s => s.IsStaleEntry && !s.IsDangerous && !string.IsNullOrWhiteSpace(s.Name))
                    .ToList();
                int staleCount = staleItems.Count;
                string staleNames = string.Join("、",
                    staleItems.Select(s => s.Name).Take(3));
                TxtStartupCleanupDetail.Text = staleCount > 0
                    ? $"{staleCount} 件の登録残骸が見つかりました。対象: {staleNames}"
                    : $"{staleCount} 件の登録残骸が見つかりました。";
            }
        }

        // ── 修復アクション ────────────────────────────────────────

        private void BtnFixProxy_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "Proxy設定を無効にします。\n\n企業ネットワーク等で意図的に設定している場合は「いいえ」を選んでください。\n\n実行しますか？",
                "Proxy を無効にする — CALRIVAN PC Inspector",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            try
            {
                // Only the current user's settings are changed; when the key is absent this step
                // is skipped without error and success is still reported.
                using var key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", writable: true);
                if (key != null)
                {
                    key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                    key.SetValue("ProxyServer", "",  RegistryValueKind.String);
                }
                // WinHTTP の Proxy 設定もリセット（失敗しても続行）
                try
                {
                    var psi = new ProcessStartInfo {
                        FileName = "netsh", Arguments = "winhttp reset proxy",
                        UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Verb = "runas"
                    };
                    // Process.Start can return null, which the ?. skips. The wait is capped at
                    // 5000 ms, and any start failure is swallowed so the registry change still
                    // counts as done.
                    using var proc = Process.Start(psi);
                    proc?.WaitForExit(5000);
                }
                catch { }
                MessageBox.Show(
                    "Proxy を無効にしました。\n変更を反映するにはブラウザを再起動してください。",
                    "完了 — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                // Collapsed first, then ApplyRepairPanels in the refresh shows it again if the new
                // scan still mentions Proxy.
                ProxyRepairPanel.Visibility = Visibility.Collapsed;
                RefreshAfterRepair();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Proxy の無効化に失敗しました。\n\n" + ex.Message,
                    "エラー — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnFixHosts_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "Hosts ファイルを標準状態に初期化します。\n\n現在の Hosts ファイルは Reports フォルダに自動でバックアップされます。\n\n実行しますか？",
                "Hosts を初期化する — CALRIVAN PC Inspector",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            try
            {
                string hostsPath = @"C:\Windows\System32\drivers\etc\hosts";

                // バックアップ
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string reportsDir = System.IO.Path.Combine(baseDir, "Reports");
                Directory.CreateDirectory(reportsDir);
                // The name is stamped to the second, so a second repair within the same second
                // overwrites the earlier backup. The copy runs before the write, so a failed
                // backup stops the handler before the hosts file is touched.
                string backupPath = System.IO.Path.Combine(reportsDir,
                    $"hosts_backup_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                File.Copy(hostsPath, backupPath, overwrite: true);

                // 標準的な Hosts に置き換え
                string defaultHosts =
                    "# Copyright (c) 1993-2009 Microsoft Corp.\r\n" +
                    "#\r\n" +
                    "# This is a sample HOSTS file used by Microsoft TCP/IP for Windows.\r\n" +
                    "#\r\n" +
                    "127.0.0.1       localhost\r\n" +
                    "::1             localhost\r\n";

                // Replaces the whole file with localhost-only lines in ASCII; any custom entry
                // survives only in the backup.
                File.WriteAllText(hostsPath, defaultHosts, Encoding.ASCII);

                MessageBox.Show(
                    "Hosts ファイルを初期化しました。\n\nバックアップ：" + backupPath,
                    "完了 — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                HostsRepairPanel.Visibility = Visibility.Collapsed;
                RefreshAfterRepair();
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial from either the copy or the write lands here; if the write was the
                // step denied, the backup has already been made.
                MessageBox.Show(
                    "管理者権限が必要です。\nアプリを管理者として再起動してから試してください。",
                    "権限エラー — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Hosts の初期化に失敗しました。\n\n" + ex.Message,
                    "エラー — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Follows the same search and delete steps as BtnFixStartup_Click, but over leftover
        /// entries that are not dangerous.
        /// </summary>
        private void BtnFixStaleStartup_Click(object? sender, RoutedEventArgs e)
        {
            if (_info?.StartupItems == null) return;

            // The filter matches the one in ApplyRepairPanels, so the confirmation lists exactly
            // what the panel counted.
            var staleItems = _info.StartupItems
                .Where(s => s.IsStaleEntry && !s.IsDangerous && !string.IsNullOrWhiteSpace(s.Name))
                .ToList();

            // Returns without any dialog or refresh when nothing qualifies.
            if (staleItems.Count == 0) return;

            string lines = string.Join("\n", staleItems.Select(FormatStartupDeleteLine));

            var result = MessageBox.Show(
                "以下の自動起動登録残骸を削除します。\n\n" + lines + "\n\n実行しますか？",
                "登録残骸を削除する — CALRIVAN PC Inspector",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            int deleted = 0;
            var failed = new List<string>();
            foreach (var item in staleItems)
            {
                try
                {
                    bool found = false;

                    // A value named after the item is looked for under Run and RunOnce in both the
                    // current-user and machine hives, four keys in all; every match is removed,
                    // yet the item counts once.
                    foreach (string regPath in new[] {
                        @"Software\Microsoft\Windows\CurrentVersion\Run",
                        @"Software\Microsoft\Windows\CurrentVersion\RunOnce" })
                    {
                        foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                        {
                            // OpenWritableIfHasValue yields null for a missing key or value, skipped
                            // by ?.. A machine key holding the value still throws without rights;
                            // that ends this item, which is then listed as failed.
                            using var key = OpenWritableIfHasValue(hive, regPath, item.Name);
                            if (key?.GetValue(item.Name) != null)
                            {
                                key.DeleteValue(item.Name, throwOnMissingValue: false);
                                found = true;
                            }
                        }
                    }

                    string userStartup = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    string allUsersStartup = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                    // Matches only files named exactly Name.lnk or Name.exe in the per-user and
                    // all-users startup folders.
                    foreach (string folder in new[] { userStartup, allUsersStartup })
                    {
                        string lnkPath = Path.Combine(folder, item.Name + ".lnk");
                        if (File.Exists(lnkPath)) { File.Delete(lnkPath); found = true; }

                        string exePath = Path.Combine(folder, item.Name + ".exe");
                        if (File.Exists(exePath)) { File.Delete(exePath); found = true; }
                    }

                    // deleted counts items, not locations; an item found nowhere is reported with
                    // a note that its location could not be determined.
                    if (found) deleted++;
                    else failed.Add(item.Name + "（登録場所を特定できませんでした）");
                }
                catch (Exception ex)
                {
                    failed.Add(item.Name + "（" + ex.Message + "）");
                }
            }

            string resultMsg = $"{deleted} 件を削除しました。";
            if (failed.Count > 0)
                resultMsg += "\n\n削除できなかった項目：\n" + string.Join("\n", failed);

            MessageBox.Show(resultMsg, "完了 — CALRIVAN PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Information);

            // The rescan can show the panel again if leftovers remain.
            StartupCleanupPanel.Visibility = Visibility.Collapsed;
            RefreshAfterRepair();
        }

        /// <summary>
        /// Uses dangerous items regardless of StartupWarn, unlike the panel, which also requires
        /// that flag.
        /// </summary>
        private void BtnFixStartup_Click(object? sender, RoutedEventArgs e)
        {
            if (_info?.StartupItems == null) return;

            var dangerous = _info.StartupItems
                .Where(s => s.IsDangerous && !string.IsNullOrWhiteSpace(s.Name))
                .ToList();

            if (dangerous.Count == 0) return;

            // Each line shows the item name and, when present, its danger reason, so the user
            // confirms against the same list that will be deleted.
            string lines = string.Join("\n", dangerous.Select(FormatStartupDeleteLine));

            var result = MessageBox.Show(
                "以下の自動起動項目を削除します。\n\n" + lines +
                "\n\nこれらは明らかに不審な項目のみです。実行しますか？",
                "危険な自動起動を削除する — CALRIVAN PC Inspector",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            int deleted = 0;
            var failed  = new List<string>();
            foreach (var item in dangerous)
            {
                try
                {
                    // レジストリ（HKCU + HKLM）
                    bool found = false;

                    foreach (string regPath in new[] {
                        @"Software\Microsoft\Windows\CurrentVersion\Run",
                        @"Software\Microsoft\Windows\CurrentVersion\RunOnce" })
                    {
                        foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                        {
                            using var key = OpenWritableIfHasValue(hive, regPath, item.Name);
                            if (key?.GetValue(item.Name) != null)
                            {
                                key.DeleteValue(item.Name, throwOnMissingValue: false);
                                found = true;
                            }
                        }
                    }

                    // スタートアップフォルダ
                    string userStartup   = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    string allUsersStartup = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                    foreach (string folder in new[] { userStartup, allUsersStartup })
                    {
                        string lnkPath = Path.Combine(folder, item.Name + ".lnk");
                        if (File.Exists(lnkPath)) { File.Delete(lnkPath); found = true; }

                        string exePath = Path.Combine(folder, item.Name + ".exe");
                        if (File.Exists(exePath)) { File.Delete(exePath); found = true; }
                    }

                    // Failed items are collected and shown in one dialog after the loop, so one
                    // failure never stops the remaining deletions.
                    if (found) deleted++;
                    else failed.Add(item.Name + "（登録場所を特定できませんでした）");
                }
                catch (Exception ex)
                {
                    failed.Add(item.Name + "（" + ex.Message + "）");
                }
            }

            string msg = $"{deleted} 件を削除しました。";
            if (failed.Count > 0)
                msg += "\n\n削除できなかった項目：\n" + string.Join("\n", failed);

            MessageBox.Show(msg, "完了 — CALRIVAN PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Information);

            // Collapsed before the rescan, which decides whether the panel shows again.
            StartupRepairPanel.Visibility = Visibility.Collapsed;
            RefreshAfterRepair();
        }

        // 修復後に情報を再取得して表示を更新
        private void RefreshAfterRepair()
        {
            // Runs synchronously in the click handler, so the window waits until Collect returns.
            // Only _info is replaced; profile, evaluation and context are not recomputed.
            var engine = new SystemInfoEngine();
            _info = engine.Collect(BenchmarkLevel.Standard, null);
            ApplyInfo();
        }

        /// <summary>
        /// An item named "Foo" with reason "bar" gives "・Foo（bar）"; a blank or whitespace reason
        /// gives "・Foo".
        /// </summary>
        private static string FormatStartupDeleteLine(StartupItem item)
        {
            if (!string.IsNullOrWhiteSpace(item.DangerReason))
                return $"・{item.Name}（{item.DangerReason}）";
            return "・" + item.Name;
        }

        private static RegistryKey? OpenWritableIfHasValue(RegistryKey hive, string path, string name)
        {
            // Only a key holding the value is opened for writing, so one without it needs no rights.
            using var readOnly = hive.OpenSubKey(path);
            return readOnly?.GetValue(name) != null ? hive.OpenSubKey(path, writable: true) : null;
        }

        // 戻る
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current _info, which is the rescanned one if any repair ran, together
            // with the original profile, evaluation and context.
            var dashboard = new DashboardWindow(_info, _profile, _eval, _assessmentContext);
            dashboard.Show();
            this.Close();
        }
    }
}
