/*
 * Feature switch for the v2 snapshot schema, read from the user's settings.
 */
namespace PelreNix
{
    public static class SnapshotSchemaFeatureFlags
    {
        public static bool IsSnapshotSchemaV2Enabled => AppSettings.Load().UseSnapshotSchemaV2;
    }
}
