/*
 * Saved legacy health status; NotEvaluated is 0, the default value.
 */
namespace PelreNix.Assessment;

public enum LegacySnapshotHealthStatus
{
    NotEvaluated,
    Good,
    ReviewRecommended,
}
