namespace PelreNix.Assessment
{
    /// <summary>
    /// 診断報告書のハードウェアサブグループに表示するラベルを定義する静的クラス
    /// </summary>
    /// <remarks>
    /// このクラスは、CPU、メモリ、ストレージのハードウェアサブグループのラベルを定義します。
    /// </remarks>
    static class DiagnosticReportHardwareSubgroup
    {
        /// <summary>
        /// CPU を表すラベルとして使用される文字列
        /// </summary>
        public const string Cpu = "CPU";

        /// <summary>
        /// メモリを表すラベルとして使用される文字列
        /// </summary>
        public const string Memory = "メモリ";

        /// <summary>
        /// ストレージ（SSD）を表すラベルとして使用される文字列
        /// </summary>
        public const string Storage = "ストレージ（SSD）";
    }
}
