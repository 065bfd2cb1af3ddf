namespace PelreNix.Assessment
{
    /// <summary>
    /// 診断記録から作成するレポートモデルで使用する警告コードを定義する静的クラス
    /// </summary>
    /// <remarks>
    /// 警告コードは診断記録の内容に不整合や欠損が検出された場合に設定される
    /// 各警告コードは一意の文字列値を持つ
    /// </remarks>
    static class DiagnosticReportWarningCodes
    {
        /// <summary>
        /// 保存された比較セクションが無効であることを示す警告コード
        /// </summary>
        public const string StoredComparisonSectionInvalid = nameof(StoredComparisonSectionInvalid);

        /// <summary>
        /// 保存された比較行がスキップされたことを示す警告コード
        /// </summary>
        public const string StoredComparisonRowSkipped = nameof(StoredComparisonRowSkipped);

        /// <summary>
        /// 前回のスナップショット参照が見つからないことを示す警告コード
        /// </summary>
        public const string PreviousSnapshotReferenceNotFound = nameof(PreviousSnapshotReferenceNotFound);
    }
}
