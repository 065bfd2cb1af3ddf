/*
 * Holds one value code's handling and its value length limit, which is 512 characters unless
 * given.
 */
namespace PelreNix.Assessment.ExternalApi;

public sealed record ExternalApiValuePolicyEntry(
    ExternalApiValueHandling Handling,
    int MaxLength = 512);
