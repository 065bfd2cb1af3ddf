/*
 * Saves a validated v2 snapshot as indented JSON to "<destination>/<Id>.json" through the atomic
 * writer ("<Id>.json.tmp" first), and accepts the written bytes only when they read back as a
 * document equivalent to the one saved.
 */
using System.IO;
using System.Text.Json;

namespace PelreNix.Assessment;

/// <summary>
/// Each Save validates the document, serializes it, and hands the text to the atomic writer
/// together with a read-back check; one writer instance serves every call and can be injected.
/// </summary>
public sealed class SnapshotV2SaveService
{
    private readonly AtomicReportFileWriter _writer;

    /// <summary>
    /// A null writer means a default AtomicReportFileWriter.
    /// </summary>
    public SnapshotV2SaveService(AtomicReportFileWriter? writer = null)
    {
        _writer = writer ?? new AtomicReportFileWriter();
    }

    public SnapshotV2SaveResult Save(SnapshotV2Document document, SnapshotV2SaveContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The document is checked before the destination, so an invalid document reports
        // InvalidDocument even when the directory is also missing.
        if (!SnapshotV2DocumentValidator.TryValidateForSave(document, out var documentError))
            return SnapshotV2SaveResult.Failure(SnapshotV2SaveStatus.InvalidDocument, errorCode: documentError);
        if (string.IsNullOrWhiteSpace(context.DestinationDirectory))
            return SnapshotV2SaveResult.Failure(SnapshotV2SaveStatus.InvalidDestination);
        if (!Directory.Exists(context.DestinationDirectory))
            return SnapshotV2SaveResult.Failure(SnapshotV2SaveStatus.DestinationDirectoryUnavailable);

        // The document Id becomes the file name; the temporary path is computed here only so it
        // can be reported in the result.
        var finalPath = Path.Combine(context.DestinationDirectory, document.Id + ".json");
        var temporaryPath = finalPath + ".tmp";
        // The same options serialize and read back, so naming or enum settings cannot make the
        // round-trip differ.
        var options = SnapshotJsonSerializerOptions.Create(indented: true);
        var json = JsonSerializer.Serialize(document, options);

        // The callback receives the written bytes; returning null accepts them, and returning a
        // status name rejects the write.
        var write = _writer.WriteTextAtomically(finalPath, json, null, bytes =>
        {
            try
            {
                var readBack = JsonSerializer.Deserialize<SnapshotV2Document>(bytes, options);
                // The out detail from the comparer is discarded, so any mismatch surfaces only as
                // VerificationFailed.
                return readBack is not null && SnapshotV2DocumentComparer.AreEquivalent(document, readBack, out _)
                    ? null
                    : nameof(SnapshotV2SaveStatus.VerificationFailed);
            }
            catch (JsonException)
            {
                return nameof(SnapshotV2SaveStatus.VerificationFailed);
            }
        });

        if (write.IsSuccess)
            return SnapshotV2SaveResult.Success(finalPath, temporaryPath);

        // The writer's error code is mapped back onto the status enum by name. For example,
        // "VerificationFailed" from the callback round-trips to that status, while an unrecognised
        // code or "Success" becomes UnknownIoFailure. The raw code is kept in both cases.
        var status = Enum.TryParse<SnapshotV2SaveStatus>(write.ErrorCode, out var parsed) && parsed != SnapshotV2SaveStatus.Success
            ? parsed
            : SnapshotV2SaveStatus.UnknownIoFailure;
        return SnapshotV2SaveResult.Failure(status, temporaryPath, write.ErrorCode);
    }
}

/// <summary>Deletes "*.json.tmp" files a broken save left in the snapshot directory.</summary>
public sealed class SnapshotTemporaryFileMaintenance
{
    public sealed class MaintenanceRequest
    {
        public required string SnapshotDirectory { get; init; }
    }

    public void Run(MaintenanceRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A missing directory is a no-op; only its top level is searched.
        if (!Directory.Exists(request.SnapshotDirectory)) return;

        // Each file is deleted independently; a locked or access-denied file is skipped silently,
        // so one failure does not stop the rest.
        foreach (var path in Directory.GetFiles(request.SnapshotDirectory, "*.json.tmp", SearchOption.TopDirectoryOnly))
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
