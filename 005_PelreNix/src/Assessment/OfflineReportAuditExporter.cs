/*
 * Exports a sample diagnostic report built from fixed values instead of read hardware, for
 * auditing the report pipeline. TryExportFromEnvironment acts only when both environment variables
 * are set. ExportLiveProfile then builds a synthetic live model and runs the normal generation
 * service for all five formats. It copies each successful file to a fixed name and writes the
 * presenter headline and resolved language beside them. One fixed timestamp feeds both the request
 * and the model, so repeated runs carry the same generation time.
 */
using System.IO;

namespace PelreNix.Assessment;

internal static class OfflineReportAuditExporter
{
    private static readonly DateTimeOffset GeneratedAt =
        new DateTimeOffset(2026, 6, 26, 12, 10, 0, TimeSpan.FromHours(9));

    /// <summary>
    /// The return value works like an exit code: -1 means no export was requested, 0 means success,
    /// and 1 means any exception from parsing the language or exporting.
    /// </summary>
    internal static int TryExportFromEnvironment()
    {
        var outputDirectory = Environment.GetEnvironmentVariable("HG_OFFLINE_AUDIT_EXPORT_DIR");
        var languageValue = Environment.GetEnvironmentVariable("HG_OFFLINE_AUDIT_LANGUAGE");
        if (string.IsNullOrWhiteSpace(outputDirectory) || string.IsNullOrWhiteSpace(languageValue))
            return -1;

        try
        {
            ExportLiveProfile(outputDirectory, ReportLanguageCodec.Parse(languageValue));
            return 0;
        }
        catch
        {
            return 1;
        }
    }

    internal static void ExportLiveProfile(string outputDirectory, ReportLanguage language)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(outputDirectory);
        // CreateDirectory does nothing if the folder already exists, so the service always
        // receives an existing output directory.
        Directory.CreateDirectory(outputDirectory);

        var model = CreateOfflineLiveModel();
        var request = new DiagnosticReportGenerationRequest
        {
            Model = model,
            OutputDirectory = outputDirectory,
            RequestedFormats = new[]
            {
                ReportFormatKind.Html,
                ReportFormatKind.Pdf,
                ReportFormatKind.CsvSummary,
                ReportFormatKind.CsvItems,
                ReportFormatKind.Json
            },
            RequestedAt = GeneratedAt,
            ReportLanguage = language
        };

        var service = new ReportGenerationService();
        var result = service.GenerateAndSave(request);
        // PartialSuccess passes this check, but CopySuccessArtifact below throws for any of the
        // five formats that lacks a successful file, so in effect every format must succeed.
        if (result.OverallStatus is not ReportGenerationStatus.Success and not ReportGenerationStatus.PartialSuccess)
            throw new InvalidOperationException(result.ErrorCode ?? result.OverallStatus.ToString());

        // Fixed destination names with overwrite let repeated runs replace earlier copies in the
        // same folder.
        CopySuccessArtifact(result, ReportFormatKind.Html, outputDirectory, "live.html");
        CopySuccessArtifact(result, ReportFormatKind.Pdf, outputDirectory, "live.pdf");
        CopySuccessArtifact(result, ReportFormatKind.CsvSummary, outputDirectory, "live_summary.csv");
        CopySuccessArtifact(result, ReportFormatKind.CsvItems, outputDirectory, "live_items.csv");
        CopySuccessArtifact(result, ReportFormatKind.Json, outputDirectory, "live.json");

        // This prefers the resolver the request ended up with and falls back to one built from the
        // requested language, so the headline file matches that language.
        var resolver = request.ResolvedReportTextResolver ?? DiagnosticReportTextResolverFactory.Create(language);
        var headline = ReportGenerationResultPresenter.GetHeadline(result, ReportExportUiKind.Live, resolver);
        File.WriteAllText(Path.Combine(outputDirectory, "presenter_headline.txt"), headline);
        File.WriteAllText(Path.Combine(outputDirectory, "resolver_language.txt"), resolver.Language.ToString());
    }

    private static void CopySuccessArtifact(
        ReportGenerationResult result,
        ReportFormatKind format,
        string outputDirectory,
        string destinationName)
    {
        // Takes the first successful entry for the format. A missing entry, a null path or a file
        // absent from disk all raise FileNotFoundException.
        var file = result.Files.FirstOrDefault(f =>
            f.FormatKind == format && f.Status == ReportFileStatus.Success);
        if (file?.OutputPath is null || !File.Exists(file.OutputPath))
            throw new FileNotFoundException($"Missing exported file for {format}.", file?.OutputPath);

        File.Copy(file.OutputPath, Path.Combine(outputDirectory, destinationName), overwrite: true);
    }

    private static DiagnosticReportModel CreateOfflineLiveModel()
    {
        // Every required item is satisfied and SMART is read with no warning, so the sample
        // follows the healthy path.
        var requiredItems = new DiagnosticRequiredItemsState
        {
            CpuIdentity = RequiredItemAcquisitionState.Satisfied,
            MemoryTotal = RequiredItemAcquisitionState.Satisfied,
            SystemDriveDetected = RequiredItemAcquisitionState.Satisfied,
            SystemDriveCapacity = RequiredItemAcquisitionState.Satisfied,
            SmartAvailability = SmartAvailabilityState.Succeeded,
            SmartCriticalAssessment = SmartCriticalAssessment.AvailableNoWarning
        };

        var session = new DiagnosticSession(HardwareAssessmentInput.Create(requiredItems));
        var result = HardwareAssessmentResult.CreateLive(HardwareAssessmentStatus.Good);

        // The session is given its Good result before it is handed to the factory.
        session.SetAssessmentResult(result);
        // AppVersion falls back to the literal offline-audit when the assembly has no version. A
        // failed factory call throws with its error code, so Model is dereferenced only after
        // success.
        var create = DiagnosticReportModelFactory.CreateFromLiveSession(new LiveReportInput
        {
            Session = session,
            SystemInfo = CreateOfflineSystemInfo(),
            AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString()
                ?? "offline-audit",
            GeneratedAt = GeneratedAt
        });

        if (!create.IsSuccess)
            throw new InvalidOperationException(create.ErrorCode);
        return create.Model!;
    }

    private static SystemInfo CreateOfflineSystemInfo()
    {
        return new SystemInfo
        {
            CpuName = "Offline Audit CPU",
            CpuCores = "8",
            RamTotal = "16GB",
            RamSpec = "DDR4",
            DiskModel = "Offline Audit SSD",
            DiskTotal = "512GB",
            DiskInterface = "NVMe",
            OsName = "Windows 11",
            OsBuild = "22631",
            LicenseStatus = "Licensed",
            DefenderStatus = "On",
            DnsServer = "127.0.0.1",
            SmartStatus = "OK"
        };
    }
}
