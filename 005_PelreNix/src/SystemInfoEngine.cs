/*
 * Collects hardware, licence, security, network, storage-health, memory, startup, service and
 * optional deep-scan data into one SystemInfo object, then measures disk and RAM speed. Collect is
 * the entry point: it stores the profile in _profile, runs each Get* step in a fixed order, then
 * runs the benchmarks and hands the result to the enrichers. Most steps wrap their own work in
 * try/catch, so one failed source leaves its fields untouched and does not stop later steps. Many
 * steps compare a field with "未取得" to decide whether it is still empty and may be filled, which is
 * how WMI, SMBIOS, raw IOCTL and command-line sources layer over each other.
 * RefreshDiskTemperature, RunSsdBenchmark and RunRamBenchmark let a caller redo one part on an
 * existing result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Net;

using System.Security.Cryptography.X509Certificates;
using PelreNix.Assessment;

namespace PelreNix
{
    /// <summary>
    /// Holds no per-machine state between calls except _profile, so one instance can be reused;
    /// each Collect call builds a fresh SystemInfo, while the Refresh and Run methods write into a
    /// SystemInfo the caller already has.
    /// </summary>
    public class SystemInfoEngine
    {
        /// <summary>
        /// Set at the start of each Collect call and read later by GetBenchmarkInfo. A null profile
        /// means no deep scan, and a Custom benchmark level with no profile falls through to the
        /// full-size benchmark branch.
        /// </summary>
        private DiagnosticProfile _profile;

        // =====================================================
        // SMART・ストレージ取得用定数（Windows API直接呼び出し）
        // =====================================================
        const uint GENERIC_READ_SMART = 0x80000000;
        /// <summary>
        /// GetSmartDirect ORs these two access bits together for its read/write open attempts and
        /// uses the read bit alone for its read-only attempts.
        /// </summary>
        const uint GENERIC_WRITE_SMART = 0x40000000;
        /// <summary>
        /// Both share bits are passed on every SMART open so other handles to the same disk or
        /// volume do not make the open fail.
        /// </summary>
        const uint FILE_SHARE_READ_SMART = 0x00000001;
        const uint FILE_SHARE_WRITE_SMART = 0x00000002;
        const uint OPEN_EXISTING_SMART = 3;
        /// <summary>
        /// Used with three different query layouts: PropertyId 11 in GetSmartDataProperty,
        /// PropertyId 49 in GetNvmeSmartLog, and a zeroed query in CheckIsNvme.
        /// </summary>
        const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;
        /// <summary>
        /// Sent by SendAtaSmartCommand with a header plus 512-byte data buffer that it lays out by
        /// hand.
        /// </summary>
        const uint IOCTL_ATA_PASS_THROUGH = 0x0004D02C;
        /// <summary>
        /// SendAtaSmartCommand and SendSmartReceiveDriveData write these command, signature and
        /// feature values into the registers they send; SendAtaSmartCommand receives
        /// SMART_READ_DATA as an argument, while SendSmartReceiveDriveData writes it directly.
        /// </summary>
        const byte ATA_CMD_SMART = 0xB0;
        const byte SMART_READ_DATA = 0xD0;
        const byte SMART_READ_THRESHOLD = 0xD1;
        const byte ATA_SMART_LBA_MID = 0x4F;
        const byte ATA_SMART_LBA_HIGH = 0xC2;
        /// <summary>
        /// Used by GetNvmeSmartLogViaProtocolCommand, which builds a 656-byte request that the
        /// driver overwrites with the reply.
        /// </summary>
        const uint IOCTL_STORAGE_PROTOCOL_COMMAND = 0x2DD3C0;  // NVMe用
        const uint STORAGE_PROTOCOL_STRUCTURE_VERSION = 1;
        // StorageAdapterProtocolSpecificProperty = 49 (アダプタ経由)
        // StorageDeviceProtocolSpecificProperty = 50 (デバイス直接)
        const uint StorageAdapterProtocolSpecificProperty = 49;
        const uint StorageDeviceProtocolSpecificProperty = 50;
        /// <summary>
        /// NVMeDataTypeLogPage and NVMeLogPageSmartHealth are the DataType and request value
        /// written into the property query in GetNvmeSmartLog; the log page id is also packed into
        /// the low bits of the command dword in the protocol-command path.
        /// </summary>
        const uint NVMeDataTypeIdentify = 1;
        const uint NVMeDataTypeLogPage = 2;
        const uint NVMeLogPageSmartHealth = 2;
        /// <summary>
        /// Used by SendSmartReceiveDriveData, which expects a 528-byte reply: a 16-byte header
        /// followed by the 512-byte SMART data block.
        /// </summary>
        const uint DFP_RECEIVE_DRIVE_DATA = 0x0007C088;

        // ベンチマーク用ファイルアクセス定数
        const uint GENERIC_READ = 0x80000000;
        /// <summary>
        /// BenchDiskWithLevel combines these: write passes open with CREATE_ALWAYS plus
        /// write-through and sequential hints, and read passes open with OPEN_EXISTING plus
        /// no-buffering so reads come from the device rather than the file cache.
        /// </summary>
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_SHARE_NONE = 0;
        const uint CREATE_ALWAYS = 2;
        const uint OPEN_EXISTING = 3;
        const uint FILE_FLAG_NO_BUFFERING = 0x20000000;
        const uint FILE_FLAG_WRITE_THROUGH = 0x80000000;
        const uint FILE_FLAG_SEQUENTIAL = 0x08000000;
        /// <summary>
        /// The benchmark compares its handles only with this value, while GetSmartDirect checks
        /// both IntPtr.Zero and -1.
        /// </summary>
        static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Bound explicitly to the wide-character CreateFileW so device paths such as
        /// \\.\PhysicalDrive0 are passed as UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr CreateFileForSmart(
            string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition,
            uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Several callers pass the same unmanaged block as both input and output buffer, so the
        /// request layout they wrote is overwritten by the reply.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(
            IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        static extern bool CloseHandleSmart(IntPtr hObject);

        /// <summary>
        /// Second binding used by the benchmark; with CharSet.Auto on Windows it resolves to the
        /// Unicode entry point, so it opens the same kind of path as CreateFileForSmart.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr CreateFile(
            string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition,
            uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// WriteFile and ReadFile take managed byte arrays that the marshaller pins for the
        /// duration of each synchronous call; the benchmark passes a 1 MiB array on every call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool WriteFile(
            IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool ReadFile(
            IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FlushFileBuffers(IntPtr hFile);

        /// <summary>
        /// Order matters: GetDiskInfo fills DiskModel and DiskInterface before GetMemoryDetailInfo
        /// builds the SSD advice from them, GetCpuInfo fills CpuName before the boost lookup, and
        /// the SMART step fills health fields before the enrichers at the end. Example:
        /// Collect(BenchmarkLevel.Off) with no profile runs every basic step, skips the five
        /// deep-scan steps, and sets all benchmark fields to "スキップ".
        /// </summary>
        public SystemInfo Collect(BenchmarkLevel benchLevel = BenchmarkLevel.Standard,
        DiagnosticProfile profile = null)
        {
            // Stored before anything else so GetBenchmarkInfo can read the custom sizes; a second
            // Collect call replaces the profile from the first.
            _profile = profile;
            var info = new SystemInfo();
            // 基本情報（常に取得）
            GetOsInfo(info);
            GetCpuInfo(info);
            GetRamInfo(info);
            GetDiskInfo(info);
            GetBiosInfo(info);
            GetLicenseInfo(info);
            GetSecurityInfo(info);
            GetNetworkInfo(info);
            GetSmartInfo(info);
            GetMemoryDetailInfo(info);
            GetTemperatureInfo(info);
            GetBatteryInfo(info);
            GetProcessInfo(info);
            GetStartupInfo(info);
            GetServiceInfo(info);
            // 調査書フル診断のみ（従来のエンジンフル相当）
            bool fullScan = _profile?.FullScan ?? false;
            // Records whether the deep-scan steps ran, so an empty list in the result can be told
            // apart from a list that was never gathered.
            info.FullScanCollected = fullScan;
            if (fullScan)
            {
                GetNetworkConnections(info);
                GetDriverInfo(info);
                GetTaskInfo(info);
                GetCertInfo(info);
                GetEventLogInfo(info);
            }
            // Benchmarks run after all reads so the disk and memory load they create does not
            // overlap the WMI and device queries.
            GetBenchmarkInfo(info, benchLevel);
            // Both enrichers run last because they read the disk, SMART and interface fields
            // filled above.
            SsdHealthHelper.Enrich(info);
            StorageSpecEnricher.Enrich(info);
            return info;
        }

        //--------------------------------
        // OS
        //--------------------------------

        private void GetOsInfo(SystemInfo info)
        {
            // Fields keep their prior values when WMI returns no row; a malformed date string
            // makes ManagementDateTimeConverter throw, and the catch then abandons the rest of
            // this method.
            try
            {
                using var s = new ManagementObjectSearcher(
                    "SELECT Caption, BuildNumber, InstallDate, LastBootUpTime FROM Win32_OperatingSystem");
                foreach (ManagementObject o in s.Get())
                {
                    // A null property becomes "未取得", which later code treats as the not-read
                    // marker.
                    info.OsName = o["Caption"]?.ToString() ?? "未取得";
                    info.OsBuild = o["BuildNumber"]?.ToString() ?? "未取得";
                    string? inst = o["InstallDate"]?.ToString();
                    if (inst != null)
                    {
                        var d = ManagementDateTimeConverter.ToDateTime(inst);
                        info.OsInstallDate = d.ToString("yyyy年M月d日");
                    }
                    string? boot = o["LastBootUpTime"]?.ToString();
                    if (boot != null)
                    {
                        var bootTime = ManagementDateTimeConverter.ToDateTime(boot);
                        info.LastBoot = bootTime.ToString("M月d日 HH:mm");
                        // Uptime is whole hours plus the minute part: booted 50 h 5 min ago gives
                        // TotalHours 50.08, cast to 50, and Minutes 5, so "50時間 5分"; days are
                        // folded into the hour count.
                        var uptime = DateTime.Now - bootTime;
                        info.Uptime = $"{(int)uptime.TotalHours}時間 {uptime.Minutes}分";
                    }
                }
            }
            catch { }
        }

        //--------------------------------
        // CPU
        //--------------------------------

        private void GetCpuInfo(SystemInfo info)
        {
            try
            {
                // Only the first processor row is used because of the break, so on a multi-socket
                // machine the name, cores and threads are those of the first package.
                var s = new ManagementObjectSearcher(
                    "SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed FROM Win32_Processor");
                foreach (ManagementObject o in s.Get())
                {
                    info.CpuName = o["Name"]?.ToString()?.Trim() ?? "未取得";
                    info.CpuCores = o["NumberOfCores"]?.ToString() ?? "未取得";
                    info.CpuThreads = o["NumberOfLogicalProcessors"]?.ToString() ?? "未取得";
                    // MaxClockSpeedはWMIの参考値
                    if (uint.TryParse(o["MaxClockSpeed"]?.ToString(), out uint mhz))
                        info.CpuClock = $"{mhz / 1000.0:F2} GHz";
                    // Runs after CpuName is set because the offline boost lookup works from the
                    // name string; if the name was null it is "未取得" by this point.
                    CpuBoostResolver.ApplyTo(info, CpuBoostResolver.ResolveOffline(info.CpuName));
                    break;
                }
            }
            catch { }
        }

        //--------------------------------
        // メモリ
        //--------------------------------

        private void GetRamInfo(SystemInfo info)
        {
            try
            {
                // Both WMI values are in kilobytes; RAM fields are set only when both parse, so a
                // missing free value leaves all three unchanged.
                var s = new ManagementObjectSearcher(
                    "SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem");
                foreach (ManagementObject o in s.Get())
                {
                    if (ulong.TryParse(o["TotalVisibleMemorySize"]?.ToString(), out ulong totalKB) &&
                        ulong.TryParse(o["FreePhysicalMemory"]?.ToString(), out ulong freeKB))
                    {
                        // Two divisions by 1024 turn KB into GB: 16,639,000 KB gives about 15.87,
                        // shown as "15.9 GB"; used is total minus free, so it includes cache the
                        // OS counts as in use.
                        double totalGB = totalKB / 1024.0 / 1024.0;//KB→GB
                        double freeGB = freeKB / 1024.0 / 1024.0;//KB→GB
                        double usedGB = totalGB - freeGB;

                        info.RamTotal = $"{totalGB:F1} GB";
                        info.RamFree = $"{freeGB:F1} GB";
                        info.RamUsed = $"{usedGB:F1} GB";
                    }
                }
            }
            catch { }
        }

        //--------------------------------
        // ディスク
        //--------------------------------
        void GetDiskInfo(SystemInfo info)
        {
            // Disk fields describe physical drive index 0 only, and C: capacity is read separately
            // below; on a machine where Windows is not on disk 0 the two can describe different
            // disks.
            try
            {
                // ドライブ0 = 主系 SSD/HDD
                var s = new ManagementObjectSearcher(
                    "SELECT Model, SerialNumber, InterfaceType, Size FROM Win32_DiskDrive WHERE Index=0");
                foreach (ManagementObject o in s.Get())
                {
                    info.DiskModel = o["Model"]?.ToString() ?? "未取得";
                    info.DiskSerial = o["SerialNumber"]?.ToString()?.Trim() ?? "未取得";
                    info.DiskInterface = o["InterfaceType"]?.ToString() ?? "未取得";

                    // ディスク物理容量（SSD選定用）
                    if (ulong.TryParse(o["Size"]?.ToString(), out ulong diskSize) && diskSize > 0)
                    {
                        // Bytes are divided by 2^30 and rounded to whole numbers: 500,107,862,016
                        // bytes gives 465.76, shown as "466 GB".
                        double diskGB = diskSize / 1024.0 / 1024.0 / 1024.0;
                        info.DiskPhysicalTotal = $"{diskGB:F0} GB";
                    }

                    // メーカー判定
                    string model = info.DiskModel.ToUpper();
                    if (model.Contains("SAMSUNG")) info.DiskMaker = "Samsung";
                    else if (model.Contains("WD") || model.Contains("WESTERN")) info.DiskMaker = "Western Digital";
                    else if (model.Contains("SEAGATE")) info.DiskMaker = "Seagate";
                    else if (model.Contains("TOSHIBA")) info.DiskMaker = "Toshiba";
                    else if (model.Contains("CRUCIAL")) info.DiskMaker = "Crucial";
                    else if (model.Contains("KINGSTON")) info.DiskMaker = "Kingston";
                    else if (model.Contains("SANDISK") || model.Contains("SAN DISK")) info.DiskMaker = "SanDisk";
                    else if (model.Contains("INTEL")) info.DiskMaker = "Intel";
                    else if (model.Contains("KIOXIA")) info.DiskMaker = "Kioxia";
                    else if (model.Contains("MICRON") || model.Contains("MX") || model.Contains("MT"))
                        info.DiskMaker = "Micron";
                    else if (model.Contains("HYNIX") || model.Contains("SKH")) info.DiskMaker = "SK Hynix";
                    else if (model.Contains("ADATA")) info.DiskMaker = "ADATA";
                    else if (model.Contains("HIKVISION")) info.DiskMaker = "Hikvision";
                    else if (model.Contains("PIONEER")) info.DiskMaker = "Pioneer";
                    else if (model.Contains("PLEXTOR")) info.DiskMaker = "Plextor";
                    else if (model.Contains("TRANSCEND")) info.DiskMaker = "Transcend";
                    else if (model.Contains("PNY")) info.DiskMaker = "PNY";
                    else if (model.Contains("TEAMGROUP") || model.Contains("T-FORCE")) info.DiskMaker = "Team Group";
                    else if (model.Contains("LEXAR")) info.DiskMaker = "Lexar";
                    else if (model.Contains("NETAK") || model.Contains("NETAC")) info.DiskMaker = "Netak / Netac";
                    else if (model.StartsWith("NT-") || model.StartsWith("NT ")) info.DiskMaker = "Netac（OEM）";
                    else if (model.StartsWith("G521") || model.StartsWith("G5")) info.DiskMaker = "Netak / Netac";
                    else info.DiskMaker = "不明";

                    // The break means only the first row of the Index=0 query is used even if WMI
                    // were to return more.
                    break; // ドライブ0のみ
                }

                // Cドライブ容量
                var s2 = new ManagementObjectSearcher(
                    "SELECT Size, FreeSpace FROM Win32_LogicalDisk WHERE DeviceID='C:'");
                foreach (ManagementObject o in s2.Get())
                {
                    if (ulong.TryParse(o["Size"]?.ToString(), out ulong totalB) &&
                        ulong.TryParse(o["FreeSpace"]?.ToString(), out ulong freeB))
                    {
                        double totalGB = totalB / 1024.0 / 1024.0 / 1024.0;
                        double freeGB = freeB / 1024.0 / 1024.0 / 1024.0;
                        double usedGB = totalGB - freeGB;

                        info.DiskTotal = $"{totalGB:F0} GB";
                        info.DiskFree = $"{freeGB:F1} GB";
                        info.DiskUsed = $"{usedGB:F1} GB";
                    }
                }
            }
            catch { }
        }
        //--------------------------------
        // BIOS/UEFI
        //--------------------------------
        // =====================================================
        //  システム情報
        // =====================================================
        private void GetBiosInfo(SystemInfo info)
        {
            // A value counts as usable only if it is non-blank, not "未取得", and not a generic
            // firmware placeholder as judged by the lookup service; every fallback below fills a
            // field only when this says the current value is unusable.
            bool IsUsable(string? s) => !string.IsNullOrWhiteSpace(s) && s != "未取得"
                && !OfficialSpecLookupService.IsGenericPlaceholder(s);
            try
            {
                // Each query writes its fields on every row, so if a class returns several rows
                // the last one wins.
                foreach (ManagementObject o in
                    new ManagementObjectSearcher("SELECT SMBIOSBIOSVersion, SerialNumber FROM Win32_BIOS").Get())
                {
                    info.BiosVersion = o["SMBIOSBIOSVersion"]?.ToString() ?? "未取得";
                    info.BiosSerial = o["SerialNumber"]?.ToString() ?? "未取得";
                }
                foreach (ManagementObject o in
                    new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem").Get())
                {
                    info.PcMaker = o["Manufacturer"]?.ToString() ?? "未取得";
                    info.PcModel = o["Model"]?.ToString() ?? "未取得";
                }
                foreach (ManagementObject o in
                    new ManagementObjectSearcher("SELECT Product, Manufacturer, SerialNumber FROM Win32_BaseBoard").Get())
                {
                    info.BaseBoardModel = o["Product"]?.ToString() ?? "未取得";
                    info.BaseBoardMaker = o["Manufacturer"]?.ToString() ?? "未取得";
                    info.BaseBoardSerial = o["SerialNumber"]?.ToString() ?? "未取得";
                }

                // 汎用メーカー名（"To be filled by O.E.M." 等）の場合、SMBIOS生データを優先
                if (!IsUsable(info.PcMaker) || !IsUsable(info.PcModel)
                    || !IsUsable(info.BaseBoardMaker) || !IsUsable(info.BaseBoardModel))
                {
                    var (smPc, smModel, smBb, smBbModel) = SmbiosReader.ReadSystemAndBoardInfo();
                    if (!IsUsable(info.PcMaker) && smPc != null && IsUsable(smPc))
                        info.PcMaker = smPc;
                    if (!IsUsable(info.PcModel) && smModel != null && IsUsable(smModel))
                        info.PcModel = smModel;
                    if (!IsUsable(info.BaseBoardMaker) && smBb != null && IsUsable(smBb))
                        info.BaseBoardMaker = smBb;
                    if (!IsUsable(info.BaseBoardModel) && smBbModel != null && IsUsable(smBbModel))
                        info.BaseBoardModel = smBbModel;
                }

                // Win32_ComputerSystemProduct：製品型番の精密取得で多機種で利用
                try
                {
                    foreach (ManagementObject o in
                        new ManagementObjectSearcher("SELECT Vendor, Name, Version, UUID FROM Win32_ComputerSystemProduct").Get())
                    {
                        info.SystemProductVendor = o["Vendor"]?.ToString() ?? "未取得";
                        info.SystemProductName = o["Name"]?.ToString() ?? "未取得";
                        info.SystemVersion = o["Version"]?.ToString() ?? "未取得";
                        info.SystemUuid = o["UUID"]?.ToString() ?? "未取得";

                        // Version は "IdeaPad Gaming 3 15IAH7" のような製品型番のことが多い
                        string ver = o["Version"]?.ToString() ?? "";
                        // Example: ComputerSystem Model is a placeholder and SMBIOS gives the same
                        // placeholder, so PcModel is still unusable and a Version such as a
                        // marketing model name is taken.
                        if (!IsUsable(info.PcModel) && IsUsable(ver))
                            info.PcModel = ver;
                    }
                }
                catch { }
                // The asset tag is the last model fallback; it is also stored as its own field
                // whatever happens to PcModel.
                try
                {
                    foreach (ManagementObject o in
                        new ManagementObjectSearcher("SELECT SMBIOSAssetTag, SerialNumber FROM Win32_SystemEnclosure").Get())
                    {
                        info.SmbiosAssetTag = o["SMBIOSAssetTag"]?.ToString() ?? "未取得";
                        info.ChassisSerial = o["SerialNumber"]?.ToString() ?? "未取得";

                        // SMBIOSAssetTag が型番情報を持つ機例あり
                        if (!IsUsable(info.PcModel) && IsUsable(info.SmbiosAssetTag))
                            info.PcModel = info.SmbiosAssetTag;
                    }
                }
                catch { }
            }
            catch { }
        }

        //--------------------------------
        // Windowsライセンス
        //--------------------------------

        private void GetLicenseInfo(SystemInfo info)
        {
            // The five flags are gathered over every installed Windows licence product and decide
            // LicenseType only after the loop, so the combination of products matters, not any
            // single row.
            bool hasOem = false;
            bool hasKms = false;
            bool hasMak = false;
            bool hasRetail = false;
            bool hasDsp = false;

            try
            {
                // The PartialProductKey filter limits the rows to products that have a key
                // installed.
                foreach (ManagementObject o in
                    new ManagementObjectSearcher(
                        "SELECT LicenseStatus, Description, Name FROM SoftwareLicensingProduct " +
                        "WHERE PartialProductKey IS NOT NULL").Get())
                {
                    string name = o["Name"]?.ToString() ?? "";
                    // Products whose name lacks "Windows" are skipped, so other licensed software
                    // on the machine does not affect the Windows licence result.
                    if (!name.Contains("Windows")) continue;

                    string desc = o["Description"]?.ToString() ?? "";
                    // Overwritten for each Windows row, so the stored description is that of the
                    // last matching product.
                    info.LicenseDesc = desc;

                    // Convert.ToInt32 turns a null status into 0. Once one row is activated the
                    // field stays "認証済み", because a later unactivated row writes "未認証" only while
                    // the field is still "未取得".
                    if (Convert.ToInt32(o["LicenseStatus"]) == 1)
                        info.LicenseStatus = "認証済み";
                    else
                    {
                        if (info.LicenseStatus == "未取得")
                            info.LicenseStatus = "未認証";
                    }

                    // All tests below run on the upper-cased description and use plain Contains,
                    // so any description containing one of these fragments anywhere sets the flag.
                    string d = desc.ToUpper();

                    // OEM判定
                    // Description 例:
                    // Windows(R), OEM, OEM_DM82_U, OEM_COA ...
                    // Windows(R), Retail, RETAIL ...
                    // Windows(R), Volume:GVLK, VOLUME_KMS ...
                    if (d.Contains("OEM_DM") ||
                        d.Contains("OEM_COA") ||
                        d.Contains("OEM_NONSLP") ||
                        (d.Contains("OEM") && !d.Contains("VOLUME")))
                    {
                        hasOem = true;
                    }

                    if (d.Contains("VOLUME_KMS") ||
                        d.Contains("KMS"))
                    {
                        hasKms = true;
                    }

                    if (d.Contains("VOLUME_MAK") ||
                        d.Contains("MAK"))
                    {
                        hasMak = true;
                    }

                    if (d.Contains("RETAIL") ||
                        d.Contains("PKEYCONFIG_RETAIL"))
                    {
                        hasRetail = true;
                    }

                    // DSP and FPP are folded into the Retail result in the decision below.
                    if (d.Contains("DSP") ||
                        d.Contains("FPP"))
                    {
                        hasDsp = true;
                    }

                    // 優先度順で1種類だけ表示
                    if (d.Contains("OEM_DM"))
                        info.LicenseChannel = "OEM_DM";
                    else if (d.Contains("VOLUME_MAK"))
                        info.LicenseChannel = "VOLUME_MAK";
                    else if (d.Contains("VOLUME_KMS"))
                        info.LicenseChannel = "VOLUME_KMS";
                    else if (d.Contains("RETAIL"))
                        info.LicenseChannel = "RETAIL";
                    else if (d.Contains("OEM"))
                        info.LicenseChannel = "OEM";
                }
            }
            catch { }

            // =========================
            // 判定
            // =========================

            if (hasOem && hasKms)
            {
                // メーカー設定の OEM ＋ 組織の会社ライセンス
                info.LicenseType = "OEM + KMS";
            }
            else if (hasOem && hasMak)
            {
                info.LicenseType = "OEM + Volume";
            }
            else if (hasOem)
            {
                info.LicenseType = "OEM";
            }
            else if (hasRetail || hasDsp)
            {
                info.LicenseType = "Retail";
            }
            else if (hasKms)
            {
                info.LicenseType = "KMS";
            }
            else if (hasMak)
            {
                info.LicenseType = "Volume";
            }
            else
            {
                // With no flag set, "未取得" means no Windows row was seen at all, while "不明" means
                // rows were seen but their descriptions matched none of the channel fragments.
                info.LicenseType =
                    info.LicenseStatus == "未取得"
                    ? "未取得"
                    : "不明";
            }
            // Separate from the WMI query so a missing wmic tool or a failed start only leaves the
            // firmware-key fields unchanged.
            try
            {
                // OA3xOriginalProductKey = Win10/11でBIOSに書き込まれたOEMキー
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "wmic",
                    Arguments = "path softwarelicensingservice get OA3xOriginalProductKey",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using var proc = System.Diagnostics.Process.Start(psi);
                if (proc != null)
                {
                    string out_ = proc.StandardOutput.ReadToEnd();
                    // Output is read to the end before waiting, so the child cannot block on a
                    // full output pipe while this side waits for it to exit.
                    proc.WaitForExit();

                    // 5グループ×5文字のパターンを検索
                    var m = System.Text.RegularExpressions.Regex.Match(
                        out_,
                        @"[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}");
                    if (m.Success)
                    {
                        info.LicenseOemKey = m.Value;
                        info.LicenseHasOemKey = true;
                    }
                }
            }
            catch { }

            // Repair status: volume licensing without OEM gives "修復対象外", no volume licensing gives
            // "修復不要", and OEM with volume licensing is repairable. Example: OEM plus KMS with a
            // firmware key gives "修復可能"; with no key hasOem is already true in this branch, so the
            // digital-licence label is chosen.
            bool hasMassProduceKms = hasOem && (hasKms || hasMak);
            if (!hasMassProduceKms && (hasKms || hasMak))
            {
                info.LicenseRepairStatus = "修復対象外";
            }
            else if (!hasMassProduceKms && !hasKms && !hasMak)
            {
                info.LicenseRepairStatus = "修復不要";
            }
            else
            {
                if (info.LicenseHasOemKey)
                    info.LicenseRepairStatus = "修復可能";
                else if (info.LicenseChannel == "OEM_DM" || hasOem)
                    info.LicenseRepairStatus = "修復可能（デジタルライセンス）";
                else
                    info.LicenseRepairStatus = "修復不可";
            }
        }
        //--------------------------------
        // セキュリティ
        //--------------------------------

        private void GetSecurityInfo(SystemInfo info)
        {
            try
            {
                // Any service state other than Running, including StartPending, is shown as "停止";
                // if the service cannot be queried the catch writes "未取得".
                var sc = new ServiceController("WinDefend");
                info.DefenderStatus = sc.Status == ServiceControllerStatus.Running
                    ? "有効" : "停止";
            }
            catch { info.DefenderStatus = "未取得"; }

            try
            {
                var searcher = new ManagementObjectSearcher(
                    @"root\Microsoft\Windows\Defender",
                    "SELECT RealTimeProtectionEnabled FROM MSFT_MpComputerStatus");
                // Reads the Defender namespace directly; a null flag is reported as disabled, and
                // with several rows the last one wins.
                foreach (ManagementObject o in searcher.Get())
                {
                    var val = o["RealTimeProtectionEnabled"];
                    info.DefenderRealtime = val != null && (bool)val ? "有効" : "無効";
                }
            }
            catch { info.DefenderRealtime = "未取得"; }

            try
            {
                var searcher = new ManagementObjectSearcher(
                        @"root\CIMv2\Security\MicrosoftTpm",
                        "SELECT SpecVersion FROM Win32_Tpm");

                // A SpecVersion starting with "2" collapses to "2.0"; any other string, including
                // an empty one, is stored as it stands.
                foreach (ManagementObject o in searcher.Get())
                {
                    string spec = o["SpecVersion"]?.ToString() ?? "";
                    info.TpmVersion = spec.StartsWith("2") ? "2.0" : spec;
                }

                // Zero rows leave the field at "未取得", which is then reported as no TPM; a WMI
                // error takes the same path through the catch.
                if (info.TpmVersion == "未取得")
                    info.TpmVersion = "非搭載";
            }
            catch
            {
                // 取得失敗＝TPMなし確定じゃなく「チップ未発見」扱い
                info.TpmVersion = "非搭載";
            }

            try
            {
                // A missing key, as on legacy-BIOS boot, gives a null value and therefore "無効"; a
                // value that is not a boxed int makes the cast throw and ends as "未取得".
                var key = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\SecureBoot\State");
                var val = key?.GetValue("UEFISecureBootEnabled");
                info.SecureBoot = val != null && (int)val == 1 ? "有効" : "無効";
            }
            catch { info.SecureBoot = "未取得"; }

            try
            {
                var searcher = new ManagementObjectSearcher(
                    @"root\StandardCimv2",
                    "SELECT Enabled FROM MSFT_NetFirewallProfile");

                // Profiles are reduced to two flags: all enabled gives "有効", a mix gives "一部有効",
                // and all disabled gives "無効"; a null Enabled value counts as disabled.
                bool anyOn = false;
                bool anyOff = false;

                foreach (ManagementObject o in searcher.Get())
                {
                    var val = o["Enabled"];

                    if (val != null && (bool)val)
                        anyOn = true;
                    else
                        anyOff = true;
                }

                // When WMI returns no profiles the field is left as it was, so the fallbacks below
                // run only if that earlier value is "未取得".
                if (anyOn || anyOff)
                {
                    info.WindowsFirewall = anyOn && !anyOff ? "有効"
                        : anyOn ? "一部有効"
                        : "無効";
                }
            }
            catch { info.WindowsFirewall = "未取得"; }

            // Server/Core・WMI双方が取得不可の場合の順次フォールバック
            if (info.WindowsFirewall == "未取得")
                info.WindowsFirewall = TryGetFirewallStateViaNetsh();
            if (info.WindowsFirewall == "未取得")
                info.WindowsFirewall = TryGetFirewallStateViaRegistry();
            if (info.WindowsFirewall == "未取得")
                info.WindowsFirewall = TryGetFirewallStateViaPowerShell();
        }

        /// <summary>
        /// netsh の各プロファイルから ON/有効、OFF/無効 を集約する
        /// </summary>
        private static string TryGetFirewallStateViaNetsh()
        {
            try
            {
                // Output is decoded as UTF-8 and parsed line by line, so both English and
                // localized netsh output are handled by ApplyFirewallStateFromLine.
                var psi = new ProcessStartInfo("netsh.exe", "advfirewall show allprofiles state")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                using var proc = Process.Start(psi);
                if (proc == null) return "未取得";

                string stdout = proc.StandardOutput.ReadToEnd();
                // ReadToEnd already waits for the output stream to close, and the wait is bounded
                // at eight seconds before the exit code is read.
                proc.WaitForExit(8000);

                // A non-zero exit or empty output is treated as no answer so the next fallback is
                // tried.
                if (proc.ExitCode != 0 || string.IsNullOrWhiteSpace(stdout))
                    return "未取得";

                bool anyOn = false;
                bool anyOff = false;

                // Splitting on '\n' leaves a trailing '\r' on each line, which the Trim inside
                // ApplyFirewallStateFromLine removes.
                foreach (string line in stdout.Split('\n'))
                    ApplyFirewallStateFromLine(line, ref anyOn, ref anyOff);

                if (anyOn && !anyOff) return "有効";
                if (anyOn && anyOff) return "一部有効";
                if (anyOff) return "無効";
            }
            catch { }

            return "未取得";
        }

        /// <summary>
        /// Example: "State: ON" yields value "ON" and sets anyOn; a section header ending in a
        /// colon yields an empty value and changes neither flag; a line with no colon that does not
        /// start with the state label is ignored.
        /// </summary>
        private static void ApplyFirewallStateFromLine(string line, ref bool anyOn, ref bool anyOff)
        {
            string t = line.Trim();
            if (t.Length == 0)
                return;

            string value;
            // State lines take the text after the last colon, or the whole line when there is
            // none; any other line must contain a colon to be considered.
            if (t.StartsWith("状態", StringComparison.Ordinal) ||
                t.StartsWith("State", StringComparison.OrdinalIgnoreCase))
            {
                int colon = t.LastIndexOf(':');
                // Falls back to the full-width colon used in Japanese output.
                if (colon < 0) colon = t.LastIndexOf('：');
                value = colon >= 0 ? t[(colon + 1)..].Trim() : t;
            }
            else
            {
                int colon = t.LastIndexOf(':');
                if (colon < 0) colon = t.LastIndexOf('：');
                if (colon < 0)
                    return;
                value = t[(colon + 1)..].Trim();
            }

            // A value counts as on for ON, Yes, or text containing "有効" without "無効", so a single
            // value never sets both flags.
            if (value.Equals("ON", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("Yes", StringComparison.OrdinalIgnoreCase) ||
                (value.Contains("有効", StringComparison.Ordinal) &&
                 !value.Contains("無効", StringComparison.Ordinal)))
            {
                anyOn = true;
            }

            if (value.Equals("OFF", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("No", StringComparison.OrdinalIgnoreCase) ||
                value.Contains("無効", StringComparison.Ordinal))
            {
                anyOff = true;
            }
        }

        /// <summary>
        /// A DWORD usually arrives as int; numeric strings are parsed, and any other type, such as
        /// a binary value, counts as disabled. Example: "1" gives true and "0" gives false.
        /// </summary>
        private static bool IsFirewallRegistryEnabled(object val)
        {
            return val switch
            {
                int n => n != 0,
                uint u => u != 0,
                long l => l != 0,
                string s when int.TryParse(s, out int p) => p != 0,
                _ => false
            };
        }

        /// <summary>
        /// SharedAccess\Parameters の FirewallPolicy 配下（プロファイルキー名は OS・サーバーコアで異なる）を直接読む
        /// </summary>
        private static string TryGetFirewallStateViaRegistry()
        {
            try
            {
                // Three profile keys are read; a missing key or missing Enable value is skipped
                // rather than counted as off.
                string[] profileKeys =
                {
                    "DomainProfile",
                    "StandardProfile",
                    "PublicProfile"
                };

                bool anyOn = false;
                bool anyOff = false;

                foreach (string keyName in profileKeys)
                {
                    using var rk = Registry.LocalMachine.OpenSubKey(
                        @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\" + keyName);
                    var val = rk?.GetValue("Enable");
                    if (val == null)
                        continue;
                    if (IsFirewallRegistryEnabled(val))
                        anyOn = true;
                    else
                        anyOff = true;
                }

                // No readable profile leaves both flags false, and the method returns "未取得" so the
                // PowerShell fallback runs.
                if (anyOn || anyOff)
                {
                    if (anyOn && !anyOff) return "有効";
                    if (anyOn && anyOff) return "一部有効";
                    if (anyOff) return "無効";
                }
            }
            catch { }

            return "未取得";
        }

        private static string TryGetFirewallStateViaPowerShell()
        {
            try
            {
                // The command prints the profiles' Enabled values joined by commas, for example
                // "True,True,False", which the loop below turns into anyOn and anyOff and so
                // "一部有効".
                var psi = new ProcessStartInfo(
                    "powershell.exe",
                    "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command " +
                    "\"(Get-NetFirewallProfile -ErrorAction Stop | Select-Object -ExpandProperty Enabled) -join ','\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                using var proc = Process.Start(psi);
                if (proc == null) return "未取得";

                string stdout = proc.StandardOutput.ReadToEnd().Trim();
                proc.WaitForExit(8000);

                if (proc.ExitCode != 0 || string.IsNullOrWhiteSpace(stdout))
                    return "未取得";

                bool anyOn = false;
                bool anyOff = false;

                // Both True/False and 1/0 are accepted, because the Enabled property can be
                // printed either way.
                foreach (string part in stdout.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    if (part.Equals("True", StringComparison.OrdinalIgnoreCase) || part == "1")
                        anyOn = true;
                    if (part.Equals("False", StringComparison.OrdinalIgnoreCase) || part == "0")
                        anyOff = true;
                }

                if (anyOn && !anyOff) return "有効";
                if (anyOn && anyOff) return "一部有効";
                if (anyOff) return "無効";
            }
            catch { }

            return "未取得";
        }

        //--------------------------------
        // ネットワーク
        //--------------------------------

        private void GetNetworkInfo(SystemInfo info)
        {
            // DNS取得
            try
            {
                // Takes the first interface that is up, not loopback and has at least one DNS
                // server, and reports that interface's first server address only.
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up) continue;
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    var props = ni.GetIPProperties();
                    var dns = props.DnsAddresses;
                    if (dns.Count > 0)
                    {
                        info.DnsServer = dns[0].ToString();
                        // DHCP確認
                        info.DnsMode = "自動取得（DHCP）";
                        break;
                    }
                }
            }
            catch { info.DnsServer = "未取得"; }

            // プロキシ確認
            try
            {
                // Per-user proxy settings: ProxyEnable is cast to int, so a value of another type
                // throws and the catch writes "未取得".
                var proxyKey = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
                var proxyEnable = proxyKey?.GetValue("ProxyEnable");
                var proxyServer = proxyKey?.GetValue("ProxyServer")?.ToString();

                if (proxyEnable != null && (int)proxyEnable == 1)
                {
                    info.ProxyEnabled = "有効";
                    info.ProxyAddress = proxyServer ?? "未取得";
                }
                else
                {
                    info.ProxyEnabled = "無効";
                    info.ProxyAddress = "なし";
                }
            }
            catch { info.ProxyEnabled = "未取得"; }
            // WinHTTPプロキシ（システムレベル・Office等はこちらを使用）
            try
            {
                var winHttpKey = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Connections");
                // The system WinHTTP proxy is read from a binary blob: a flag word at offset 8
                // whose 0x02 bit means an explicit proxy, a length at offset 12, and UTF-16 text
                // from offset 16.
                var winHttpSettings = winHttpKey?.GetValue("WinHttpSettings") as byte[];
                if (winHttpSettings != null && winHttpSettings.Length >= 16)
                {
                    // WinHttpSettingsのフラグ: オフセット8バイトにフラグ値
                    // 0x02 = 明示的プロキシ有効
                    uint flags = BitConverter.ToUInt32(winHttpSettings, 8);
                    bool winHttpProxyEnabled = (flags & 0x02) != 0;
                    // A blob with the flag set but nothing after the 16-byte header falls to the
                    // else branch, which marks the WinHTTP proxy as on with an unknown address.
                    if (winHttpProxyEnabled && winHttpSettings.Length > 16)
                    {
                        // プロキシサーバー文字列の長さはオフセット12、本体は16から
                        int len = BitConverter.ToInt32(winHttpSettings, 12);
                        // The length read from the blob is checked against the blob size before
                        // decoding, so a non-positive length skips the address entirely.
                        if (len > 0 && (16 + len) <= winHttpSettings.Length)
                        {
                            string winHttpProxy = Encoding.Unicode.GetString(
                                winHttpSettings, 16, len * 2);
                            // 通常プロキシが無効でもWinHTTPで有効なら追記
                            if (info.ProxyEnabled != "有効")
                            {
                                info.ProxyEnabled = "有効（WinHTTP）";
                                info.ProxyAddress = winHttpProxy;
                            }
                            else
                            {
                                info.ProxyAddress += " / WinHTTP: " + winHttpProxy;
                            }
                        }
                    }
                    else if (winHttpProxyEnabled && info.ProxyEnabled != "有効")
                    {
                        info.ProxyEnabled = "有効（WinHTTP）";
                        info.ProxyAddress = "未取得";
                    }
                }
            }
            catch { }

            // Hostsファイル確認
            try
            {
                var hostsLines = File.ReadAllLines(@"C:\Windows\System32\drivers\etc\hosts");
                int customLines = 0;
                foreach (var line in hostsLines)
                {
                    string trimmed = line.Trim();
                    if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#")) continue;
                    // 127.0.0.1 localhost のみは標準
                    if (trimmed == "127.0.0.1 localhost" ||
                        trimmed == "::1 localhost") continue;
                    customLines++;
                }
                info.HostsStatus = customLines == 0
                    ? "標準"
                    : $"カスタム設定 {customLines} 件";
                // Proxy・Hosts 詳細チェック
                int hostsRedirectIp = 0;
                int hostsBlocked = 0;

                string[] criticalDomains = new[]
                {
                    "windowsupdate.com", "update.microsoft.com",
                    "download.windowsupdate.com", "windowsupdate.microsoft.com",
                    "wustat.windows.com", "ntservicepack.microsoft.com",
                    "microsoftupdate.com", "defender.microsoft.com",
                    "smartscreen.microsoft.com", "crl.microsoft.com",
                    "ocsp.msocsp.com", "login.microsoftonline.com"
                };

                try
                {
                    // Builds the hosts path from the system folder rather than reusing the fixed
                    // path above; the inner try means a failure here leaves both counters at zero
                    // and still reaches the warning block.
                    string hostsPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.System),
                        @"drivers\etc\hosts");
                    if (File.Exists(hostsPath))
                    {
                        var lines = File.ReadAllLines(hostsPath);
                        foreach (var line in lines)
                        {
                            string t = line.Trim();
                            if (string.IsNullOrEmpty(t) || t.StartsWith("#") || t.StartsWith(";"))
                                continue;

                            var parts = t.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            // Lines with fewer than two tokens are skipped; only the second token
                            // is classified, so extra host names on the same line are not checked.
                            if (parts.Length < 2) continue;

                            string ip = parts[0];
                            string domain = parts[1].ToLowerInvariant();

                            if (ip.StartsWith("127.") || ip == "0.0.0.0" || ip == "::1")
                            {
                                // Contains lets subdomains match, so "a.update.microsoft.com" also
                                // counts as blocked.
                                if (Array.Exists(criticalDomains, d => domain.Contains(d)))
                                    hostsBlocked++;
                            }
                            else
                            {
                                hostsRedirectIp++;
                            }
                        }
                    }
                }
                catch { }

                {
                    // The proxy reason is added only for the exact "有効" value; a redirect outranks
                    // blocked entries, so only one hosts reason appears, and NetworkWarn stays
                    // untouched when there is no reason.
                    var reasons = new System.Collections.Generic.List<string>();
                    if (info.ProxyEnabled == "有効")
                        reasons.Add("Proxyが有効（" + info.ProxyAddress + "）");
                    if (hostsRedirectIp > 0)
                        reasons.Add($"Hostsファイルで外部IPへリダイレクト {hostsRedirectIp} 件（危険）");
                    else if (hostsBlocked > 0)
                        reasons.Add($"Hostsファイルで重要ドメインをブロック {hostsBlocked} 件");
                    if (reasons.Count > 0)
                    {
                        info.NetworkWarn = true;
                        info.NetworkWarnReason = string.Join("・", reasons);
                    }
                }
            }
            catch { info.HostsStatus = "未取得"; }
        }

        private void GetNetworkConnections(SystemInfo info)
        {
            // ★ネットワーク通信の詳細取得
            try
            {
                var connections = new System.Collections.Generic.List<NetworkConnection>();

                // TCP接続一覧取得
                int tcpSize = 0;
                // Standard two-call pattern: the first call with a null buffer returns the
                // required size, which is then allocated. Address family 2 is IPv4, so IPv6
                // connections are not listed.
                GetExtendedTcpTable(IntPtr.Zero, ref tcpSize, false, 2,
                    TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);
                IntPtr tcpPtr = Marshal.AllocHGlobal(tcpSize);
                try
                {
                    if (GetExtendedTcpTable(tcpPtr, ref tcpSize, false, 2,
                        TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0) == 0)
                    {
                        // The table starts with a 4-byte row count, followed by fixed-size rows
                        // laid out like MIB_TCPROW_OWNER_PID.
                        int count = Marshal.ReadInt32(tcpPtr);
                        IntPtr rowPtr = tcpPtr + 4;
                        int rowSize = Marshal.SizeOf<MIB_TCPROW_OWNER_PID>();

                        // Caches process names per PID so a process holding many connections is
                        // looked up once; a PID that cannot be opened is cached as "PID:n".
                        var processCache = new System.Collections.Generic.Dictionary<uint, string>();

                        for (int i = 0; i < count; i++)
                        {
                            var row = Marshal.PtrToStructure<MIB_TCPROW_OWNER_PID>(rowPtr + i * rowSize);

                            // ESTABLISHED状態のみ
                            if (row.dwState != 5) continue;

                            byte[] remoteBytes = BitConverter.GetBytes(row.dwRemoteAddr);
                            if (remoteBytes[0] == 0 || remoteBytes[0] == 127) continue; // ローカル除外

                            string remoteIp = $"{remoteBytes[0]}.{remoteBytes[1]}.{remoteBytes[2]}.{remoteBytes[3]}";
                            // Ports sit in the low 16 bits in network order. Example: port 443
                            // (0x01BB) reads as 0xBB01, and NetworkToHostOrder swaps it back to
                            // 443.
                            ushort remotePort = (ushort)IPAddress.NetworkToHostOrder(
                                (short)row.dwRemotePort);

                            // プロセス名取得
                            string procName = "不明";
                            uint pid = row.dwOwningPid;
                            if (!processCache.TryGetValue(pid, out string? cachedName))
                            {
                                try { cachedName = Process.GetProcessById((int)pid).ProcessName; }
                                catch { cachedName = $"PID:{pid}"; }
                                processCache[pid] = cachedName;
                            }
                            procName = cachedName ?? "不明";

                            // 分類
                            string category = ClassifyConnection(procName, remotePort);

                            connections.Add(new NetworkConnection
                            {
                                ProcessName = procName,
                                RemoteAddress = remoteIp,
                                LocalPort = ((ushort)IPAddress.NetworkToHostOrder((short)row.dwLocalPort)).ToString(),
                                RemotePort = remotePort.ToString(),
                                Protocol = "TCP",
                                State = "Established",
                                Category = category
                            });
                        }
                    }
                }
                finally { Marshal.FreeHGlobal(tcpPtr); }

                // UDP接続一覧（Listeningポートのみ取得して外部通信推定）
                int udpSize = 0;
                // Same sizing pattern for UDP; UDP rows carry only a local endpoint, so these
                // entries describe listening sockets, not remote peers.
                GetExtendedUdpTable(IntPtr.Zero, ref udpSize, false, 2,
                    UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0);
                IntPtr udpPtr = Marshal.AllocHGlobal(udpSize);
                try
                {
                    if (GetExtendedUdpTable(udpPtr, ref udpSize, false, 2,
                        UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0) == 0)
                    {
                        int count = Marshal.ReadInt32(udpPtr);
                        IntPtr rowPtr = udpPtr + 4;
                        int rowSize = Marshal.SizeOf<MIB_UDPROW_OWNER_PID>();

                        var processCache = new System.Collections.Generic.Dictionary<uint, string>();

                        for (int i = 0; i < count; i++)
                        {
                            var row = Marshal.PtrToStructure<MIB_UDPROW_OWNER_PID>(rowPtr + i * rowSize);

                            byte[] localBytes = BitConverter.GetBytes(row.dwLocalAddr);
                            if (localBytes[0] == 127) continue;

                            ushort localPort = (ushort)IPAddress.NetworkToHostOrder(
                                (short)row.dwLocalPort);

                            // よく使われるポートは除外
                            var knownPorts = new System.Collections.Generic.HashSet<ushort>
                            {
                                137, 138, 500, 4500, 5355, 5353, 1900, 3702, 5004, 5005
                            };
                            // Ports in this set are skipped, so the list leaves out traffic such
                            // as name resolution and discovery protocols.
                            if (knownPorts.Contains(localPort)) continue;

                            uint pid = row.dwOwningPid;
                            if (!processCache.TryGetValue(pid, out string? cachedName))
                            {
                                try { cachedName = Process.GetProcessById((int)pid).ProcessName; }
                                catch { cachedName = $"PID:{pid}"; }
                                processCache[pid] = cachedName;
                            }

                            string procName = cachedName ?? "不明";

                            // Windows標準プロセスは除外
                            string[] systemProcs = { "system", "svchost", "lsass", "wininit", "services" };
                            // Matches the lower-cased process name exactly against the listed
                            // system processes; a "PID:n" placeholder never matches and is kept.
                            if (Array.Exists(systemProcs, p => procName.ToLowerInvariant() == p)) continue;

                            connections.Add(new NetworkConnection
                            {
                                ProcessName = procName,
                                RemoteAddress = "UDP",
                                LocalPort = localPort.ToString(),
                                RemotePort = "0",
                                Protocol = "UDP",
                                State = "Listening",
                                Category = ClassifyConnection(procName, 0)
                            });
                        }
                    }
                }
                finally { Marshal.FreeHGlobal(udpPtr); }

                // On success both fields are set together; the catch sets only the count to zero
                // and leaves Connections as it was.
                info.Connections = connections;
                info.ActiveConnections = connections.Count;
            }
            catch { info.ActiveConnections = 0; }
        }

        /// <summary>
        /// Process name is tested before port, so a listed browser on port 80 is "ブラウザ", while an
        /// unknown process on 443 is "HTTPS". UDP rows pass port 0, so an unlisted UDP process ends
        /// as "その他".
        /// </summary>
        private string ClassifyConnection(string procName, ushort remotePort)
        {
            string p = procName.ToLowerInvariant();

            if (p is "chrome" or "msedge" or "firefox" or "vivaldi" or "opera"
                   or "brave" or "iexplore")
                return "ブラウザ";
            if (p is "svchost" or "wuauclt" or "usoclient" or "musnotification")
                return "Windows / システム";
            if (p is "msmpeng" or "securityhealthservice" or "mssense")
                return "セキュリティ";
            if (p.StartsWith("microsoft") ||
                p is "onedrive" or "teams" or "outlook" or "searchhost")
                return "Microsoft アプリ";
            if (remotePort == 443) return "HTTPS";
            if (remotePort == 80) return "HTTP";
            if (remotePort == 53) return "DNS";
            return "その他";
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern int GetExtendedTcpTable(
            IntPtr pTcpTable, ref int pdwSize, bool bOrder,
            int ulAf, TCP_TABLE_CLASS tableClass, uint reserved);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern int GetExtendedUdpTable(
            IntPtr pUdpTable, ref int pdwSize, bool bOrder,
            int ulAf, UDP_TABLE_CLASS tableClass, uint reserved);

        /// <summary>
        /// Member order gives the values 0 to 5 expected by the native call, so
        /// TCP_TABLE_OWNER_PID_ALL must stay fifth from zero.
        /// </summary>
        enum TCP_TABLE_CLASS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
        }

        /// <summary>
        /// Same rule: UDP_TABLE_OWNER_PID must stay value 1.
        /// </summary>
        enum UDP_TABLE_CLASS
        {
            UDP_TABLE_BASIC,
            UDP_TABLE_OWNER_PID,
            UDP_TABLE_OWNER_MODULE
        }

        /// <summary>
        /// Six uints in sequence (24 bytes) mirror the native row; Marshal.SizeOf of this struct
        /// sets the stride used to step through the table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_TCPROW_OWNER_PID
        {
            public uint dwState;
            public uint dwLocalAddr;
            public uint dwLocalPort;
            public uint dwRemoteAddr;
            public uint dwRemotePort;
            public uint dwOwningPid;
        }

        /// <summary>
        /// Three uints (12 bytes) mirror the native UDP row used for stepping through the UDP
        /// table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_UDPROW_OWNER_PID
        {
            public uint dwLocalAddr;
            public uint dwLocalPort;
            public uint dwOwningPid;
        }

        //--------------------------------
        // SMART情報
        //--------------------------------

        private void GetSmartInfo(SystemInfo info)
        {
            // まずIOCTLで直接SMART取得を試み、取れない項目はWMIで補完する
            bool direct = GetSmartDirect(info);
            // failure predict
            if (!direct || info.SmartStatus == "未取得")
            {
                // WMI failure prediction is consulted only when the direct read failed or left the
                // status empty; a Reason of 0 is normal, and a value that is not a boxed uint
                // throws into the catch.
                try
                {
                    foreach (ManagementObject o in new ManagementObjectSearcher(
                        @"root\WMI", "SELECT * FROM MSStorageDriver_FailurePredictStatus").Get())
                    {
                        var val = o["Reason"];
                        info.SmartStatus = val != null && (uint)val == 0 ? "正常" : "要確認";
                        break;
                    }
                }
                catch { }
            }

            // Runs when hours or temperature are still missing. Power-on hours from this class
            // replace any earlier value when positive, while power cycles and temperature are
            // written only into empty fields; only the first row is used.
            if (info.SmartPowerOnHours == "未取得" || info.DiskTemperature == "未取得")
            {
                try
                {
                    // MSFT_StorageReliabilityCounterはWindows 10 1809以降のNVMe SSDで利用可能
                    // WMI経由のため管理者権限不要で温度・通電時間を取得できる
                    var searcher = new ManagementObjectSearcher(
                        @"root\Microsoft\Windows\Storage",
                        "SELECT * FROM MSFT_StorageReliabilityCounter");
                    foreach (ManagementObject o in searcher.Get())
                    {
                        // PowerOnHours
                        var powerOnHours = o["PowerOnHours"];
                        if (powerOnHours != null)
                        {
                            ulong hrs = Convert.ToUInt64(powerOnHours);
                            if (hrs > 0)
                                info.SmartPowerOnHours = $"{hrs:N0} 時間";
                        }
                        // StartStopCycleCount（電源ON/OFF回数）
                        var cycles = o["StartStopCycleCount"];
                        if (cycles != null && info.SmartPowerCycles == "未取得")
                        {
                            uint cnt = Convert.ToUInt32(cycles);
                            if (cnt > 0) info.SmartPowerCycles = $"{cnt:N0} 回";
                        }
                        // Temperature
                        var temp = o["Temperature"];
                        if (temp != null && info.DiskTemperature == "未取得")
                        {
                            uint t = Convert.ToUInt32(temp);
                            if (t > 0)
                            {
                                info.DiskTemperature = $"{t}°C";
                                info.DiskTemperatureSource = "WMI MSFT_StorageReliabilityCounter";
                            }
                        }
                        // Having read a reliability row at all is taken as a normal status if
                        // nothing set a status before.
                        if (info.SmartStatus == "未取得")
                            info.SmartStatus = "正常";
                        break;
                    }
                }
                catch { }
            }

            // ★WMI MSStorageDriver_ATAPISmartData からSMART属性を読み取り（SATA向けフォールバック）
            if (info.SmartPowerOnHours == "未取得" || info.DiskTemperature == "未取得")
            {
                // SATA fallback: the vendor-specific array must span at least 362 bytes, the full
                // 30-entry attribute table, before it is parsed, and ParseSmartData then fills
                // only the fields still empty.
                try
                {
                    var searcher = new ManagementObjectSearcher(
                        @"root\WMI",
                        "SELECT * FROM MSStorageDriver_ATAPISmartData");
                    foreach (ManagementObject o in searcher.Get())
                    {
                        var data = o["VendorSpecific"] as byte[];
                        if (data != null && data.Length >= 362)
                            ParseSmartData(data, info);
                        if (info.SmartStatus == "未取得")
                            info.SmartStatus = "正常";
                        break;
                    }
                }
                catch { }
            }
            // 健康度ステータス（MSFT_Disk）
            if (info.SmartStatus == "未取得")
            {
                // Last health source: HealthStatus 0 gives "正常" and any other value "要確認"; a null
                // value stops the loop without setting anything.
                try
                {
                    var searcher = new ManagementObjectSearcher(
                        @"root\Microsoft\Windows\Storage",
                        "SELECT * FROM MSFT_Disk");
                    foreach (ManagementObject o in searcher.Get())
                    {
                        var health = o["HealthStatus"];
                        if (health == null) break;
                        uint h = Convert.ToUInt32(health);
                        info.SmartStatus = h == 0 ? "正常" : "要確認";
                        break;
                    }
                }
                catch { }
            }
            // "取得不可" marks that every source was tried and none gave a status, distinct from the
            // initial empty marker.
            if (info.SmartStatus == "未取得")
                info.SmartStatus = "取得不可";
        }

        /// <summary>
        /// Appends timestamped lines to Logs\diag_debug.txt under the application folder, creating
        /// the folder if needed; every error is swallowed so logging cannot stop a diagnostic step.
        /// </summary>
        static void DebugLog(string message)
        {
            try
            {
                string dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
                System.IO.File.AppendAllText(System.IO.Path.Combine(dir, "diag_debug.txt"),
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}\n",
                    System.Text.Encoding.UTF8);
            }
            catch { }
        }
        /// <summary>
        /// Tries 13 opens in order: PhysicalDrive0-3 read/write, PhysicalDrive0-1 read-only,
        /// volumes C-F read/write, C-D read-only, then C: with no access rights, which still allows
        /// device-query control codes. The first handle on which TrySmartOnHandle succeeds ends the
        /// search, so the data can come from whichever drive answers first, not necessarily drive
        /// 0.
        /// </summary>
        private bool GetSmartDirect(SystemInfo info)
        {
            var paths = new System.Collections.Generic.List<(string Path, uint Access)>();
            for (int i = 0; i < 4; i++)
                paths.Add(($@"\\.\PhysicalDrive{i}", GENERIC_READ_SMART | GENERIC_WRITE_SMART));
            for (int i = 0; i < 2; i++)
                paths.Add(($@"\\.\PhysicalDrive{i}", GENERIC_READ_SMART));
            foreach (char drv in new[] { 'C', 'D', 'E', 'F' })
                paths.Add(($@"\\.\{drv}:", GENERIC_READ_SMART | GENERIC_WRITE_SMART));
            foreach (char drv in new[] { 'C', 'D' })
                paths.Add(($@"\\.\{drv}:", GENERIC_READ_SMART));
            paths.Add((@"\\.\C:", 0));
            foreach (var (path, access) in paths)
            {
                try
                {
                    IntPtr hDrive = CreateFileForSmart(path, access,
                        FILE_SHARE_READ_SMART | FILE_SHARE_WRITE_SMART,
                        IntPtr.Zero, OPEN_EXISTING_SMART, 0, IntPtr.Zero);
                    // Both zero and -1 are treated as failure; the Win32 error is logged and the
                    // next candidate tried.
                    if (hDrive == IntPtr.Zero || hDrive == new IntPtr(-1))
                    {
                        int win32 = Marshal.GetLastWin32Error();
                        DebugLog($"GetSmartDirect: CreateFile失敗 path={path} access={access} Win32Error={win32}");
                        continue;
                    }
                    // The finally closes the handle on every path, including the early return on
                    // success.
                    try
                    {
                        if (TrySmartOnHandle(hDrive, info))
                        { DebugLog($"GetSmartDirect: 成功 path={path}"); return true; }
                    }
                    finally { CloseHandleSmart(hDrive); }
                }
                catch (Exception ex) { DebugLog($"GetSmartDirect: 例外 path={path} {ex.GetType().Name}: {ex.Message}"); }
            }
            DebugLog("GetSmartDirect: 全attempt失敗");
            return false;
        }

        //当ファイル内専用の構造体
        [StructLayout(LayoutKind.Sequential)]
        private struct ATA_PASS_THROUGH_EX
        {
            public ushort Length;
            public ushort AtaFlags;
            public byte PathId;
            public byte TargetId;
            public byte Lun;
            public byte ReservedAsUchar;
            public uint DataTransferLength;
            public uint TimeOutValue;
            public uint ReservedAsUlong;
            public IntPtr DataBufferOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] PreviousTaskFile;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] CurrentTaskFile;
        }

        //当ファイル内専用（CreateFileで取得したHANDLEを使い回す）
        private bool TrySmartOnHandle(IntPtr hDrive, SystemInfo info)
        {
            // ① NVMe StorageQuery Property（NVMe SSD）
            // IOCTL_STORAGE_QUERY_PROPERTY / PropertyId=49 でSMART Health Log直取得
            bool nvmeOk = GetNvmeSmartLog(hDrive, info);
            DebugLog($"TrySmartOnHandle: NVMe StorageQuery nvmeOk={nvmeOk} SmartPowerOnHours={info.SmartPowerOnHours}");
            // Success needs both a parsed log and power-on hours; a log that parsed but whose
            // hours were out of range falls through to the next method while keeping the fields it
            // already filled.
            if (nvmeOk && info.SmartPowerOnHours != "未取得") return true;

            // ① NVMe IOCTL_STORAGE_PROTOCOL_COMMAND（NVMe SSD フォールバック）
            bool nvmeOk2 = GetNvmeSmartLogViaProtocolCommand(hDrive, info);
            DebugLog($"TrySmartOnHandle: NVMe ProtocolCommand nvmeOk2={nvmeOk2} SmartPowerOnHours={info.SmartPowerOnHours}");
            // The protocol-command path is the second NVMe attempt and uses the same success rule.
            if (nvmeOk2 && info.SmartPowerOnHours != "未取得") return true;

            //② ATA ドライブ：IOCTL_ATA_PASS_THROUGH
            foreach (byte smartCmd in new byte[] { SMART_READ_DATA })
            {
                // ATA pass-through: at least 362 bytes are needed to cover the attribute table,
                // and the handle counts as a success only if power-on hours were found.
                byte[]? ataData = SendAtaSmartCommand(hDrive, smartCmd);
                DebugLog($"TrySmartOnHandle: ATA PassThrough ataData={(ataData == null ? "null" : ataData.Length.ToString())}");
                if (ataData != null && ataData.Length >= 362)
                {
                    ParseSmartData(ataData, info);
                    if (info.SmartPowerOnHours != "未取得") return true;
                }
            }

            // ③ DFP_RECEIVE_DRIVE_DATA（SATA SSD / HDD）
            foreach (byte target in new byte[] { 0xA0, 0xB0 })
            {
                // The legacy SMART receive call is tried with drive-head value 0xA0 and then 0xB0,
                // and it sets the matching drive number from the same value.
                byte[]? dfpData = SendSmartReceiveDriveData(hDrive, target);
                DebugLog($"TrySmartOnHandle: DFP_RECEIVE_DRIVE_DATA target=0x{target:X2} dfpData={(dfpData == null ? "null" : dfpData.Length.ToString())}");
                if (dfpData != null && dfpData.Length >= 362)
                {
                    ParseSmartData(dfpData, info);
                    if (info.SmartPowerOnHours != "未取得") return true;
                }
            }

            // ④ StorageDeviceSmartDataProperty
            // IOCTL_STORAGE_QUERY_PROPERTY / PropertyId=11 でSMART直接取得
            GetSmartDataProperty(hDrive, info);
            // Last step on this handle: success if hours were found, or if any earlier partial
            // parse on this handle set a status, since both parsers can mark the status normal
            // without finding hours.
            DebugLog($"TrySmartOnHandle: StorageDeviceSmartDataProperty後 SmartPowerOnHours={info.SmartPowerOnHours}");
            if (info.SmartPowerOnHours != "未取得") return true;
            if (info.SmartStatus != "未取得") return true;

            return false;
        }
        private void GetSmartDataProperty(IntPtr hDrive, SystemInfo info)
        {
            // StorageDeviceSmartDataProperty = 11
            try
            {
                // An 8-byte query: PropertyId 11 in the first four bytes and a zero query type,
                // which is a standard query, in the next four.
                byte[] query = new byte[8];
                BitConverter.GetBytes(11u).CopyTo(query, 0); // PropertyId=11

                IntPtr pQuery = Marshal.AllocHGlobal(query.Length);
                IntPtr pData = Marshal.AllocHGlobal(4096);
                try
                {
                    Marshal.Copy(query, 0, pQuery, query.Length);
                    for (int i = 0; i < 4096; i++) Marshal.WriteByte(pData, i, 0);

                    if (!DeviceIoControl(hDrive, IOCTL_STORAGE_QUERY_PROPERTY,
                        pQuery, (uint)query.Length, pData, 4096, out uint retSize, IntPtr.Zero))
                        return;

                    // Replies under 10 bytes are ignored.
                    if (retSize < 10) return;

                    // ヘッダ(8bytes)の後にSMARTデータ
                    int headerOffset = 8;
                    // The reply must be longer than the 8-byte header plus the 362-byte attribute
                    // table; everything after the header is parsed as the table. Example: 520
                    // bytes returned gives a 512-byte array.
                    if (retSize > (uint)(headerOffset + 362))
                    {
                        byte[] smartData = new byte[retSize - headerOffset];
                        Marshal.Copy(pData + headerOffset, smartData, 0, smartData.Length);
                        if (smartData.Length >= 362)
                            ParseSmartData(smartData, info);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pQuery);
                    Marshal.FreeHGlobal(pData);
                }
            }
            catch { }
        }
        private bool GetNvmeSmartLogViaProtocolCommand(IntPtr hDrive, SystemInfo info)
        {
            // 656 bytes = 80-byte request header + 64-byte NVMe command + 512-byte log page; the
            // driver writes the reply into the same block.
            IntPtr buffer = Marshal.AllocHGlobal(656);
            try
            {
                for (int i = 0; i < 656; i++) Marshal.WriteByte(buffer, i, 0);
                Marshal.WriteInt32(buffer, 0, 1);       // Version
                Marshal.WriteInt32(buffer, 4, 80);      // Length
                Marshal.WriteInt32(buffer, 8, 3);       // ProtocolType=NVMe
                Marshal.WriteInt32(buffer, 12, 0);      // Flags=Request
                Marshal.WriteInt32(buffer, 24, 64);     // CommandLength=64
                Marshal.WriteInt32(buffer, 28, 0);      // ErrorInfoLength=0
                Marshal.WriteInt32(buffer, 32, 0);      // DataToDeviceLength=0
                Marshal.WriteInt32(buffer, 36, 512);    // DataFromDeviceLength=512
                Marshal.WriteInt32(buffer, 40, 10);     // TimeOutValue=10sec
                Marshal.WriteInt32(buffer, 44, 0);      // ErrorInfoOffset=0
                Marshal.WriteInt32(buffer, 48, 0);      // DataToDeviceOffset=0
                Marshal.WriteInt32(buffer, 52, 144);    // DataFromDeviceOffset=80+64

                int off = 80;
                // The command starts at offset 80; its first byte is the admin opcode and the
                // namespace id is set to all ones.
                Marshal.WriteByte(buffer, off, 2);      // NVMe Admin cmd
                Marshal.WriteInt32(buffer, off + 4, -1);// NSID=-1 (0xFFFFFFFF)
                // Command dword 10 holds the number of dwords minus one in its high half and the
                // log page id in its low half: 512 / 4 - 1 = 127, so (127 << 16) | 2 = 0x007F0002.
                // Offset 40 within the command is dword 10.
                int cdw10 = ((512 / 4 - 1) << 16) | (int)NVMeLogPageSmartHealth;
                Marshal.WriteInt32(buffer, off + 40, cdw10);

                if (!DeviceIoControl(hDrive, IOCTL_STORAGE_PROTOCOL_COMMAND,
                    buffer, 656, buffer, 656, out uint returned, IntPtr.Zero))
                {
                    int win32 = Marshal.GetLastWin32Error();
                    DebugLog($"GetNvmeSmartLogViaProtocolCommand: DeviceIoControl失敗 Win32Error={win32} returned={returned}");
                    return false;
                }
                // ReturnStatus is only logged; success is decided by the returned byte count
                // below.
                int returnStatus = Marshal.ReadInt32(buffer, 16);
                DebugLog($"GetNvmeSmartLogViaProtocolCommand: DeviceIoControl成功 returned={returned} ReturnStatus={returnStatus}");
                // The reply must cover the whole 656-byte block, so a short reply is rejected even
                // when the call itself succeeded.
                if (returned < 656) { DebugLog($"GetNvmeSmartLogViaProtocolCommand: 戻りバイト数不足 returned={returned} 必要={656}"); return false;}
                byte[] logData = new byte[512];
                Marshal.Copy(buffer + 80 + 64, logData, 0, 512);
                ParseNvmeSmartLog(logData, info);
                return true;
            }
            catch (Exception ex) { DebugLog($"GetNvmeSmartLogViaProtocolCommand: 例外 {ex.GetType().Name}: {ex.Message}"); return false; }
            finally { Marshal.FreeHGlobal(buffer); }
        }

        // NVMe SSD 健康度情報をIOCTL_STORAGE_QUERY_PROPERTYで直接取得
        // IOCTL_STORAGE_QUERY_PROPERTYのStorageAdapterProtocolSpecificProperty(49)経由で取得
        private bool GetNvmeSmartLog(IntPtr hDrive, SystemInfo info)
        {
            try
            {
                // Tries SubValue 0 and then 0xFFFFFFFF, stopping at the first that returns a full
                // log.
                bool success = false;

                // SubValue=0 と 0xFFFFFFFF を順に試行
                // バッファ: Header(8B) + STORAGE_PROTOCOL_SPECIFIC_DATA(40B) + DataArea(4096B) = 4144バイト
                foreach (uint subVal in new uint[] { 0, 0xFFFFFFFF })
                {
                    // Layout: an 8-byte query header (PropertyId, zero query type), then a 40-byte
                    // protocol block from offset 8 whose data offset of 40 is relative to that
                    // block, so the log page starts at byte 48.
                    var query = new byte[4144];
                    BitConverter.GetBytes(StorageAdapterProtocolSpecificProperty).CopyTo(query, 0); // PropertyId=49
                    BitConverter.GetBytes(3u).CopyTo(query, 8);   // ProtocolType=3 (NVMe)
                    BitConverter.GetBytes(NVMeDataTypeLogPage).CopyTo(query, 12);    // DataType=2 Log Page
                    BitConverter.GetBytes(NVMeLogPageSmartHealth).CopyTo(query, 16); // ProtocolDataRequestValue=LogPageId
                    BitConverter.GetBytes(subVal).CopyTo(query, 20);                 // ProtocolDataRequestSubValue
                    BitConverter.GetBytes(40u).CopyTo(query, 24);                    // ProtocolDataOffset
                    BitConverter.GetBytes((uint)4096).CopyTo(query, 28);             // ProtocolDataLength

                    IntPtr pQuery = Marshal.AllocHGlobal(4144);
                    try
                    {
                        for (int i = 0; i < 4144; i++) Marshal.WriteByte(pQuery, i, 0);
                        Marshal.Copy(query, 0, pQuery, 4144);

                        bool ok = DeviceIoControl(hDrive, IOCTL_STORAGE_QUERY_PROPERTY,
                            pQuery, 4144, pQuery, 4144, out uint resultSize, IntPtr.Zero);
                        if (!ok)
                        {
                            int win32 = Marshal.GetLastWin32Error();
                            DebugLog($"GetNvmeSmartLog: DeviceIoControl失敗 subValue=0x{subVal:X8} Win32Error={win32} returned={resultSize}");
                        }
                        else
                        {
                            DebugLog($"GetNvmeSmartLog: DeviceIoControl成功 subValue=0x{subVal:X8} returned={resultSize} 必要最小値={8+40+512}");
                        }
                        // 結果: Header(8) + ApspData(40) + LogPageData(512)
                        // ResultSize >= 8 + 40 + 512 = 560なら成功
                        if (ok && resultSize >= (uint)(8 + 40 + 512))
                        {
                            byte[] logData = new byte[512];
                            Marshal.Copy(pQuery + 8 + 40, logData, 0, 512);
                            ParseNvmeSmartLog(logData, info);
                            success = true;
                            break;
                        }
                    }
                    finally { Marshal.FreeHGlobal(pQuery); }
                }
                return success;
            }
            catch { return false; }
        }
        /// <summary>
        /// Needs at least 200 bytes so every fixed offset read below lies inside the array.
        /// SmartStatus is overwritten from the critical warning byte even if another source set it,
        /// whereas temperature, hours, cycles and read/write totals are written only into empty
        /// fields.
        /// </summary>
        private void ParseNvmeSmartLog(byte[] data, SystemInfo info)
        {
            if (data.Length < 200) return;
            info.SmartNvmeLogParsed = true;

            // NVMe SMART Health Log Page 2 の主要フィールド
            // offset 0:  Critical Warning (1byte)
            byte critWarn = data[0];
            info.SmartNvmeCriticalWarning = critWarn;
            info.SmartStatus = critWarn == 0 ? "正常" : "要確認";

            // offset 3:  Available Spare (1byte, %)
            if (data[3] <= 100) info.SmartNvmeAvailableSpare = data[3];

            // offset 4:  Available Spare Threshold (1byte, %)  
            if (data[4] <= 100) info.SmartNvmeAvailableSpareThreshold = data[4];

            // offset 5:  Percentage Used (1byte, %)
            info.SmartPercentageUsed = data[5];

            // offset 1-2: Composite Temperature (2bytes, Kelvin)
            // 摂氏 = Kelvin - 273
            if (info.DiskTemperature == "未取得")
            {
                // The composite temperature is in kelvin and converted by subtracting 273: 310 K
                // gives 37°C. Only 274-422 K is accepted, giving 1-149°C.
                uint tempK = BitConverter.ToUInt16(data, 1);
                if (tempK > 273 && tempK < 423)
                {
                    int tempC = (int)(tempK - 273);
                    info.DiskTemperature = $"{tempC}°C";
                    info.DiskTemperatureSource = "NVMe SMART Log";
                }
            }

            // offset 128-143: Power On Hours (16bytes, little-endian u128 → 下位8バイトで十分)
            if (info.SmartPowerOnHours == "未取得")
            {
                // The 16-byte counter is read through its low eight bytes; values 1-499,999 are
                // accepted, so 12,345 gives "12,345 時間".
                ulong poh = BitConverter.ToUInt64(data, 128);
                if (poh > 0 && poh < 500000)
                    info.SmartPowerOnHours = $"{poh:N0} 時間";
            }

            // offset 112-127: Power Cycles (16bytes)
            if (info.SmartPowerCycles == "未取得")
            {
                // Power cycles are accepted from 1 to 9,999,999.
                ulong cycles = BitConverter.ToUInt64(data, 112);
                if (cycles > 0 && cycles < 10000000)
                    info.SmartPowerCycles = $"{cycles:N0} 回";
            }

            // offset 48-63: Data Units Written (16bytes LE)
            if (info.SmartTotalWritten == "未取得")
            {
                // Written data is converted to bytes by SmartWrittenBytesConverter and stored only
                // when the counter is positive and the conversion succeeds.
                ulong hostWrites = BitConverter.ToUInt64(data, 48);
                if (hostWrites > 0
                    && SmartWrittenBytesConverter.TryNvmeDataUnitsWrittenToBytes(hostWrites, out ulong poWrittenBytes))
                {
                    SmartWrittenBytesConverter.ApplyTotalWrittenFromBytes(info, poWrittenBytes);
                }
            }

            // offset 32-47: Data Units Read (16bytes LE)
            if (info.SmartTotalRead == "未取得")
            {
                ulong hostReads = BitConverter.ToUInt64(data, 32);
                if (hostReads > 0)
                {
                    // Each read unit is taken as 512,000 bytes and converted to binary GB:
                    // 1,000,000 units give 512,000,000,000 bytes, about 476.8, shown as "477 GB";
                    // results outside 0.1 to 2,000,000 are not stored.
                    double gb = (double)hostReads * 512000.0 / 1024.0 / 1024.0 / 1024.0;
                    if (gb > 0.1 && gb < 2000000)
                    {
                        info.SmartTotalRead = $"{gb:N0} GB";
                        info.SmartTotalReadGB = gb;
                    }
                }
            }
            // offset 144: Unsafe Shutdowns (8bytes)
            ulong unsafeShutdowns = BitConverter.ToUInt64(data, 144);
            // Unsafe shutdowns and media errors are stored only below ten million, so a garbage
            // counter leaves the field unchanged.
            if (unsafeShutdowns < 10000000) info.SmartNvmeUnsafeShutdowns = unsafeShutdowns;

            // offset 160: Media and Data Integrity Errors (8bytes)
            ulong mediaErrors = BitConverter.ToUInt64(data, 160);
            if (mediaErrors < 10000000) info.SmartNvmeMediaErrors = mediaErrors;
        }//--------------------------------------------------------------------------------

        /// <summary>
        /// The zeroed 8-byte query asks for the device descriptor; the bus type is read at offset
        /// 16 and value 17 means NVMe. Replies under 20 bytes, or any failure, give false.
        /// </summary>
        private bool CheckIsNvme(IntPtr hDrive)
        {
            try
            {
                byte[] query = new byte[8];
                int outSize = 1024;
                IntPtr pQuery = Marshal.AllocHGlobal(query.Length);
                IntPtr pOut = Marshal.AllocHGlobal(outSize);
                try
                {
                    Marshal.Copy(query, 0, pQuery, query.Length);
                    Marshal.Copy(new byte[outSize], 0, pOut, outSize);
                    bool ok = DeviceIoControl(hDrive, IOCTL_STORAGE_QUERY_PROPERTY,
                        pQuery, (uint)query.Length, pOut, (uint)outSize, out uint ret, IntPtr.Zero);
                    if (!ok || ret < 20) return false;
                    int busType = Marshal.ReadInt32(pOut, 16);
                    return busType == 17; // BusTypeNvme
                }
                finally
                {
                    Marshal.FreeHGlobal(pQuery);
                    Marshal.FreeHGlobal(pOut);
                }
            }
            catch { return false; }
        }

        // ATA SMART コマンドを IOCTL_ATA_PASS_THROUGH で送信
        private byte[]? SendAtaSmartCommand(IntPtr hDrive, byte smartCmd)
        {
            // IOCTL_ATA_PASS_THROUGH（0x0004D02C）でSMARTコマンドをドライブに直送
            // ヘッダサイズ: 64bit=44 / 32bit=40、データ本体はヘッダ直後
            //   Length=0, AtaFlags=2, DataTransferLength=8, TimeOutValue=12,
            //   DataBufferOffset=20, CurrentTaskFile: 64bit=36 / 32bit=32
            bool is64bit = IntPtr.Size == 8;
            // The data block follows the header, so its offset depends on pointer size: on 64-bit
            // the buffer is 44 + 512 = 556 bytes and the data starts at byte 44.
            int hdrSize = is64bit ? 44 : 40;
            int totalSize = hdrSize + 512;

            byte[] buf = new byte[totalSize];
            BitConverter.GetBytes((ushort)hdrSize).CopyTo(buf, 0);  // Length
            BitConverter.GetBytes((ushort)0x0002).CopyTo(buf, 2);    // AtaFlags=READ
            BitConverter.GetBytes((uint)512).CopyTo(buf, 8);          // DataTransferLength
            BitConverter.GetBytes((uint)10).CopyTo(buf, 12);          // TimeOutValue
                                                                      // DataBufferOffset: offset 20 (64bit), 20 (32bit)
            if (is64bit)
                BitConverter.GetBytes((ulong)hdrSize).CopyTo(buf, 20);
            else
                BitConverter.GetBytes((uint)hdrSize).CopyTo(buf, 20);

            // CurrentTaskFile offset: 64bit=36, 32bit=32
            int taskOff = is64bit ? 36 : 32;
            // The task-file registers carry the SMART sub-command as features, the two signature
            // bytes in the cylinder registers, and the SMART command byte.
            buf[taskOff] = smartCmd;       // Features (SMARTサブコマンド)
            buf[taskOff + 1] = 0x01;       // SectorCount
            buf[taskOff + 2] = 0x00;       // SectorNumber
            buf[taskOff + 3] = ATA_SMART_LBA_MID;  // CylinderLow (SMART signature)
            buf[taskOff + 4] = ATA_SMART_LBA_HIGH; // CylinderHigh (SMART signature)
            buf[taskOff + 5] = 0xA0;       // DriveHead
            buf[taskOff + 6] = ATA_CMD_SMART;      // Command (SMART)

            IntPtr pBuf = Marshal.AllocHGlobal(totalSize);
            try
            {
                Marshal.Copy(buf, 0, pBuf, totalSize);
                bool ok = DeviceIoControl(hDrive, IOCTL_ATA_PASS_THROUGH,
                    pBuf, (uint)totalSize, pBuf, (uint)totalSize,
                    out uint ret, IntPtr.Zero);
                // On success the 512 bytes after the header are returned as the attribute block; a
                // failed call returns null so TrySmartOnHandle moves on.
                if (!ok) return null;

                // データ本体はヘッダ直後から512バイト
                byte[] out512 = new byte[512];
                Marshal.Copy(pBuf + hdrSize, out512, 0, 512);
                return out512;
            }
            finally { Marshal.FreeHGlobal(pBuf); }
        }

        private byte[]? SendSmartReceiveDriveData(IntPtr hDrive, byte target)
        {
            try
            {
                // SENDCMDINPARAMS (PhysicalDrive / Scsi)
                byte[] inBuf = new byte[36];
                // The input block holds the 512-byte buffer size, then the IDE register block from
                // offset 4, then the drive number at offset 12.
                BitConverter.GetBytes((uint)512).CopyTo(inBuf, 0);  // cBufferSize
                inBuf[4] = SMART_READ_DATA;      // bFeaturesReg
                inBuf[5] = 0x01;   // bSectorCountReg
                inBuf[6] = 0x01;   // bSectorNumberReg
                inBuf[7] = ATA_SMART_LBA_MID;    // bCylLowReg
                inBuf[8] = ATA_SMART_LBA_HIGH;   // bCylHighReg
                inBuf[9] = target;   // bDriveHeadReg: 0xA0=マスター, 0xB0=スレーブ
                inBuf[10] = ATA_CMD_SMART;       // bCommandReg (SMART)
                inBuf[12] = (byte)(target == 0xA0 ? 0 : 1);

                IntPtr pIn = Marshal.AllocHGlobal(36);
                IntPtr pOut = Marshal.AllocHGlobal(528);
                try
                {
                    Marshal.Copy(inBuf, 0, pIn, 36);
                    for (int i = 0; i < 528; i++) Marshal.WriteByte(pOut, i, 0);

                    bool ok = DeviceIoControl(hDrive, DFP_RECEIVE_DRIVE_DATA,
                        pIn, 36, pOut, 528, out uint ret, IntPtr.Zero);
                    // The reply must be the full 528 bytes; the data is copied from offset 16,
                    // after the output header.
                    if (!ok || ret < 528) return null;

                    byte[] result = new byte[512];
                    Marshal.Copy(pOut + 16, result, 0, 512);
                    return result;
                }
                finally { Marshal.FreeHGlobal(pIn); Marshal.FreeHGlobal(pOut); }
            }
            catch { return null; }
        }

        // SMART標準属性をパースして温度・通電時間を取得
        private void ParseSmartData(byte[] data, SystemInfo info)
        {
            // SMART属性テーブル: header(2bytes) + 属性30個が12bytesずつ
            for (int i = 2; i < 362 && (i + 12) <= data.Length; i += 12)
            {
                // Entries start at offset 2 and step by 12, so i runs 2, 14, ... 350, which is 30
                // entries; an entry with id 0 is an empty slot.
                byte id = data[i];
                if (id == 0) continue; // 無効エントリのスキップ

                // 12バイトエントリ: ID(1)+フラグ(2)+現在値(1)+最悪値(1)+生値(6)+予約(1)
                // オフセット5-10に生値（48ビット）
                ulong raw = 0;
                // The raw value is six little-endian bytes from entry offset 5: bytes 39 30 00 00
                // 00 00 give 0x3039 = 12345.
                for (int j = 0; j < 6; j++)
                    raw |= (ulong)data[i + 5 + j] << (j * 8);

                // オフセット3: 正規化された現在値
                byte normVal = data[i + 3];

                switch (id)
                {
                    case 190: // Airflow Temperature (多機種で使われる)
                    case 194: // Temperature_Celsius
                        if (info.DiskTemperature == "未取得")
                        {
                            // Only the low byte of the raw value is the temperature, so a raw
                            // value with other bytes set still gives a plain reading; readings of
                            // 1-99 are accepted.
                            uint t = (uint)(raw & 0xFF);
                            if (t > 0 && t < 100)
                            {
                                info.DiskTemperature = $"{t}°C";
                                info.DiskTemperatureSource = "ATA SMART属性 194";
                            }
                        }
                        break;

                    // 通電時間・電源投入回数
                    case 12: // Power_Cycle_Count
                        if (info.SmartPowerCycles == "未取得" && raw > 0)
                            info.SmartPowerCycles = $"{raw:N0} 回";
                        break;

                    // The full 48-bit raw value is used as the hour count.
                    case 9: // Power_On_Hours
                        if (info.SmartPowerOnHours == "未取得" && raw > 0)
                            info.SmartPowerOnHours = $"{raw:N0} 時間";
                        break;

                    // 書き込み量
                    // 225: Total Host Writes LBA   (規格上はLBA数＝512byte基準)
                    // 241: Total Host Writes (HDD+SSD)
                    // 226: Total Host Reads
                    // 242: Total Host Reads (HDD+SSD)
                    // 245/246: Flash Write/Read (一部ベンダ)
                    // 247: Host Reads (一部ベンダ)
                    //
                    // ※Crucial系など、225/241を「GB扱い」「TB扱い」で出すベンダが存在するため
                    //  生値のスケール自動判定を行う。
                    case 225: // Total_Host_Writes_LBA
                    case 241: // Total_LBAs_Written / Total_Host_Writes
                    case 245: // NAND Flash Write LBAs
                    case 246: // NAND Flash Write LBAs
                        // The write counter is first converted to bytes by the shared converter;
                        // if that fails, ComputeSmartGb's scaling is used instead.
                        if (info.SmartTotalWritten == "未取得" && raw > 0)
                        {
                            if (SmartWrittenBytesConverter.TrySataSmartRawToWrittenBytes(
                                raw, out ulong awBytes))
                            {
                                SmartWrittenBytesConverter.ApplyTotalWrittenFromBytes(info, awBytes);
                            }
                            else
                            {
                                double gb = ComputeSmartGb(raw);
                                info.SmartTotalWritten = FormatSmartGb(gb);
                                info.SmartTotalWrittenGB = gb;
                            }
                        }
                        break;

                    case 226: // Total_LBAs_Read / Total_Host_Reads
                    case 242: // Total_Host_Reads (Toshiba / Crucial等)
                    case 247: // Host Reads
                        if (info.SmartTotalRead == "未取得" && raw > 0)
                        {
                            double gb = ComputeSmartGb(raw);
                            info.SmartTotalRead = FormatSmartGb(gb);
                            info.SmartTotalReadGB = gb;
                        }
                        break;

                    // Attribute 5 always sets the reallocated count; 196 is used only while the
                    // field is still negative, which means attribute 5 has not appeared earlier in
                    // this table.
                    case 5:  // Reallocated_Sector_Ct
                        info.SmartSataReallocatedSectors = (int)Math.Min(raw, int.MaxValue);
                        break;
                    case 196: // Reallocation_Event_Count（Reserved 未取得のみ）
                        if (info.SmartSataReallocatedSectors < 0)
                            info.SmartSataReallocatedSectors = (int)Math.Min(raw, int.MaxValue);
                        break;
                    case 197: // Current_Pending_Sector / Pending Sectors
                        info.SmartSataPendingSectors = (int)Math.Min(raw, int.MaxValue);
                        break;
                    case 198: // Offline_Uncorrectable / Uncorrectable Sectors
                        info.SmartSataUncorrectableSectors = (int)Math.Min(raw, int.MaxValue);
                        break;

                    // Wear attributes are passed with their normalized value as well as the raw
                    // value, since the helper decides how to read each one.
                    case 231: // SSD Life Left / Percent Life Remain
                    case 232: // Available Reserved Space
                        SsdSmartSataWearParser.ApplyWearAttribute(info, id, normVal, raw);
                        break;
                }
            }
            // Runs after the loop so implausible wear values from any attribute are corrected
            // before the status is set.
            SsdSmartSataWearParser.SanitizeImplausibleWear(info);
            // SMARTデータが読み取れていたら正常判定（WMI側で未取得でも補完）
            if (info.SmartStatus == "未取得")
                info.SmartStatus = "正常";
        }

        /// <summary>
        /// First treats raw as 512-byte sectors in binary GB; if that is under 1, it treats raw as
        /// 32-byte units in binary KB-to-MB steps and returns that figure. Example: raw 1,000,000
        /// gives 0.48 by sectors, then 31,250 by the second rule, which is returned.
        /// </summary>
        private double ComputeSmartGb(ulong raw)
        {
            // 標準: LBAカウント × 512 バイト
            double gb = (double)raw * 512.0 / 1024.0 / 1024.0 / 1024.0;
            // Crucial系など: raw単位が「32バイト単位」の場合の補正
            if (gb >= 1.0) return gb;
            double mb = (double)raw * 32.0 / 1024.0;
            if (mb >= 1.0) return mb;
            return gb; // ゼロに近い場合はそのまま
        }

        /// <summary>
        /// Picks a unit by size: 31,250 gives "30.5 TB", 500 gives "500 GB", 0.5 gives "512 MB",
        /// and under 1 MB gives "微量".
        /// </summary>
        private string FormatSmartGb(double gb)
        {
            if (gb >= 1024.0) return $"{gb / 1024.0:F1} TB";
            if (gb >= 1.0) return $"{gb:N0} GB";
            double mb = gb * 1024.0;
            if (mb >= 1.0) return $"{mb:F0} MB";
            return "微量";
        }

        // =====================================================
        //  RAM詳細
        // =====================================================

        private void GetMemoryDetailInfo(SystemInfo info)
        {
            try
            {
                // One MemorySlot per Win32_PhysicalMemory row, in WMI order; the list built so far
                // is passed to the naming helper along with the running index.
                var slots = new System.Collections.Generic.List<MemorySlot>();
                var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PhysicalMemory");
                int memSlotIndex = 0;
                foreach (ManagementObject o in searcher.Get())
                {
                    var slot = new MemorySlot();

                    string? deviceLocator = o["DeviceLocator"]?.ToString();
                    string? bankLabel = o["BankLabel"]?.ToString();
                    slot.Slot = MemoryLayoutHelper.BuildSlotDisplayName(
                        deviceLocator, bankLabel, memSlotIndex, slots);
                    memSlotIndex++;

                    // Capacity bytes are divided with integer math, so 8,589,934,592 gives "8 GB"
                    // and a module of 4.5 GiB would show "4 GB".
                    if (ulong.TryParse(o["Capacity"]?.ToString(), out ulong cap))
                        slot.Capacity = $"{cap / 1024 / 1024 / 1024} GB";

                    slot.Manufacturer = o["Manufacturer"]?.ToString() ?? "未取得";
                    if (slot.Manufacturer.Trim() == "")
                        slot.Manufacturer = "未取得";

                    // ConfiguredClockSpeed(実動クロック) を優先 Speed=規格定格値
                    // LPDDRオンボードはSpeedが0のことがあるのでConfiguredを先に採用
                    uint cfgSpd = 0, ratedSpd = 0;
                    // Configured speed is preferred and the rated speed is the fallback; if both
                    // are 0 or unparsable the speed is "未取得".
                    uint.TryParse(o["ConfiguredClockSpeed"]?.ToString(), out cfgSpd);
                    uint.TryParse(o["Speed"]?.ToString(), out ratedSpd);
                    uint activeSpd = cfgSpd > 0 ? cfgSpd : ratedSpd;
                    slot.Speed = activeSpd > 0 ? $"{activeSpd} MT/s" : "未取得";

                    // MemoryType: SMBIOSType値と形状から DDR4/LPDDR/DDR3 を判定
                    string? smbiosType = o["SMBIOSMemoryType"]?.ToString();
                    uint.TryParse(o["FormFactor"]?.ToString(), out uint formFactorCode);
                    uint.TryParse(o["ConfiguredVoltage"]?.ToString(), out uint volt);
                    uint.TryParse(o["MinVoltage"]?.ToString(), out uint minVolt);
                    // Millivolts: the configured voltage, else the minimum voltage; 1200 becomes
                    // "1.20V", and 0 leaves Voltage at its default.
                    uint voltMv = volt > 0 ? volt : minVolt;
                    bool isRowOfChips = formFactorCode == 12;

                    // SMBIOS type codes map directly to names; any other code, including 0 or
                    // null, goes to InferDdrTypeEx using speed, form factor and voltage.
                    slot.MemoryType = smbiosType switch
                    {
                        "20" => "DDR",
                        "21" => "DDR2",
                        "22" => "DDR2",
                        "24" => "DDR3",
                        "25" => "LPDDR3",
                        "26" => "DDR4",
                        "27" => "LPDDR2",
                        "28" => "LPDDR4",
                        "29" => "LPDDR4",
                        "30" => "LPDDR4",
                        "34" => "DDR5",
                        "35" => "LPDDR5",
                        _ => InferDdrTypeEx(activeSpd, isRowOfChips, voltMv)
                    };

                    // FormFactor: ドライバが "Unknown" を返す場合のフォールバック
                    string? ff = o["FormFactor"]?.ToString();
                    // Form factor 12 gets a provisional onboard label that is resolved later into
                    // soldered or SO-DIMM.
                    slot.FormFactor = ff switch
                    {
                        "8" => "DIMM",
                        "12" => "オンボード（確認中）",//row of chips
                        "9" =>  "RIMM",
                        "13" => "SRIMM",
                        "15" => "SO-DIMM",
                        "24" => "FB-DIMM",
                        _ => "未取得"
                    };
                    // LPDDR Unknown → オンボードとして扱う
                    if (slot.FormFactor == "未取得" && slot.MemoryType.StartsWith("LPDDR"))
                        slot.FormFactor = "オンボード（確認中）";

                    // 電圧
                    if (voltMv > 0)
                        slot.Voltage = $"{voltMv / 1000.0:F2}V";
                    slots.Add(slot);
                }

                info.MemorySlots = slots;

                // RAM概要
                info.RamSlotUsed = slots.Count;
                // Channel mode is inferred from the number of populated modules alone; zero
                // modules leaves RamChannel unchanged.
                if (slots.Count >= 2)
                    info.RamChannel = "デュアルチャンネル";
                else if (slots.Count == 1)
                  info.RamChannel = "シングルチャンネル";

                // 最初のスロットから規格・形状・速度を設定
                if (slots.Count > 0)
                {
                    // Built from the first module: "DDR4" and "3200 MT/s" give "DDR4-3200"; an
                    // unread speed gives "DDR4-未取得".
                    info.RamSpec = slots[0].MemoryType + "-" + slots[0].Speed.Replace(" MT/s", "").Replace(" MHz", "");
                    info.RamFormFactor = slots[0].FormFactor;
                    info.RamVoltage = slots[0].Voltage;
                }

                // スロット総数・最大容量をPhysicalMemoryArrayから取得（先頭の配列のみ）
                try
                {
                    // Only the first memory array is read, because every path through the loop
                    // body ends in a break.
                    var arrSearcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_PhysicalMemoryArray");
                    foreach (ManagementObject o in arrSearcher.Get())
                    {
                        if (uint.TryParse(o["MemoryDevices"]?.ToString(), out uint totalSlots))
                            info.RamSlotTotal = (int)totalSlots;

                        // MaxCapacityEx（KB単位、64GB以上）
                        if (ulong.TryParse(o["MaxCapacityEx"]?.ToString(), out ulong maxCapEx)
                            && maxCapEx > 0)
                        {
                            // The extended maximum is in KB, so 67,108,864 KB gives "64 GB".
                            info.RamMaxCapacity = $"{maxCapEx / 1024 / 1024} GB（BIOS報告値・実際の上限と異なる場合があります）";
                            break;
                        }
                        // MaxCapacity（KB単位、64GB未満）
                        if (uint.TryParse(o["MaxCapacity"]?.ToString(), out uint maxCap)
                            && maxCap > 0)
                        {
                            info.RamMaxCapacity = $"{maxCap / 1024 / 1024} GB（BIOS報告値・実際の上限と異なる場合があります）";
                            break;
                        }
                        break;
                    }
                }
                catch { }

                // Clamped at zero: 2 total and 2 used gives 0, and when the slot total was never
                // read (0) the free count is 0 rather than negative.
                info.RamSlotFree = Math.Max(0, info.RamSlotTotal - info.RamSlotUsed);

                //--------------------------------------------------
                // ★オンボードメモリ判定
                // 先頭スロットがLPDDRかつ形状が「オンボード（確認中）」ならはんだ付けと判定
                //--------------------------------------------------
                if (info.MemorySlots.Count > 0 &&
                    info.MemorySlots[0].MemoryType.StartsWith("LPDDR") &&
                    info.MemorySlots[0].FormFactor == "オンボード（確認中）")
                {
                    info.RamSlotTotal = 0;
                    info.RamSlotFree = 0;
                    info.RamFormFactor = "オンボード（はんだ付け）";
                    info.RamMaxCapacity = "増設不可（オンボード）";
                    if (info.MemorySlots.Count >= 2)
                        info.RamChannel = MemoryLayoutHelper.ResolveRamChannelLabel(info.MemorySlots.Count, isOnboardChannelSplit: true);

                    foreach (var s in info.MemorySlots)
                    {
                        s.FormFactor = "オンボード（はんだ付け）";
                    }

                    info.RamUpgradeAdvice = "基板実装のため増設・交換はできません。";
                    GenerateSsdUpgradeAdvice(info);
                    MemorySpecEnricher.Enrich(info);
                    return;
                }// FormFactorが不明な場合はスロット数 → SO-DIMM or オンボードで判定
                // Resolves the provisional onboard label from slot counts: 2 or more slots gives
                // SO-DIMM (estimate), exactly 1 slot with none free gives soldered, and anything
                // else, including an unread total of 0, gives SO-DIMM (estimate).
                if (info.RamFormFactor == "オンボード（確認中）")
                {
                    // スロット数から SO-DIMM / オンボードを推定する
                    if (info.RamSlotTotal >= 2)
                        info.RamFormFactor = "SO-DIMM（推定）";
                    else if (info.RamSlotTotal == 1 && info.RamSlotFree == 0)
                        info.RamFormFactor = "オンボード（はんだ付け）";
                    else
                        info.RamFormFactor = "SO-DIMM（推定）";
                    foreach (var s in info.MemorySlots)
                    {
                        if (s.FormFactor == "オンボード（確認中）")
                            s.FormFactor = info.RamFormFactor;
                    }
                }
                GenerateRamUpgradeAdvice(info);
            }
            catch { }

            // Reached after the normal path or after an exception inside the main try, so the SSD
            // advice and memory enrichment are still produced when the memory query fails.
            MemorySpecEnricher.Enrich(info);
            GenerateSsdUpgradeAdvice(info);
        }

        private void GenerateRamUpgradeAdvice(SystemInfo info)
        {
            // With no modules only this message is set and no purchase advice is built.
            if (info.MemorySlots.Count == 0)
            {
                info.RamUpgradeAdvice = "メモリ情報を取得できませんでした。";
                return;
            }

            var first = info.MemorySlots[0];
            var advice = new System.Collections.Generic.List<string>();

            // Checked in order: soldered, free slot available, all slots full, then LPDDR with
            // unknown form; the first true case sets the advice.
            if (first.FormFactor == "オンボード（はんだ付け）")
                advice.Add("基板実装のため増設・交換はできません。");
            else if (info.RamSlotFree > 0)
            {
                string ffAdvice = first.FormFactor;
                // Unknown or estimated form factors are shown as SO-DIMM text so the purchase hint
                // always names a module type.
                if (ffAdvice == "未取得" || ffAdvice.Contains("推定"))
                    ffAdvice = "SO-DIMM（ノートPC / ミニPC用）";
                advice.Add("【増設する場合の購入スペック（参考）】");
                advice.Add("  形状: " + ffAdvice);
                advice.Add("  規格: " + first.MemoryType);
                advice.Add("  速度: " + first.Speed + " 以上");
                if (first.Voltage != "未取得")
                    advice.Add("  電圧: " + first.Voltage);
                advice.Add("  同容量を追加するとデュアルチャンネルになる場合があります。");
            }
            else if (info.RamSlotTotal > 0 && info.RamSlotFree == 0)
                advice.Add("空きスロットがありません。増設するには既存メモリの交換が必要です。");
            else if (first.FormFactor == "未取得" &&
                first.MemoryType.StartsWith("LPDDR"))
                advice.Add("オンボードメモリ（LPDDR）のため増設・交換はできません。");

            // No case matched, for example a slot total of 0 with a DIMM form factor, gives an
            // empty string rather than a message.
            info.RamUpgradeAdvice = advice.Count > 0
                ? string.Join("\n", advice)
                : "";
        }

        /// <summary>SSD pane 用の接続方式・購入スペック案内を生成する。</summary>
        private void GenerateSsdUpgradeAdvice(SystemInfo info)
        {
            // Reads DiskInterface and DiskModel set by GetDiskInfo, so it must run after that
            // step; the Win32_DiskDrive interface string is kept as the fallback bus label.
            string iface = info.DiskInterface;
            string model = info.DiskModel;
            string wmiIface = "不明";
            try
            {
                foreach (ManagementObject o in
                    new ManagementObjectSearcher("SELECT InterfaceType, MediaType, Model FROM Win32_DiskDrive WHERE Index=0").Get())
                {
                    wmiIface = o["InterfaceType"]?.ToString() ?? "不明";
                    break;
                }
            }
            catch { }

            string mediaType = "未取得";
            string busType = "未取得";
            try
            {
                // Looks at the disk with DeviceId '0': media type codes 3, 4 and 5 map to HDD, SSD
                // and SCM, and an unknown bus code falls back to the WMI interface string. If the
                // query fails, both stay "未取得".
                var msStorage = new ManagementObjectSearcher(
                    @"root\Microsoft\Windows\Storage",
                    "SELECT MediaType, BusType, SpindleSpeed FROM MSFT_PhysicalDisk WHERE DeviceId='0'");
                foreach (ManagementObject o in msStorage.Get())
                {
                    string mt = o["MediaType"]?.ToString() ?? "";
                    mediaType = mt switch { "3" => "HDD", "4" => "SSD", "5" => "SCM", _ => "不明" };
                    string bt = o["BusType"]?.ToString() ?? "";
                    busType = bt switch
                    {
                        "11" => "SATA",
                        "17" => "NVMe",
                        "7" => "USB",
                        "1" => "SCSI",
                        "3" => "ATA/IDE",
                        _ => wmiIface
                    };
                    break;
                }
            }
            catch { }

            info.SsdBusType = busType;

            string formFactor = "unknown";
            // The ATA/IDE case scans every physical disk: any SATA (11) or NVMe (17) disk gives
            // "emmc_with_slot", otherwise "emmc_only", which is also the result if the scan
            // throws.
            if (busType == "NVMe")
            {
                formFactor = "nvme";
            }
            else if (busType == "SATA")
            {
                formFactor = "sata";
            }
            else if (busType == "ATA/IDE")
            {
                bool hasSlotPhysicalDisk = false;
                try
                {
                    var searcher = new ManagementObjectSearcher(
                        @"root\Microsoft\Windows\Storage",
                        "SELECT DeviceId, BusType FROM MSFT_PhysicalDisk");
                    int count = 0;
                    foreach (ManagementObject o in searcher.Get())
                    {
                        string bt = o["BusType"]?.ToString() ?? "";
                        if (bt == "11" || bt == "17") hasSlotPhysicalDisk = true;
                        count++;
                    }
                    formFactor = hasSlotPhysicalDisk ? "emmc_with_slot" : "emmc_only";
                }
                catch
                {
                    formFactor = "emmc_only";
                }
            }

            info.SsdFormFactor = formFactor;

            // Starts with model, connection and media lines plus a blank separator; the helper
            // then appends purchase lines for the bus type.
            var lines = new System.Collections.Generic.List<string>
            {
                "現在のSSD: " + model,
                "接続方式: " + SsdUpgradeAdviceHelper.FormatWmiConnectionNote(busType, iface),
                "メディアタイプ: " + mediaType,
                ""
            };
            SsdUpgradeAdviceHelper.AppendPurchaseSpecLines(lines, busType, model);
            info.SsdUpgradeAdvice = string.Join("\n", lines);
        }

        /// <summary>
        /// Row-of-chips modules: 4267 gives LPDDR5, 3200 gives LPDDR4, 1600 gives LPDDR3, and 0
        /// gives LPDDR4. Other modules at 1100 mV or less (1050 mV from 4800, where DDR5 runs at
        /// 1100 mV) are treated as LPDDR; otherwise 0 gives DDR4, 5600 DDR5, 2666 DDR4 and 1600
        /// DDR3.
        /// </summary>
        private string InferDdrTypeEx(uint speedMHz, bool isRowOfChips, uint voltMv)
        {
            if (isRowOfChips)
            {
                // LPDDR5: 通常6400+MT/s, LPDDR5X: 8533+MT/s
                if (speedMHz >= 4267) return "LPDDR5";
                // LPDDR4: 通常2133〜3200 MT/s
                if (speedMHz >= 2133) return "LPDDR4";
                // LPDDR3: 800〜1600 MT/s
                if (speedMHz >= 800)  return "LPDDR3";
                return "LPDDR4"; // デフォルト
            }
            // 電圧 1.1V以下 → LP系の可能性大
            if (voltMv > 0 && voltMv <= (speedMHz >= 4800 ? 1050 : 1100))
            {
                if (speedMHz >= 4267) return "LPDDR5";
                return "LPDDR4";
            }
            if (speedMHz == 0)    return "DDR4";
            if (speedMHz >= 4800) return "DDR5";
            if (speedMHz >= 2133) return "DDR4";
            return "DDR3";
        }
        // 後方互換（旧シグネチャ）
        private string InferDdrType(uint speedMHz)
            => InferDdrTypeEx(speedMHz, isRowOfChips:false, voltMv:0);

        // =====================================================
        //  温度センサー
        // =====================================================

        private void GetTemperatureInfo(SystemInfo info)
        {
            // Exceptions from the reader are not caught here, so they reach Collect; a null
            // reading sets the "未取得" temperature and an empty source.
            var cpuReading = CpuTemperatureReader.Read(msg => DebugLog(msg));
            if (cpuReading != null)
            {
                info.CpuTemperature = $"{cpuReading.Celsius:F0}°C";
                info.CpuTemperatureSource = cpuReading.SourceLabel;
            }
            else
            {
                info.CpuTemperature = "未取得";
                info.CpuTemperatureSource = "";
            }
            // Derived from the source label, so with no reading the empty label decides the flag.
            info.CpuTemperatureIsReferenceOnly = CpuTemperatureReader.IsReferenceOnlySource(info.CpuTemperatureSource);
        }

        private void GetBatteryInfo(SystemInfo info)
        {
            try
            {
                // Any exception from the battery service sets the no-battery status, so a read
                // error and a missing battery look the same in the result.
                PelreNix.Battery.BatteryCollectionService.ApplyTo(info);
            }
            catch
            {
                info.Battery.Status = "バッテリー非搭載";
            }
        }

        // =====================================================
        //  プロセス一覧
        // =====================================================

        private void GetProcessInfo(SystemInfo info)
        {
            try
            {
                var procs = new System.Collections.Generic.List<ProcessItem>();
                // Each process is read in its own try so one that exits or denies access does not
                // stop the list.
                foreach (var p in Process.GetProcesses())
                {
                    try
                    {
                        var item = new ProcessItem
                        {
                            Name = p.ProcessName,
                            Pid = p.Id,
                            MemoryMb = $"{p.WorkingSet64 / 1024 / 1024} MB"
                        };
                        try
                        {
                            // MainModule can throw for protected or other-bitness processes; the
                            // catch then sets the publisher to "不明" and leaves Path at its
                            // default.
                            item.Path = p.MainModule?.FileName ?? "不明";
                            var ver = FileVersionInfo.GetVersionInfo(item.Path);
                            item.Publisher = ver.CompanyName ?? "不明";
                            if (item.Publisher.Trim() == "") item.Publisher = "不明";
                        }
                        catch { item.Publisher = "不明"; }

                        // 簡易カテゴリ分類
                        if (item.Publisher.Contains("Microsoft"))
                            item.Category = "Windows";
                        else if (item.Publisher != "不明")
                            item.Category = "アプリ";
                        else
                            item.Category = "確認推奨";

                        procs.Add(item);
                    }
                    catch { }
                }
                info.Processes = procs;
            }
            catch { }
        }

        // =====================================================
        //  スタートアップ
        // =====================================================

        private void GetStartupInfo(SystemInfo info)
        {
            try
            {
                var items = new System.Collections.Generic.List<StartupItem>();

                // Machine-wide Run and RunOnce are read here and the per-user Run key below; the
                // per-user RunOnce key is not read.
                string[] runKeys =
                {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"
        };

                foreach (var keyPath in runKeys)
                {
                    try
                    {
                        var key = Registry.LocalMachine.OpenSubKey(keyPath);
                        if (key == null) continue;
                        foreach (var name in key.GetValueNames())
                        {
                            string path = key.GetValue(name)?.ToString() ?? "";
                            var item = new StartupItem
                            {
                                Name = name,
                                Path = path,
                                Location = "HKLM\\" + keyPath
                            };
                            try
                            {
                                // The executable is taken as the first space-separated token after
                                // trimming end quotes, and Publisher is filled only when that
                                // token names an existing file.
                                string exePath = path.Trim('"').Split(' ')[0];
                                if (File.Exists(exePath))
                                {
                                    var ver = FileVersionInfo.GetVersionInfo(exePath);
                                    item.Publisher = ver.CompanyName ?? "不明";
                                }
                            }
                            catch { item.Publisher = "不明"; }
                            // Runs after the publisher lookup because the evaluation uses the
                            // publisher string.
                            EvaluateStartupItem(item);
                            items.Add(item);
                        }
                    }
                    catch { }
                }

                // ★HKCU Run（ログインユーザー依存の起動項目）
                try
                {
                    var hkcuKey = Registry.CurrentUser.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                    if (hkcuKey != null)
                    {
                        foreach (var name in hkcuKey.GetValueNames())
                        {
                            string path = hkcuKey.GetValue(name)?.ToString() ?? "";
                            var item = new StartupItem
                            {
                                Name = name,
                                Path = path,
                                Location = @"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Run"
                            };
                            try
                            {
                                string exePath = path.Trim('"').Split(' ')[0];
                                if (File.Exists(exePath))
                                {
                                    var ver = FileVersionInfo.GetVersionInfo(exePath);
                                    item.Publisher = ver.CompanyName ?? "不明";
                                    if (item.Publisher.Trim() == "") item.Publisher = "不明";
                                }
                            }
                            catch { item.Publisher = "不明"; }
                            EvaluateStartupItem(item);
                            items.Add(item);
                        }
                    }
                }
                catch { }

                // 異常な起動項目を抽出して警告に反映
                var dangerous = items.Where(i => i.IsDangerous && !string.IsNullOrWhiteSpace(i.Name)).ToList();
                // Warning text lists at most three dangerous items, each as name plus reason.
                if (dangerous.Any())
                {
                    info.StartupWarn = true;
                    info.StartupWarnReason = string.Join("、",
                        dangerous.Select(i => i.Name + "（" + i.DangerReason + "）").Take(3));
                }

                // ★古い登録残骸（対象ファイルが消えている自動起動項目）
                var staleItems = items.Where(i => i.IsStaleEntry && !i.IsDangerous
                    && !string.IsNullOrWhiteSpace(i.Name)).ToList();
                if (staleItems.Any())
                {
                    info.StartupCleanupNotice = true;
                    info.StartupCleanupReason = string.Join("、",
                        staleItems.Select(i => i.Name + "（" + i.DangerReason + "）").Take(3));
                }

                info.StartupItems = items;
            }
            catch { }
        }
        // 起動項目の名前・場所・署名から危険度を評価
        private static void EvaluateStartupItem(StartupItem item)
        {
            // Checks run in order and the first hit returns: platform-like names, paths or
            // publisher are marked signed and skip every later check, including the temp-folder
            // test; then browser auto-launch names, temp or roaming folders, script extensions,
            // missing or empty files, and finally signature verification.
            string path = item.Path ?? "";
            string name = (item.Name ?? "").ToLowerInvariant();
            string pathLower = path.ToLowerInvariant();
            string publisher = item.Publisher ?? "";

            // Microsoft系の名前・パス・発行元は署名ありとして除外
            if (name.Contains("microsoft") || name.Contains("windows") ||
                name.Contains("edge") || name.Contains("onedrive") ||
                pathLower.Contains("microsoft") || pathLower.Contains("\\windows\\") ||
                pathLower.Contains("\\windowsapps\\") || publisher.Contains("Microsoft"))
            {
                item.SignStatus = "署名あり";
                return;
            }

            // ブラウザの自動起動項目は判定対象外
            if (name.StartsWith("googlechromeautolaunch") || name.StartsWith("microsoftedgeautolaunch"))
            {
                return;
            }

            // 以下、パス・署名のチェックで潜在的危険を検出

            // --- パスベースのチェック ---
            // Temp / AppData フォルダから直接起動
            string exePath = "";
            try
            {
                // Only the first space- or tab-separated token is expanded; if expansion throws,
                // the plain first token is used.
                exePath = Environment.ExpandEnvironmentVariables(
                    path.Trim('"').Split(new[] { ' ', '\t' }, 2)[0]);
            }
            catch { exePath = path.Trim('"').Split(' ')[0]; }

            string pExeLower = exePath.ToLowerInvariant();

            // Example: "%TEMP%\a.exe" expands to a path under AppData\Local\Temp and is marked
            // dangerous; anything under AppData\Roaming is treated the same way.
            if (pExeLower.Contains("\\temp\\") || pExeLower.Contains("/temp/") ||
                pExeLower.Contains("\\appdata\\local\\temp") ||
                pExeLower.Contains("\\appdata\\roaming\\")
                || pExeLower.Contains("\\windows\\temp"))
            {
                item.IsDangerous = true;
                item.DangerReason = "一時フォルダから起動";
                return;
            }

            // 不審な拡張子で起動
            string ext = Path.GetExtension(exePath).ToLowerInvariant();
            // .lnk / .exe は通常の起動ファイル
            string[] suspExt = { ".vbs", ".js", ".bat", ".cmd", ".ps1", ".hta", ".wsf", ".pif" };
            // Script and shortcut-like extensions such as .vbs or .ps1 mark the item dangerous;
            // .exe and .lnk pass.
            if (Array.Exists(suspExt, e => e == ext))
            {
                item.IsDangerous = true;
                item.DangerReason = $"スクリプトファイルが自動起動（{ext}）";
                return;
            }

            // --- exe を持つ起動項目なら実在チェックを行う ---
            // exe が消えているのに登録だけ残る = 感染削除後の残骸、または未インストール
            if (!string.IsNullOrWhiteSpace(exePath) && exePath.Contains("\\") &&
                !exePath.StartsWith("%") && !exePath.StartsWith(@"\\"))
            {
                // 信頼された更新プログラムは判定対象外
                if (pExeLower.Contains("\\google\\chrome\\") ||
                    pExeLower.Contains("\\microsoft\\edge\\") ||
                    pExeLower.Contains("\\bravesoftware\\brave-browser\\"))
                {
                    return;
                }
                else if (!File.Exists(exePath))
                {
                    item.IsStaleEntry = true;
                    item.DangerReason = "登録残骸（ファイル未検出）";
                    return;
                }
                else
                {
                    // 0バイトファイルは怪しい (Malware残骸)
                    try
                    {
                        var fi = new FileInfo(exePath);
                        if (fi.Length == 0)
                        {
                            item.IsDangerous = true;
                            item.DangerReason = "ファイルサイズが0バイト（マルウェア残骸の可能性）";
                            return;
                        }
                    }
                    catch { }
                }
            }
            // --- 公式署名チェック ---
            // 実在する exe なら authenticode 署名があるか確認
            if (!string.IsNullOrWhiteSpace(exePath) && File.Exists(exePath))
            {
                bool isTrusted = IsFileTrusted(exePath);
                item.SignStatus = isTrusted ? "署名あり（検証済み）" : "未署名または署名無効";
                return;
            }

            // exe ファイルが見つからない場合は発行元情報のみで署名を表示
            item.SignStatus = string.IsNullOrWhiteSpace(publisher) || publisher == "不明"
                ? "未署名"
                : "署名あり";
        }

        /// <summary>wintrust.dll の P/Invoke を使い authenticode 署名を検証</summary>
        private static bool IsFileTrusted(string filePath)
        {
            // Generic Authenticode verification with no UI, no revocation check and no state
            // action, so no state handle is left to close; a zero return means valid, and any
            // exception counts as untrusted.
            if (!File.Exists(filePath)) return false;
            try
            {
                var guidAction = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2

                // The file path is marshalled as a UTF-16 pointer because the struct is declared
                // with CharSet.Unicode; both unmanaged blocks must stay allocated until
                // WinVerifyTrust returns.
                var fileInfo = new WINTRUST_FILE_INFO
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                    pcwszFilePath = filePath
                };
                IntPtr ptrFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
                Marshal.StructureToPtr(fileInfo, ptrFileInfo, false);

                var trustData = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = 2, // WTD_UI_NONE
                    fdwRevocationChecks = 0,
                    dwUnionChoice = 1, // WTD_CHOICE_FILE
                    pFile = ptrFileInfo,
                    dwProvFlags = 0x00000010 // WTD_REVOCATION_CHECK_NONE
                };
                IntPtr ptrTrustData = Marshal.AllocHGlobal(Marshal.SizeOf(trustData));
                Marshal.StructureToPtr(trustData, ptrTrustData, false);

                uint result = WinVerifyTrust(IntPtr.Zero, ref guidAction, ptrTrustData);

                Marshal.FreeHGlobal(ptrFileInfo);
                Marshal.FreeHGlobal(ptrTrustData);

                return result == 0; // 0 = ERROR_SUCCESS → 有効な署名
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Field order and types mirror the native file-info struct; cbStruct is filled from
        /// Marshal.SizeOf, so adding fields changes the size the API receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Mirrors the native trust-data struct; fields left unset stay zero, which means no policy
        /// callback, no state action and no signature settings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true,
          CharSet = CharSet.Unicode)]
        static extern uint WinVerifyTrust(
            IntPtr hwnd, ref Guid pgActionID, IntPtr pWVTData);
        // =====================================================
        //  サービス一覧
        // =====================================================

        private void GetServiceInfo(SystemInfo info)
        {
            // Status and StartType come from ServiceController as enum names; Path and Publisher
            // come from the service's ImagePath registry value.
            try
            {
                var services = new System.Collections.Generic.List<ServiceItem>();
                foreach (var sc in ServiceController.GetServices())
                {
                    try
                    {
                        var item = new ServiceItem
                        {
                            Name = sc.ServiceName,
                            DisplayName = sc.DisplayName,
                            Status = sc.Status.ToString(),
                            StartType = sc.StartType.ToString()
                        };
                        try
                        {
                            // サービスのパスから発行元を推定
                            var svcKey = Registry.LocalMachine.OpenSubKey(
                                @"SYSTEM\CurrentControlSet\Services\" + sc.ServiceName);
                            string? imagePath = svcKey?.GetValue("ImagePath")?.ToString();
                            item.Path = imagePath ?? "";
                            if (imagePath != null)
                            {
                                // Publisher is filled only when the first token of the image path
                                // names an existing file; otherwise it keeps its default.
                                string exe = imagePath.Trim('"').Split(' ')[0];
                                if (File.Exists(exe))
                                {
                                    var ver = FileVersionInfo.GetVersionInfo(exe);
                                    item.Publisher = ver.CompanyName ?? "不明";
                                }
                            }
                        }
                        catch { item.Publisher = "不明"; }
                        services.Add(item);
                    }
                    catch { }
                }
                info.Services = services;
            }
            catch { }
        }

        // =====================================================
        //  ドライバー一覧
        // =====================================================

        private void GetDriverInfo(SystemInfo info)
        {
            try
            {
                var drivers = new System.Collections.Generic.List<DriverItem>();
                var searcher = new ManagementObjectSearcher(
                    "SELECT DeviceName, Manufacturer, DriverVersion, IsSigned, InfName " +
                    "FROM Win32_PnPSignedDriver");
                // Rows without a device name are skipped; a null IsSigned is reported as unsigned,
                // and a blank manufacturer becomes "不明".
                foreach (ManagementObject o in searcher.Get())
                {
                    string name = o["DeviceName"]?.ToString() ?? "";
                    if (string.IsNullOrWhiteSpace(name)) continue;
                    var item = new DriverItem
                    {
                        Name = name,
                        Publisher = o["Manufacturer"]?.ToString() ?? "不明",
                        Version = o["DriverVersion"]?.ToString() ?? "不明",
                        InfName = o["InfName"]?.ToString() ?? "不明"
                    };
                    var signed = o["IsSigned"];
                    item.SignStatus = signed != null && (bool)signed ? "署名あり" : "署名なし";
                    if (string.IsNullOrWhiteSpace(item.Publisher)) item.Publisher = "不明";
                    drivers.Add(item);
                }
                info.Drivers = drivers;
            }
            catch { }
        }

        // =====================================================
        //  タスクスケジューラー
        // =====================================================

        private void GetTaskInfo(SystemInfo info)
        {
            try
            {
                var tasks = new System.Collections.Generic.List<TaskItem>();
                // Task states come back as numbers and are mapped by TranslateTaskState; unknown
                // numbers are shown as they are.
                var searcher = new ManagementObjectSearcher(
                    @"root\Microsoft\Windows\TaskScheduler",
                    "SELECT TaskName, TaskPath, State FROM MSFT_ScheduledTask");
                foreach (ManagementObject o in searcher.Get())
                {
                    try
                    {
                        string stateNum = o["State"]?.ToString() ?? "0";
                        string state = TranslateTaskState(stateNum);
                        var item = new TaskItem
                        {
                            Name = o["TaskName"]?.ToString() ?? "不明",
                            Path = o["TaskPath"]?.ToString() ?? "不明",
                            Status = state
                        };
                        tasks.Add(item);
                    }
                    catch { }
                }

                // 最後の実行時刻を補完（MSFT_TaskLastRunInfoから取得）
                try
                {
                    var lastRunSearcher = new ManagementObjectSearcher(
                        @"root\Microsoft\Windows\TaskScheduler",
                        "SELECT TaskName, LastRunTime FROM MSFT_TaskLastRunInfo");
                    // Last-run times are keyed by task name without case, so tasks with the same
                    // name in different folders share one entry, and the last row read wins.
                    var lastRunMap = new System.Collections.Generic.Dictionary<string, string>(
                        System.StringComparer.OrdinalIgnoreCase);
                    foreach (ManagementObject lr in lastRunSearcher.Get())
                    {
                        string tn = lr["TaskName"]?.ToString() ?? "";
                        string lt = lr["LastRunTime"]?.ToString() ?? "";
                        if (!string.IsNullOrEmpty(tn) && !string.IsNullOrEmpty(lt))
                        {
                            try
                            {
                                var dt = ManagementDateTimeConverter.ToDateTime(lt);
                                // Years up to 1900 are treated as never run; formatted times use a
                                // fixed-width pattern.
                                if (dt.Year > 1900) // 1899は未実行のセンチネル値
                                    lastRunMap[tn] = dt.ToString("yyyy/MM/dd HH:mm");
                            }
                            catch { }
                        }
                    }
                    foreach (var task in tasks)
                    {
                        if (lastRunMap.TryGetValue(task.Name, out string? lastRun))
                            task.LastRun = lastRun;
                        else
                            task.LastRun = "未実行";
                    }
                }
                catch
                {
                    // If the last-run query fails, every task is marked "未実行" rather than left
                    // blank.
                    foreach (var task in tasks)
                        task.LastRun = "未実行";
                }

                info.Tasks = tasks;
            }
            catch { }
        }

        private static string TranslateTaskState(string stateNum) => stateNum switch
        {
            "0" => "不明",
            "1" => "無効",
            "2" => "キュー済み",
            "3" => "準備完了",
            "4" => "実行中",
            _ => stateNum
        };

        // =====================================================
        //  証明書ストア
        // =====================================================

        private void GetCertInfo(SystemInfo info)
        {
            try
            {
                var certs = new System.Collections.Generic.List<CertItem>();
                // Four machine-wide stores are opened read-only, each in its own try so one
                // unreadable store does not stop the rest.
                var storeNames = new[] { "My", "Root", "CA", "Trust" };

                foreach (var storeName in storeNames)
                {
                    try
                    {
                        var store = new System.Security.Cryptography.X509Certificates.X509Store(
                            storeName,
                            System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                        store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                        foreach (var cert in store.Certificates)
                        {
                            var item = new CertItem
                            {
                                Subject = cert.Subject,
                                Issuer = cert.Issuer,
                                Expiry = cert.NotAfter.ToString("yyyy/MM/dd"),
                                Store = storeName,
                                Thumbprint = cert.Thumbprint
                            };
                            // 鍵長取得
                            try
                            {
                                // Only RSA keys give a length; other key types leave KeyLength at
                                // its default.
                                var rsa = cert.GetRSAPublicKey();
                                if (rsa != null) item.KeyLength = rsa.KeySize;
                            }
                            catch { }

                            // 自己署名チェック（SubjectとIssuerが同じ）
                            item.IsSelfSigned = cert.Subject == cert.Issuer;

                            // 公的チェーン判定（Rootストアで自己署名のものを重点チェック）
                            if (storeName == "Root")
                            {
                                var warnReasons = new System.Collections.Generic.List<string>();
                                // -----------------------------------------------------
                                // 信頼チェーンが組めない自己署名ルート証明書を検出
                                // -----------------------------------------------------
                                bool chainTrusted = false;
                                try
                                {
                                    // Revocation is skipped and unknown authorities are allowed,
                                    // so chain building fails only for other reasons such as
                                    // expiry or a bad signature.
                                    using var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
                                    chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
                                    chain.ChainPolicy.VerificationFlags =
                                        System.Security.Cryptography.X509Certificates.X509VerificationFlags.AllowUnknownCertificateAuthority;
                                    chainTrusted = chain.Build(cert);
                                }
                                catch { chainTrusted = false; }

                                bool hasOrg = cert.Issuer.Contains("O=") ||
                                              cert.Subject.Contains("O=") ||
                                              cert.Issuer.Contains("Microsoft") ||
                                              cert.Subject.Contains("Microsoft");

                                if (!chainTrusted && item.IsSelfSigned && !hasOrg)
                                {
                                    // 基本属性チェック
                                    if (item.KeyLength > 0 && item.KeyLength <= 512)
                                        warnReasons.Add("鍵長が短すぎる（" + item.KeyLength + "bit）");

                                    // Case-sensitive keyword checks: "CN=test" contains none of
                                    // them, so a self-signed root with that issuer gets the
                                    // unknown-issuer reason.
                                    bool hasCA = cert.Issuer.Contains("CA") ||
                                                 cert.Issuer.Contains("Root") ||
                                                 cert.Issuer.Contains("Authority") ||
                                                 cert.Issuer.Contains("Corp") ||
                                                 cert.Issuer.Contains("Inc") ||
                                                 cert.Issuer.Contains("Ltd") ||
                                                 cert.Issuer.Contains("Trust") ||
                                                 cert.Issuer.Contains("Secure") ||
                                                 cert.Subject.Contains("CA") ||
                                                 cert.Subject.Contains("Root");
                                    if (!hasCA && cert.Issuer.StartsWith("CN="))
                                        warnReasons.Add("個人名または不明な発行者");

                                    // More than 18,250 days of validity is flagged; a 100-year
                                    // certificate adds a reason ending in "（100年）".
                                    if ((cert.NotAfter - cert.NotBefore).TotalDays > 365 * 50)
                                        warnReasons.Add("有効期限が異常に長い（" +
                                            ((int)((cert.NotAfter - cert.NotBefore).TotalDays / 365)).ToString() + "年）");

                                    string sigAlg = cert.SignatureAlgorithm?.FriendlyName ?? "";
                                    if (sigAlg.ToLowerInvariant().Contains("md5") ||
                                        sigAlg.ToLowerInvariant() == "sha1" ||
                                        sigAlg.ToLowerInvariant() == "sha1rsa")
                                        warnReasons.Add("脆弱な署名アルゴリズム（" + sigAlg + "）");

                                    // 拡張用途に Code Signing が含まれる自己署名はマルウェア的
                                    if (!(cert.Issuer.Contains("Microsoft") || cert.Subject.Contains("Microsoft")))
                                    {
                                        try
                                        {
                                            foreach (var ext in cert.Extensions)
                                            {
                                                if (ext is System.Security.Cryptography.X509Certificates.X509EnhancedKeyUsageExtension eku)
                                                {
                                                    foreach (var oid in eku.EnhancedKeyUsages)
                                                    {
                                                        // This OID is the code-signing usage; each match
                                                        // adds a reason.
                                                        if (oid.Value == "1.3.6.1.5.5.7.3.3") // Code Signing
                                                            warnReasons.Add("自己署名証明書にCode Signing用途が付与されています");
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }

                                if (warnReasons.Count > 0)
                                {
                                    item.IsDangerous = true;
                                    item.DangerReason = string.Join("・", warnReasons);
                                }
                            }
                            certs.Add(item);
                        }
                        store.Close();
                    }
                    catch { }
                }

                info.Certificates = certs;

                // ルート証明書の危険チェックを集計
                var dangerCerts = certs.Where(c => c.IsDangerous).ToList();
                // The warning names at most two dangerous certificates, each subject cut to 40
                // characters plus an ellipsis.
                if (dangerCerts.Any())
                {
                    info.CertWarn = true;
                    info.CertWarnReason = string.Join("、",
                        dangerCerts.Select(c => c.Subject.Length > 40 ? c.Subject.Substring(0, 40) + "…" : c.Subject).Take(2));
                }
            }
            catch { }
        }

        // =====================================================
        //  イベントログ
        // =====================================================

        private void GetEventLogInfo(SystemInfo info)
        {
            try
            {
                var events = new System.Collections.Generic.List<EventLogItem>();

                // System / Application のエラー・警告を取得
                foreach (var logName in new[] { "System", "Application" })
                {
                    try
                    {
                        // Scans the newest 100 entries of each log from the end backwards and
                        // keeps non-information entries, so each log adds up to 100 warnings or
                        // errors.
                        var log = new System.Diagnostics.EventLog(logName);
                        var entries = log.Entries;
                        int total = entries.Count;

                        // 最近100件を対象（Information レベルはスキップ）
                        int from = Math.Max(0, total - 100);
                        for (int i = total - 1; i >= from; i--)
                        {
                            try
                            {
                                var entry = entries[i];
                                // Information レベルはスキップ
                                if (entry.EntryType == System.Diagnostics.EventLogEntryType.Information) continue;

                                // Messages longer than 120 characters are cut and given an
                                // ellipsis; an entry that throws while being read is skipped.
                                events.Add(new EventLogItem
                                {
                                    TimeGenerated = entry.TimeGenerated.ToString("yyyy/MM/dd HH:mm"),
                                    Source = entry.Source,
                                    EventId = entry.InstanceId.ToString(),
                                    Message = entry.Message.Length > 120
                                        ? entry.Message.Substring(0, 120) + "…"
                                        : entry.Message,
                                    Level = entry.EntryType.ToString(),
                                    Log = logName
                                });
                            }
                            catch { }
                        }
                    }
                    catch { }
                }

                // 時系列順（新しい順）にソート
                events.Sort((a, b) => string.Compare(b.TimeGenerated, a.TimeGenerated));
                info.EventLogs = events;
            }
            catch { }
        }
        // =====================================================
        //  ベンチマーク
        // =====================================================

        private void GetBenchmarkInfo(SystemInfo info, BenchmarkLevel level)
        {
            // Skip writes the skip label into every benchmark field and measures nothing.
            if (level == BenchmarkLevel.Skip)
            {
                info.BenchDiskRead = info.BenchDiskWrite = "スキップ";
                info.BenchDiskWriteCache = info.BenchDiskWriteReal = "スキップ";
                info.BenchRamRead = info.BenchRamWrite = "スキップ";
                return;
            }

            // Standard: 1024 MiB read and written three times, plus 512 MiB of RAM. Custom with a
            // profile uses the profile's sizes. Everything else, Full or Custom without a profile,
            // uses 1024 MiB with the extra real-write pass and 1024 MiB of RAM.
            if (level == BenchmarkLevel.Standard)
            {
                // 標準診断（SSD計測込み）：1GB × 3回
                BenchDiskWithLevel(info, 1024, 3, false);
                BenchRamWithLevel(info, 512);
            }
            else if (level == BenchmarkLevel.Custom && _profile != null)
            {
                BenchDiskWithLevel(info, _profile.CustomSsdSizeMiB, _profile.CustomSsdRuns,
                    _profile.CustomIncludeRealWrite);
                BenchRamWithLevel(info, _profile.CustomRamSizeMiB);
            }
            else
            {
                // フル診断：1GB×3回をメインに表示し、実書き込みも補足
                BenchDiskWithLevel(info, 1024, 3, includeRealWrite: true);
                BenchRamWithLevel(info, 1024);
            }
        }

        /// <summary>
        /// Unlike GetBenchmarkInfo, Off and Custom without a profile do nothing here, so the
        /// existing fields are left as they were.
        /// </summary>
        public void RunSsdBenchmark(SystemInfo info, BenchmarkLevel level, DiagnosticProfile? profile = null)
        {
            if (level == BenchmarkLevel.Standard)
                BenchDiskWithLevel(info, 1024, 3, false);
            else if (level == BenchmarkLevel.Custom && profile != null)
                BenchDiskWithLevel(info, profile.CustomSsdSizeMiB, profile.CustomSsdRuns,
                    profile.CustomIncludeRealWrite);
            else if (level == BenchmarkLevel.Full)
                BenchDiskWithLevel(info, 1024, 3, includeRealWrite: true);
        }

        /// <summary>
        /// Same level rules as RunSsdBenchmark, applied to the RAM test only.
        /// </summary>
        public void RunRamBenchmark(SystemInfo info, BenchmarkLevel level, DiagnosticProfile? profile = null)
        {
            if (level == BenchmarkLevel.Standard)
                BenchRamWithLevel(info, 512);
            else if (level == BenchmarkLevel.Custom && profile != null)
                BenchRamWithLevel(info, profile.CustomRamSizeMiB);
            else if (level == BenchmarkLevel.Full)
                BenchRamWithLevel(info, 1024);
        }

        private void BenchDiskWithLevel(SystemInfo info, int sizeMiB, int runs, bool includeRealWrite)
        {
            // A fixed file name in the temp folder is overwritten by each pass and deleted in the
            // finally block, even after an exception.
            string tmpPath = Path.Combine(Path.GetTempPath(), "hg_bench_tmp.dat");
            try
            {
                byte[] buf = new byte[1024 * 1024]; // 1MB
                byte[] readBuf = new byte[1024 * 1024];
                // The 1 MiB buffer is filled from a fixed seed, so every run writes the same
                // bytes.
                new Random(42).NextBytes(buf);
                uint written;

                // ファイル作成（WriteThrough）
                IntPtr hCreate = CreateFile(tmpPath, GENERIC_WRITE, FILE_SHARE_NONE, IntPtr.Zero,
                    CREATE_ALWAYS, FILE_FLAG_WRITE_THROUGH | FILE_FLAG_SEQUENTIAL, IntPtr.Zero);
                // Creates the file the read passes need; if it cannot be created, the read opens
                // below fail as well.
                if (hCreate != INVALID_HANDLE_VALUE)
                {
                    for (int i = 0; i < sizeMiB; i++)
                        WriteFile(hCreate, buf, (uint)buf.Length, out written, IntPtr.Zero);
                    FlushFileBuffers(hCreate);
                    CloseHandle(hCreate);
                }

                // 読み込み計測（OSキャッシュを使わない NO_BUFFERING）
                double totalReadMBs = 0;
                // Each pass reads until ReadFile returns zero bytes; speed is sizeMiB divided by
                // seconds. Example: 1024 MiB in 0.5 s gives 2048 MB/s, and passes of 2048, 2000
                // and 1952 average to "2000 MB/s".
                for (int r = 0; r < runs; r++)
                {
                    IntPtr hRead = CreateFile(tmpPath, GENERIC_READ, FILE_SHARE_NONE, IntPtr.Zero,
                        OPEN_EXISTING, FILE_FLAG_NO_BUFFERING | FILE_FLAG_SEQUENTIAL, IntPtr.Zero);
                    if (hRead == INVALID_HANDLE_VALUE) continue;
                    var sw = Stopwatch.StartNew();
                    uint readBytes;
                    while (ReadFile(hRead, readBuf, (uint)readBuf.Length, out readBytes, IntPtr.Zero) && readBytes > 0) { }
                    sw.Stop();
                    CloseHandle(hRead);
                    totalReadMBs += sizeMiB / sw.Elapsed.TotalSeconds;
                }
                // The sum is divided by runs, so a run count of zero gives "計測不可".
                info.BenchDiskRead = runs > 0 ? $"{totalReadMBs / runs:F0} MB/s" : "計測不可";

                // ★書き込み：WriteThrough + フラッシュで計測
                double totalWriteCacheMBs = 0;
                // Each write pass recreates the file and includes the final flush in the timed
                // section.
                for (int r = 0; r < runs; r++)
                {
                    IntPtr hWrite = CreateFile(tmpPath, GENERIC_WRITE, FILE_SHARE_NONE, IntPtr.Zero,
                        CREATE_ALWAYS, FILE_FLAG_WRITE_THROUGH | FILE_FLAG_SEQUENTIAL, IntPtr.Zero);
                    if (hWrite == INVALID_HANDLE_VALUE) continue;
                    var sw = Stopwatch.StartNew();
                    for (int i = 0; i < sizeMiB; i++)
                        WriteFile(hWrite, buf, (uint)buf.Length, out written, IntPtr.Zero);
                    FlushFileBuffers(hWrite); // 明示的にディスクフラッシュしてから停止
                    sw.Stop();
                    CloseHandle(hWrite);
                    totalWriteCacheMBs += sizeMiB / sw.Elapsed.TotalSeconds;
                }
                double writeCacheMBs = runs > 0 ? totalWriteCacheMBs / runs : 0;
                info.BenchDiskWriteCache = runs > 0 ? $"{writeCacheMBs:F0} MB/s" : "計測不可";
                // BenchDiskWrite mirrors the write-through figure, so both fields show the same
                // number.
                info.BenchDiskWrite = info.BenchDiskWriteCache;

                // BenchDiskWriteReal: WriteThrough計測（4GB×3回 ≒12GB）
                if (includeRealWrite)
                {
                    double totalReal = 0;
                    int realRuns = 3;
                    for (int r = 0; r < realRuns; r++)
                    {
                        // フル診断のリアル計測
                        IntPtr hBig = CreateFile(tmpPath, GENERIC_WRITE, FILE_SHARE_NONE, IntPtr.Zero,
                            CREATE_ALWAYS, FILE_FLAG_WRITE_THROUGH | FILE_FLAG_SEQUENTIAL, IntPtr.Zero);
                        if (hBig == INVALID_HANDLE_VALUE) continue;
                        var swBig = Stopwatch.StartNew();
                        for (int i = 0; i < 4096; i++)
                            WriteFile(hBig, buf, (uint)buf.Length, out written, IntPtr.Zero);
                        FlushFileBuffers(hBig);
                        swBig.Stop();
                        CloseHandle(hBig);
                        totalReal += 4096.0 / swBig.Elapsed.TotalSeconds;
                    }
                    info.BenchDiskWriteReal = $"{totalReal / realRuns:F0} MB/s";
                }
                else
                {
                    info.BenchDiskWriteReal = "標準モードでは省略";
                }
            }
            catch
            {
                // Any exception marks all four disk fields as not measurable.
                info.BenchDiskRead = info.BenchDiskWrite = "計測不可";
                info.BenchDiskWriteCache = info.BenchDiskWriteReal = "計測不可";
            }
            finally
            {
                try { File.Delete(tmpPath); } catch { }
            }
        }

        private unsafe void BenchRamWithLevel(SystemInfo info, int sizeMiB)
        {
            // 512 MiB is 536,870,912 bytes, which is 67,108,864 longs; two arrays of that size are
            // allocated, so the test needs about twice sizeMiB of memory, and running out of
            // memory ends in the catch.
            long totalBytes = (long)sizeMiB * 1024L * 1024L;
            long wordCount = totalBytes / sizeof(long); // long = 8byte
            try
            {
                long[] src = new long[wordCount];
                long[] dest = new long[wordCount];
                for (long i = 0; i < wordCount; i++) src[i] = i;
                // An untimed first copy touches every page of both arrays so the timed passes do
                // not include first-touch costs.
                fixed (long* pSrc = src, pDest = dest)
                    Buffer.MemoryCopy(pSrc, pDest, totalBytes, totalBytes);

                double totalWrite = 0, totalRead = 0;
                // Five rounds: copying src to dest is counted as write and dest back to src as
                // read, each as sizeMiB divided by seconds. Example: 512 MiB copied in 0.05 s
                // gives 10,240 MB/s.
                for (int r = 0; r < 5; r++)
                {
                    var sw = Stopwatch.StartNew();
                    fixed (long* pSrc = src, pDest = dest)
                        Buffer.MemoryCopy(pSrc, pDest, totalBytes, totalBytes);
                    sw.Stop();
                    totalWrite += sizeMiB / sw.Elapsed.TotalSeconds;

                    sw.Restart();
                    fixed (long* pDest = dest, pSrc = src)
                        Buffer.MemoryCopy(pDest, pSrc, totalBytes, totalBytes);
                    sw.Stop();
                    totalRead += sizeMiB / sw.Elapsed.TotalSeconds;
                }
                info.BenchRamWrite = $"{totalWrite / 5:F0} MB/s";
                info.BenchRamRead = $"{totalRead / 5:F0} MB/s";
            }
            catch
            {
                info.BenchRamRead = info.BenchRamWrite = "計測不可";
            }
        }
        /// <summary>
        /// 温度項目だけを再取得する
        /// WMIを優先、取れなければ直接SMARTを使う
        /// </summary>
        public bool RefreshDiskTemperature(SystemInfo info)
        {
            // A null argument throws. WMI is tried first; the direct path clears the temperature
            // before reading because the parsers fill only empty fields, and restores the old
            // value and source if nothing is found. The direct read goes through the full parsers,
            // so fields they write without an emptiness check, such as the NVMe status, can
            // change.
            if (info == null) throw new ArgumentNullException(nameof(info));

            // まずWMIを試す
            if (TryReadDiskTemperatureFromWmi(info))
                return true;

            // 古い値が残らないように一旦クリア
            string oldTemp = info.DiskTemperature;
            string oldSrc = info.DiskTemperatureSource;
            info.DiskTemperature = "未取得";

            bool ok = GetSmartDirect(info) && info.DiskTemperature != "未取得";

            // 取れなかったら元に戻す
            if (!ok)
            {
                info.DiskTemperature = oldTemp;
                info.DiskTemperatureSource = oldSrc;
            }

            return ok;
        }

        private static bool TryReadDiskTemperatureFromWmi(SystemInfo info)
        {
            // Uses the first row with a positive temperature and reports the WMI class as the
            // source; any error returns false so the caller falls back to the direct read.
            try
            {
                var searcher = new ManagementObjectSearcher(
                    @"root\Microsoft\Windows\Storage",
                    "SELECT Temperature FROM MSFT_StorageReliabilityCounter");

                foreach (ManagementObject o in searcher.Get())
                {
                    if (o["Temperature"] != null)
                    {
                        uint t = Convert.ToUInt32(o["Temperature"]);
                        if (t > 0)
                        {
                            info.DiskTemperature = $"{t}°C";
                            info.DiskTemperatureSource = "WMI MSFT_StorageReliabilityCounter";
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
