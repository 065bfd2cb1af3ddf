/*
 * Report text is looked up by key in one fixed language, and an internal provider returns
 * per-language JSON for a language tag.
 */
using System.Text.Json;

namespace PelreNix.Assessment;

/// <summary>
/// 診断レポート（HTML/CSV/PDF）生成の共通テキスト解決。
/// </summary>
public interface IDiagnosticReportTextResolver
{
    ReportLanguage Language { get; }

    string Get(ReportTextKey key);

    string Format(ReportTextKey key, params object[] args);
}

internal interface IEmbeddedReportStringPayloadProvider
{
    string GetJson(string bcp47);
}
