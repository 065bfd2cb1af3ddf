/*
 * Outcomes of reading a snapshot document, with separate success values for V2 and legacy V1.
 */
using System.Text.Json;

namespace PelreNix.Assessment;

public enum SnapshotReadStatus
{
    NotEvaluated,
    SuccessV2,
    SuccessLegacyV1,
    SuccessLegacyV0,
    NotFound,
    Corrupt,
    UnsupportedSchema,
    AccessDenied,
    InvalidSchemaVersion,
    InvalidPrimaryStatus,
    InvalidDocument,
}
