/*
 * Loads the handoff JSON as UTF-8 and deserialises it into a payload. It returns null with an
 * error message when the file is missing, when deserialisation yields null, when the payload fails
 * IsValid, or when anything throws. A v2 payload with slots is returned as read, and other valid
 * payloads are upgraded to the legacy shape.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using CALRIVAN.MemoryDiagnostics;

namespace HG_Memory_Validator;

/// <summary>
/// CALRIVAN PC Inspector から引き渡された JSON を読み込む（schema v1/v2、旧形式互換）。
/// </summary>
internal static class MemoryHandoffLoader
{
    internal static MemoryHandoffPayload? TryLoad(string? jsonPath, out string? error)
    {
        error = null;
        try
        {
            // File.Exists returns false for a null path, so a null path ends up here.
            if (!File.Exists(jsonPath))
            {
                error = "引き渡しファイルが見つかりません。";
                return null;
            }

            var json    = File.ReadAllText(jsonPath, Encoding.UTF8);
            var payload = JsonSerializer.Deserialize<MemoryHandoffPayload>(json);

            if (payload is null)
            {
                error = "引き渡しデータを読み取れませんでした。";
                return null;
            }

            if (payload.SchemaVersion >= 2 && payload.Inventory.Slots.Count > 0)
                return payload;

            // A valid v2 payload without slots also reaches this point and is downgraded to schema
            // 1.
            if (MemoryHandoffPayload.IsValid(payload))
                return UpgradeLegacyPayload(payload);

            error = "JSON ファイルが見つからないか、規格情報が空です。";
            return null;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return null;
        }
    }

    /// <summary>
    /// Any inventory in the JSON is replaced by a fresh one built from the top-level spec, form
    /// factor, bench speeds and capture time.
    /// </summary>
    private static MemoryHandoffPayload UpgradeLegacyPayload(MemoryHandoffPayload legacy) =>
        legacy with
        {
            SchemaVersion = 1,
            Inventory = new MemoryInventorySnapshot
            {
                CapturedAtUtc = legacy.CapturedAtUtc,
                AggregatedSpec = legacy.MemorySpec,
                FormFactor     = legacy.FormFactor,
                BenchReadMBs   = legacy.BenchReadMBs,
                BenchWriteMBs  = legacy.BenchWriteMBs
            }
        };
}
