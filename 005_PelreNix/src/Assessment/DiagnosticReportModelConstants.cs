namespace PelreNix.Assessment
{
    /// <summary>
    /// 診断報告モデルで使用する定数を定義する静的クラス
    /// </summary>
    /// <remarks>
    /// このクラスには、診断報告のスキーマバージョン、評価モデルバージョン、
    /// および評価方法のラベルが含まれています。
    /// </remarks>
    public static class DiagnosticReportModelConstants
    {
        /// <summary>診断報告スキーマのバージョン（固定値: 2）</summary>
        public const int ReportSchemaVersion = 2;

        /// <summary>診断評価モデルのバージョン（固定値: 1）</summary>
        public const int AssessmentModelVersion = 1;

        /// <summary>ライブ評価方法のラベル</summary>
        public const string LiveAssessmentMethodLabel = "新方式";

        /// <summary>履歴評価方法のラベル（保存時）</summary>
        public const string HistoricalAssessmentMethodLabel = "新方式（保存時）";

        /// <summary>従来の評価方法のラベル</summary>
        public const string LegacyAssessmentMethodLabel = "従来方式";

        /// <summary>評価対象外カテゴリのラベルとメッセージ</summary>
        public const string NotEvaluatedCategoryLabel =
            "診断対象外（このカテゴリは現行の総合健康判定に含まれていません）";
    }
}
