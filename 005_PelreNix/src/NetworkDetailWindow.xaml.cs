/*
 * Code-behind for a window that shows DNS, proxy, hosts and connection details from a SystemInfo
 * and offers repairs for proxy and hosts problems. ApplyInfo fills the fields and colours and then
 * calls ApplyRepairPanels, which shows a panel when NetworkWarnReason mentions "Proxy" or "Hosts".
 * After a repair, RefreshAfterRepair collects a fresh SystemInfo and redraws. The back buttons
 * pass the current data, plus the stored profile, evaluation and assessment context, to a new
 * DashboardWindow.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelreNix;

public partial class NetworkDetailWindow : Window
{
    /// <summary>
    /// Holds null when the window is built without info; ApplyInfo and ApplyRepairPanels return
    /// early in that case.
    /// </summary>
    private SystemInfo _info = null!;
    private DiagnosticProfile? _profile;
    private RulePackEvaluation? _eval;
    /// <summary>
    /// Kept only to be handed back to DashboardWindow on return.
    /// </summary>
    private Assessment.ScanAssessmentContext? _assessmentContext;

    public NetworkDetailWindow(SystemInfo? info = null, DiagnosticProfile? profile = null, RulePackEvaluation? eval = null,
        Assessment.ScanAssessmentContext? assessmentContext = null)
    {
        InitializeComponent();
        _info = info!;
        _profile = profile;
        _eval = eval;
        _assessmentContext = assessmentContext;
        ApplyInfo();
    }

    private void ApplyInfo()
    {
        if (_info == null) return;

        TxtDns.Text = _info.DnsServer;
        TxtDnsMode.Text = _info.DnsMode;
        TxtProxy.Text = NetworkStatusHelper.IsProxyActive(_info.ProxyEnabled) ? _info.ProxyAddress : "なし";
        TxtHosts.Text = _info.HostsStatus;
        TxtConnectionCount.Text = _info.ActiveConnections + " 件の接続";

        var conns = _info.Connections;
        // At most the first 50 connections are listed, in a new list from GetRange, while the
        // count line still shows ActiveConnections.
        if (conns.Count > 50) conns = conns.GetRange(0, 50);
        ConnectionList.ItemsSource = conns;

        var greenBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DCAA5"));
        var amberBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF9F27"));

        // Amber marks an active proxy, or a hosts status other than exactly "標準"; green marks the
        // opposite.
        TxtProxy.Foreground = NetworkStatusHelper.IsProxyActive(_info.ProxyEnabled) ? amberBrush : greenBrush;
        TxtHosts.Foreground =
            NetworkStatusHelper.IsHostsStandard(_info.HostsStatus) ? greenBrush : amberBrush;

        ApplyRepairPanels();

        if (_info.NetworkWarn)
        {
            TxtStatusBadge.Text = "確認推奨";
            TxtStatusBadge.Foreground = amberBrush;
        }
        else
        {
            TxtStatusBadge.Text = "良好";
            TxtStatusBadge.Foreground = greenBrush;
        }
    }

    private void ApplyRepairPanels()
    {
        if (_info == null) return;

        // Both panels can be visible at once, since each depends only on NetworkWarn and a
        // substring of the same reason text.
        var showProxy = _info.NetworkWarn &&
                        !string.IsNullOrEmpty(_info.NetworkWarnReason) &&
                        _info.NetworkWarnReason.Contains("Proxy");
        ProxyRepairPanel.Visibility = showProxy ? Visibility.Visible : Visibility.Collapsed;
        if (showProxy)
            TxtProxyDetail.Text = "検出されたProxy：" + _info!.ProxyAddress;

        var showHosts = _info.NetworkWarn &&
                        !string.IsNullOrEmpty(_info.NetworkWarnReason) &&
                        _info.NetworkWarnReason.Contains("Hosts");
        HostsRepairPanel.Visibility = showHosts ? Visibility.Visible : Visibility.Collapsed;
        // The hosts panel shows the whole warning reason, not only its hosts part.
        if (showHosts)
            TxtHostsDetail.Text = _info!.NetworkWarnReason;
    }

    private void BtnFixProxy_Click(object sender, RoutedEventArgs e)
    {
        var result = MessageBox.Show(
            "Proxy設定を無効にします。\n\n企業ネットワーク等で意図的に設定している場合は「いいえ」を選んでください。\n\n実行しますか？",
            "Proxy を無効にする — HG PC Inspector",
            MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result != MessageBoxResult.Yes) return;

        try
        {
            // Turns the proxy off for the current user by setting ProxyEnable to 0 and clearing
            // ProxyServer; if the key is missing, this step is skipped without error.
            using var key = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", writable: true);
            if (key != null)
            {
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                key.SetValue("ProxyServer", "", RegistryValueKind.String);
            }

            // The netsh WinHTTP proxy reset is waited on for up to 5 seconds. Any failure there is
            // ignored, so the completion message still appears.
            try
            {
                var p = new ProcessStartInfo();
                p.FileName = "netsh";
                p.Arguments = "winhttp reset proxy";
                p.UseShellExecute = true;
                p.WindowStyle = ProcessWindowStyle.Hidden;
                p.Verb = "runas";
                using var proc = Process.Start(p);
                proc?.WaitForExit(5000);
            }
            catch { }

            MessageBox.Show(
                "Proxy を無効にしました。\n変更を反映するにはブラウザを再起動してください。",
                "完了 — HG PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Information);

            // The panel is hidden first; RefreshAfterRepair then re-collects data, and ApplyInfo
            // sets both panels again from it.
            ProxyRepairPanel.Visibility = Visibility.Collapsed;
            RefreshAfterRepair();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Proxy の無効化に失敗しました。\n\n" + ex.Message,
                "エラー — HG PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnFixHosts_Click(object sender, RoutedEventArgs e)
    {
        var result = MessageBox.Show(
            "Hosts ファイルを標準状態に初期化します。\n\n現在の Hosts ファイルは Reports フォルダに自動でバックアップされます。\n\n実行しますか？",
            "Hosts を初期化する — HG PC Inspector",
            MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result != MessageBoxResult.Yes) return;

        var hostsPath = @"C:\Windows\System32\drivers\etc\hosts";
        try
        {
            var reportsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");
            Directory.CreateDirectory(reportsDir);
            var backupPath = Path.Combine(reportsDir,
                "hosts_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            // The backup is copied before the hosts file is overwritten, so if the copy throws,
            // the file is left untouched. Backups made within the same second overwrite each
            // other.
            File.Copy(hostsPath, backupPath, overwrite: true);

            var cleanHosts =
                "# Copyright (c) 1993-2009 Microsoft Corp.\r\n" +
                "#\r\n" +
                "# This is a sample HOSTS file used by Microsoft TCP/IP for Windows.\r\n" +
                "#\r\n" +
                "127.0.0.1       localhost\r\n" +
                "::1             localhost\r\n";
            // The replacement holds only comment lines and localhost entries for IPv4 and IPv6,
            // written as ASCII with CRLF line ends.
            File.WriteAllText(hostsPath, cleanHosts, Encoding.ASCII);

            MessageBox.Show(
                "Hosts ファイルを初期化しました。\n\nバックアップ：" + backupPath,
                "完了 — HG PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Information);

            HostsRepairPanel.Visibility = Visibility.Collapsed;
            RefreshAfterRepair();
        }
        catch (UnauthorizedAccessException)
        {
            // Reached when the copy or the write is denied, typically because the process lacks
            // administrator rights to the system hosts path.
            MessageBox.Show(
                "管理者権限が必要です。\nアプリを管理者として再起動してから試してください。",
                "権限エラー — HG PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Hosts の初期化に失敗しました。\n\n" + ex.Message,
                "エラー — HG PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void RefreshAfterRepair()
    {
        // Runs a new Standard-level collection directly in the click handler and replaces _info,
        // so the dashboard later receives the refreshed data.
        var engine = new SystemInfoEngine();
        _info = engine.Collect(BenchmarkLevel.Standard, null);
        ApplyInfo();
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        // A new DashboardWindow is opened with the current data before this window closes.
        new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
        Close();
    }
}
