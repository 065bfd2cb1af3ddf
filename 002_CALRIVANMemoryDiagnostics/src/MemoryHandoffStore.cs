namespace CALRIVAN.MemoryDiagnostics;

/// <summary>Handoff constants shared by the Inspector and the Validator.</summary>
public static class MemoryHandoffStore
{
    public const string DefaultSourceName = "CALRIVAN PC Inspector";
}
