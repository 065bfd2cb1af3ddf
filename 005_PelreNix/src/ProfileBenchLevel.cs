/*
 * Names the profile bench levels by what they mean for reports: None is the level at which no
 * benchmark runs, which the profile calls Skip.
 */
namespace PelreNix;

internal static class ProfileBenchLevel
{
    public const BenchmarkLevel None = BenchmarkLevel.Skip;
}
