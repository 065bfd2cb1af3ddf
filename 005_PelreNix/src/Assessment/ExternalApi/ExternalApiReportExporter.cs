/*
 * Builds the external API JSON for a diagnostic report and checks it at each stage before handing
 * it out.
 */
using System.IO;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// <see cref="DiagnosticReportModel"/> から外部 API JSON を生成し、検証する。
/// </summary>
public sealed class ExternalApiReportExporter
{
    public ExternalApiReportDto CreateDto(DiagnosticReportModel model) =>
        ExternalApiReportMapper.Map(model);

    /// <summary>
    /// Checks run first on the DTO and then on the serialized bytes; any failing step throws, so no
    /// bytes are returned.
    /// </summary>
    public byte[] ExportJson(DiagnosticReportModel model)
    {
        var dto = CreateDto(model);
        ExternalApiDtoValidator.Validate(dto);
        ExternalApiPrivacyValidator.ValidateDto(dto);

        var bytes = ExternalApiJsonSerializer.Serialize(dto);
        ExternalApiJsonSchemaValidator.Validate(bytes);
        ExternalApiPrivacyValidator.ValidateBytes(bytes);

        return bytes;
    }

    public void ExportJson(DiagnosticReportModel model, Stream destination)
    {
        ArgumentNullException.ThrowIfNull(destination);
        var bytes = ExportJson(model);
        // Bytes are written only after every check has passed; flushing and disposing the stream
        // are left to the caller.
        destination.Write(bytes, 0, bytes.Length);
    }
}
