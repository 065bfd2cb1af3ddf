/*
 * Reads the raw SMBIOS table through the Windows GetSystemFirmwareTable API and walks its
 * structures to pull the manufacturer and product strings of the type 1 and type 2 records. The
 * API is called twice: first with no buffer to learn the size, then to fill unmanaged memory. The
 * table body is then copied into a managed array for parsing. A failed read, a size mismatch or an
 * exception yields four nulls; otherwise a field is null only when its record type never appeared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace PelreNix
{
    /// <summary>
    /// SMBIOS（RawSMBIOSData）から
    /// ・システム情報／製品番号（Type 1）
    /// ・マザーボード情報（Type 2）
    /// を直接読み取るための簡易リーダー。
    /// </summary>
    internal static class SmbiosReader
    {
        // 'R','S','M','B' を上位バイトから並べたプロバイダ署名
        private const uint RSMB_SIGNATURE = 0x52534D42;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetSystemFirmwareTable(
            uint firmwareTableProviderSignature,
            uint firmwareTableId,
            IntPtr pFirmwareTableBuffer,
            uint bufferSize);

        /// <summary>
        /// SMBIOS SystemInfo / BaseBoard から文字列を取り出す。
        /// 取得できなかったフィールドは null。
        /// </summary>
        public static (
            string? systemManufacturer,
            string? systemProductName,
            string? baseBoardManufacturer,
            string? baseBoardProduct) ReadSystemAndBoardInfo()
        {
            string? sysMfr = null, sysProd = null, bbMfr = null, bbProd = null;

            try
            {
                // With a zero buffer size the call returns the number of bytes needed; zero means
                // the table could not be read.
                uint size = GetSystemFirmwareTable(RSMB_SIGNATURE, 0, IntPtr.Zero, 0);
                if (size == 0)
                    return (null, null, null, null);

                IntPtr buf = Marshal.AllocHGlobal((int)size);
                try
                {
                    uint got = GetSystemFirmwareTable(RSMB_SIGNATURE, 0, buf, size);
                    // A different count from the filling call means the read did not deliver the
                    // expected table, so nothing is parsed.
                    if (got != size)
                        return (null, null, null, null);

                    // RawSMBIOSData 先頭8バイト：
                    //   [0..3] 呼出方式・SMBIOS バージョン等
                    //   [4]  UINT32 Length   = SMBIOS テーブル本体のサイズ
                    //   [8]  SMBIOSTableData = テーブル本体（各構造体が並ぶ）
                    uint tableLen = (uint)Marshal.ReadInt32(buf, 4);
                    if (tableLen == 0 || tableLen > size)
                        return (null, null, null, null);

                    // 本体をマネージドの byte[] にコピー
                    byte[] data = new byte[tableLen];
                    Marshal.Copy(buf + 8, data, 0, (int)tableLen);

                    int pos = 0;
                    // Each structure is a formatted area of formattedLen bytes, header included,
                    // followed by its string set. Example: a record of length 27 at pos 0 has its
                    // strings start at 27. For "Maker\0X1\0\0", strings becomes ["Maker","X1"] and
                    // pos moves to 37.
                    while (pos + 4 <= data.Length)
                    {
                        byte structType = data[pos];
                        byte formattedLen = data[pos + 1];

                        // type=127(End-of-Table) or 異常値で打切り
                        if (structType == 127 || formattedLen < 4)
                            break;

                        int structStart = pos;
                        int structEnd = pos + formattedLen;     // SMBIOS header は常に 4 バイト（[+0]=type, [+1]=len, [+2..3]=handle）
                        // The string set needs at least one byte after the formatted area, so a
                        // record that reaches the end of the buffer stops the walk.
                        if (structEnd >= data.Length)
                            break;

                        // formatted area 読み取り後の文字列群を取り出す
                        // 文字列群はダブルヌル（\0\0）で終わる
                        var strings = new List<string>();
                        int strPos = structEnd;
                        if (strPos + 1 < data.Length && data[strPos] == 0 && data[strPos + 1] == 0)
                        {
                            // 文字列なし（ダブルヌルのみ）
                            strPos += 2;
                        }
                        else
                        {
                            while (strPos < data.Length)
                            {
                                int start = strPos;
                                while (strPos < data.Length && data[strPos] != 0)
                                    strPos++;
                                strings.Add(Encoding.ASCII.GetString(data, start, strPos - start));
                                strPos++; // \0 をスキップ
                                // 区切り文字列（連続した 2 バイト 0）に到達したら終了
                                if (strPos >= data.Length || data[strPos] == 0)
                                {
                                    // A zero right after a string's terminator is the second half
                                    // of the double null; stepping past it lands on the next
                                    // header.
                                    strPos++;
                                    break;
                                }
                            }
                        }

                        // Type 1 = System Information
                        // +0x04=Manufacturer Str#, +0x05=ProductName Str#
                        if (structType == 1 && structStart + 5 < data.Length)
                        {
                            // If several type 1 records appear, each one overwrites these values,
                            // so the last one wins.
                            sysMfr  = GetStr(data[structStart + 4], ref strings);
                            sysProd = GetStr(data[structStart + 5], ref strings);
                        }
                        // Type 2 = Baseboard Information
                        // +0x04=Manufacturer, +0x05=Product, +0x06=Version, +0x07=SerialNumber, ...
                        else if (structType == 2 && structStart + 5 < data.Length)
                        {
                            bbMfr  = GetStr(data[structStart + 4], ref strings);
                            bbProd = GetStr(data[structStart + 5], ref strings);
                        }

                        pos = strPos; // 文字列群の直後が次の構造体の開始位置になる
                    }
                }
                finally
                {
                    // Runs on every exit from the inner try, including the early returns above.
                    Marshal.FreeHGlobal(buf);
                }
            }
            catch
            {
                // Values already found are dropped too, so the caller gets the same all-null
                // result as for a failed read.
                return (null, null, null, null);
            }

            return (sysMfr, sysProd, bbMfr, bbProd);
        }

        /// <summary>
        /// A string number of 0, or one beyond the collected strings, gives an empty string. A
        /// record that was found but has no value therefore yields "" rather than null.
        /// </summary>
        private static string? GetStr(int idx, ref List<string> strings)
        {
            // idx=1 は strings[0]、idx=2 は strings[1]... SMBIOS は 1 始まり
            if (idx <= 0 || idx > strings.Count)
                return "";
            return strings[idx - 1];
        }
    }
}
