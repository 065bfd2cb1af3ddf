namespace CALRIVAN.MemoryDiagnostics;

/// <summary>Benchmark policy exposed to the Inspector (Core).</summary>
public static class InspectorMemoryBenchPolicy
{
    /// <summary>Simple copy read/write must not warn the user.</summary>
    public static bool InspectorMayWarnUserFromSimpleCopyBench => false;
}
