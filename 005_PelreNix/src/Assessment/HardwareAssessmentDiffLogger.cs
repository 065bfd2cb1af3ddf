/*
 * Records, as JSON Lines in assessment_diff.log, how the legacy status strings compare with the
 * new assessment's primary status and item codes, and also records assessment failures and
 * duplicate rule-pack keys. The usual order is CreateComparisonEntry, which checks the result's
 * invariants and computes HasDifference, followed by TryLogAssessmentComparison, which re-checks
 * the entry and appends one line. All writers go through WriteLine, which uses the Logs folder
 * beside the app unless LogDirectoryOverride is set. Both static hooks are process-wide and shared
 * by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelreNix.Assessment;

/// <summary>
/// Side-by-side diff logger.
/// Writes assessment_diff.log (JSON Lines) for side-by-side comparison of
/// legacy summary string vs new status/items/confirmations.
///
/// Design constraints:
///   - Assessment engine failures must NOT be swallowed (return false or propagate).
///   - A failed TryLogAssessmentComparison / TryLogAssessmentFailure must still notify
///     the caller so refresh can continue with a visible warning (never silent).
///   - Logger write failures must NOT propagate to UI; they are swallowed silently.
///   - Logger internals must NOT write back to the app log (infinite loop / direct UI affect).
///   - HardwareAssessmentResult invariants are enforced here; HardwareAssessmentDiffLogEntry
///     is the sole logging type — no independent invariant duplication.
/// All public methods are safe to call even if the Logs/ directory does not exist.
/// </summary>
public static class HardwareAssessmentDiffLogger
{
    /// <summary>Test-only override. When set, diff lines are written here instead of {AppBase}/Logs.</summary>
    internal static string? LogDirectoryOverride { get; set; }

    /// <summary>Test/UI hook when comparison or failure logging cannot be written.</summary>
    internal static Action<HardwareAssessmentDiffLogEntry>? WriteFailureCallback { get; set; }

    /// <summary>Build a comparison entry from an already-computed assessment result.</summary>
    public static HardwareAssessmentDiffLogEntry CreateComparisonEntry(
        Guid scanTraceId,
        Guid sessionId,
        HardwareAssessmentResult result,
        string legacyHardwareDetailStatus,
        string legacyDiagnosticStatus)
    {
        // Throws before any entry exists, so a result that breaks the status rules reaches the
        // caller of this method instead of being turned into a log line.
        ValidateResultInvariant(result);

        // The enum name becomes a plain string and is compared to the legacy strings with ordinal
        // equality, so "ReviewRecommended" only matches that exact casing.
        var newPrimary = result.PrimaryStatus.ToString();
        // The flag is false only when all three strings are equal. For example, legacy "X" and "X"
        // with new "X" gives false, while legacy "X" and "X" with new "ReviewRecommended" gives
        // true.
        bool hasDiff =
            legacyHardwareDetailStatus != newPrimary ||
            legacyDiagnosticStatus    != newPrimary    ||
            legacyHardwareDetailStatus != legacyDiagnosticStatus;

        // Codes are sorted ordinally, so the same set of items yields an identical line whatever
        // order the evaluator produced them in.
        return new HardwareAssessmentDiffLogEntry
        {
            ScanTraceId             = scanTraceId,
            SessionId               = sessionId,
            LegacyHardwareDetailStatus = legacyHardwareDetailStatus,
            LegacyDiagnosticStatus     = legacyDiagnosticStatus,
            NewPrimaryStatus           = newPrimary,
            ConfirmationCodes          = OrderCodes(result.ConfirmationReasons),
            UnconfirmedCodes           = OrderCodes(result.UnconfirmedItems),
            InformationalCodes         = OrderCodes(result.InformationalItems),
            HasDifference              = hasDiff,
            EvaluatedAt                = DateTimeOffset.Now   // Local wall-clock time
        };
    }

    /// <summary>
    /// Write one diff line. Returns false if the assessment failed (caller should mark log-failure warning).
    /// Logger write failures are swallowed and invoke <see cref="WriteFailureCallback"/>.
    /// </summary>
    public static bool TryLogAssessmentComparison(HardwareAssessmentDiffLogEntry entry)
    {
        // Validation and writing share one try block, so either a broken entry or an I/O error
        // gives false.
        try
        {
            // Entries built by CreateComparisonEntry already pass this check, but entries
            // constructed directly are checked only here.
            ValidateLoggedEntry(entry);
            WriteLine(Serialize(entry));
            return true;
        }
        catch
        {
            // The callback gets the entry that could not be logged. When no callback is set, the
            // failure is reported only through the return value.
            WriteFailureCallback?.Invoke(entry);
            return false;
        }
    }

    /// <summary>Backward-compatible wrapper; ignores return value.</summary>
    public static void LogAssessmentComparison(HardwareAssessmentDiffLogEntry entry)
        => TryLogAssessmentComparison(entry);

    /// <summary>Log when the new assessment engine fails; does not affect existing summary.</summary>
    public static bool TryLogAssessmentFailure(
        Guid scanTraceId,
        Guid? sessionId,
        Exception exception)
    {
        // Legacy and new status strings stay "" and code lists stay empty. FailureReason reads
        // like "InvalidOperationException: message", with the type name but not the namespace.
        var entry = new HardwareAssessmentDiffLogEntry
        {
            ScanTraceId       = scanTraceId,
            SessionId         = sessionId,
            AssessmentSucceeded = false,
            FailureReason     = $"{exception.GetType().Name}: {exception.Message}",
            EvaluatedAt       = DateTimeOffset.Now
        };
        // No invariant check runs here. A write error invokes WriteFailureCallback and returns
        // false.
        try
        {
            WriteLine(Serialize(entry));
            return true;
        }
        catch
        {
            WriteFailureCallback?.Invoke(entry);
            return false;
        }
    }

    /// <summary>Backward-compatible wrapper; ignores return value.</summary>
    public static void LogAssessmentFailure(
        Guid scanTraceId,
        Guid? sessionId,
        Exception exception)
        => TryLogAssessmentFailure(scanTraceId, sessionId, exception);

    // ── HardwareAssessmentResult Invariant Checks (forwarded to entry rules) ──

    internal static void ValidateResultInvariant(HardwareAssessmentResult result)
    {
        // A null result throws ArgumentNullException rather than being logged as a failure.
        ArgumentNullException.ThrowIfNull(result);

        // Invariant 1: confirmations => ReviewRecommended
        if (result.ConfirmationReasons.Count > 0
            && result.PrimaryStatus != HardwareAssessmentStatus.ReviewRecommended)
        {
            // For example, one confirmation reason with PrimaryStatus PartiallyUnverified throws.
            // The rule does not limit what ReviewRecommended may contain.
            throw new InvalidOperationException(
                "HardwareAssessmentResult invariant violated: confirmations present " +
                $"but PrimaryStatus is {result.PrimaryStatus}.");
        }

        // Invariant 2: unconfirmed-only => PartiallyUnverified
        if (result.ConfirmationReasons.Count == 0
            && result.UnconfirmedItems.Count > 0
            && result.PrimaryStatus != HardwareAssessmentStatus.PartiallyUnverified)
        {
            // Reached only when there are no confirmations. A result with empty confirmation and
            // unconfirmed lists is not constrained by either rule.
            throw new InvalidOperationException(
                "HardwareAssessmentResult invariant violated: unconfirmed present " +
                $"but PrimaryStatus is {result.PrimaryStatus}.");
        }
    }

    /// <summary>
    /// Only the confirmation rule is re-checked at entry level, by comparing the status string to
    /// the enum name. The unconfirmed rule is not repeated here.
    /// </summary>
    internal static void ValidateLoggedEntry(HardwareAssessmentDiffLogEntry entry)
    {
        if (entry.ConfirmationCodes.Count > 0
            && entry.NewPrimaryStatus != HardwareAssessmentStatus.ReviewRecommended.ToString())
        {
            throw new InvalidOperationException(
                "Diff log invariant violated: confirmationCodes present but newPrimaryStatus is " +
                $"{entry.NewPrimaryStatus}.");
        }
    }

    // ── RulePack Conflict Logger (best-effort, never propagates) ──────────

    /// <summary>Call once at startup when duplicate RulePack rule Code(s) are detected.</summary>
    internal static void LogRulePackDuplicateKeys(IEnumerable<(string formatId, string code)> duplicateKeys)
    {
        // Keys are sorted by format id, then by code, both ordinally, so repeated startups log the
        // same duplicates in the same order. The line shares the diff file and is told apart by
        // its eventType field.
        var entry = new
        {
            eventType = "rulepack.duplicate_keys",
            keys = duplicateKeys
                .OrderBy(k => k.formatId, StringComparer.Ordinal)
                .ThenBy(k => k.code, StringComparer.Ordinal)
                .Select(k => new { packId = k.formatId, ruleId = k.code })
                .ToArray(),
            loggedAt = DateTimeOffset.Now
        };

        try
        {
            // Default serializer options are used, so the anonymous property names are written
            // exactly as declared.
            WriteLine(JsonSerializer.Serialize(entry));
        }
        catch
        {
            // swallow — RulePack conflict log must not crash the app
        }
    }

    // ── Internal helpers ─────────────────────────────────────────────────

    private static string[] OrderCodes(IReadOnlyList<HardwareAssessmentItem> items)
        => items
            .Select(i => i.Code)
            .OrderBy(c => c, StringComparer.Ordinal)
            .ToArray();

    /// <summary>
    /// CamelCase naming with no indentation keeps each entry to one JSON object on one line. Null
    /// FailureReason and SessionId values are still written, as null.
    /// </summary>
    private static string Serialize(HardwareAssessmentDiffLogEntry entry)
        => JsonSerializer.Serialize(entry, new JsonSerializerOptions
        {
            WriteIndented  = false,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });

    private static void WriteLine(string jsonLine)
    {
        // An override replaces the whole folder path, so test output never reaches the app's Logs
        // folder.
        var logDir = LogDirectoryOverride
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        // This does nothing when the folder already exists and creates it otherwise, so logging
        // works on a fresh install.
        Directory.CreateDirectory(logDir);
        var filePath = Path.Combine(logDir, "assessment_diff.log");
        // Each call appends one line ending in the platform newline and keeps earlier lines, so
        // the file grows across runs.
        File.AppendAllText(filePath, jsonLine + Environment.NewLine, Encoding.UTF8);
    }
}

/// <summary>
/// Diff log entry — the sole logging contract.
/// Fields are fixed at construction time.  Invariant validation lives in
/// <see cref="HardwareAssessmentDiffLogger"/> and is called before every comparison write.
/// </summary>
public sealed class HardwareAssessmentDiffLogEntry
{
    public Guid   ScanTraceId             { get; init; }
    public Guid?  SessionId               { get; init; }
    /// <summary>
    /// Only failure entries set this to false, and it is true for every comparison entry.
    /// </summary>
    public bool   AssessmentSucceeded     { get; init; } = true;
    public string LegacyHardwareDetailStatus { get; init; } = "";
    public string LegacyDiagnosticStatus     { get; init; } = "";
    /// <summary>
    /// Failure entries keep the empty default. Because of that, ValidateLoggedEntry would reject
    /// such an entry only if it also carried confirmation codes.
    /// </summary>
    public string NewPrimaryStatus           { get; init; } = "";
    public IReadOnlyList<string> ConfirmationCodes { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> UnconfirmedCodes  { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> InformationalCodes { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Set only by TryLogAssessmentFailure and null on comparison entries.
    /// </summary>
    public string? FailureReason { get; init; }
    public bool   HasDifference  { get; init; }
    /// <summary>
    /// Local time with its UTC offset, taken when the entry is built rather than when it is
    /// written.
    /// </summary>
    public DateTimeOffset EvaluatedAt { get; init; }
}
