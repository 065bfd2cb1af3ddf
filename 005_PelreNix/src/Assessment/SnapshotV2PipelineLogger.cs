/*
 * Appends one line per pipeline event to Logs/snapshot_pipeline.log under the application's base
 * directory. Each line is a local round-trip timestamp followed by a message built from enum names
 * or sanitized short strings. Appends are serialized by a lock, and any failure while writing is
 * swallowed.
 */
using System.IO;

namespace PelreNix.Assessment;

/// <summary>
/// Low-volume diagnostics-only status logging for v2 pipeline activity.
/// Never logs directory paths, temp paths, exception messages, or persistence payloads.
/// </summary>
internal static class SnapshotV2PipelineLogger
{
    /// <summary>
    /// Serializes appends within this process so that concurrent events do not interleave.
    /// </summary>
    private static readonly object Gate = new();

    public static void LogSaveFailure(SnapshotV2SaveStatus status, string? errorCode)
    {
        WriteLine($"save_failed status={status} code={Sanitize(errorCode)}");
    }

    public static void LogSelectionStatus(SnapshotComparisonSelectionStatus status)
    {
        WriteLine($"selection_status={status}");
    }

    public static void LogComparisonStatus(SnapshotComparisonStatus status)
    {
        WriteLine($"comparison_status={status}");
    }

    public static void LogIdentityBuildStatus(SnapshotIdentityBuildStatus status)
    {
        WriteLine($"identity_build_status={status}");
    }

    public static void LogTemporaryQuarantined(string safeFileName)
    {
        WriteLine($"tmp_quarantined file={Sanitize(safeFileName)}");
    }

    public static void LogTemporaryMaintenanceFailed(string safeFileName)
    {
        WriteLine($"tmp_maintenance_failed file={Sanitize(safeFileName)}");
    }

    private static void WriteLine(string message)
    {
        try
        {
            var line = $"{DateTimeOffset.Now:O} {message}{Environment.NewLine}";
            var logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "snapshot_pipeline.log");
            var dir = Path.GetDirectoryName(logPath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            lock (Gate)
            {
                File.AppendAllText(logPath, line, System.Text.Encoding.UTF8);
            }
        }
        catch
        {
            // Logging must never block pipeline completion.
        }
    }

    /// <summary>
    /// Null or blank input becomes "none". Other input is trimmed and cut to 80 characters, and
    /// backslashes, slashes and colons are replaced with underscores; for example "x\y/z:w" becomes
    /// "x_y_z_w".
    /// </summary>
    private static string Sanitize(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "none";

        var trimmed = value.Trim();
        if (trimmed.Length > 80)
            trimmed = trimmed[..80];

        return trimmed
            .Replace('\\', '_')
            .Replace('/', '_')
            .Replace(':', '_');
    }
}
