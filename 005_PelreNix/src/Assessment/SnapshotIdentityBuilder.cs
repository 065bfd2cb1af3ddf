/*
 * Turns raw machine identifiers into a stored snapshot identity. First the pepper is loaded or
 * created, then the input is normalised and its confidence rated. When the confidence is above
 * None, the canonical bytes are hashed with HMAC-SHA256, using the pepper as the key. A pepper
 * problem gives a failure status. An identity that cannot be used still gives Success, but with a
 * null identity and None confidence.
 */
using System.Security.Cryptography;

namespace PelreNix.Assessment;

public sealed class SnapshotIdentityBuilder
{
    /// <summary>
    /// This version is written both into the canonical bytes and into the identity, so changing it
    /// changes every hash produced for the same machine.
    /// </summary>
    public const int CurrentIdentityVersion = 1;

    private readonly SnapshotIdentityPepperStore _pepperStore;

    public SnapshotIdentityBuilder()
        : this(new SnapshotIdentityPepperStore())
    {
    }

    internal SnapshotIdentityBuilder(SnapshotIdentityPepperStore pepperStore)
    {
        _pepperStore = pepperStore;
    }

    public SnapshotIdentityBuildResult Build(SnapshotIdentityInput input)
    {
        // Loading may create a new pepper. Any status other than success, or a null pepper, stops
        // the build before any hashing.
        SnapshotIdentityPepperLoadResult pepperResult = _pepperStore.LoadOrCreate();
        if (!pepperResult.IsSuccess || pepperResult.Pepper is null)
        {
            return SnapshotIdentityBuildResult.FromPepperFailure(pepperResult.Status);
        }

        return Build(input, pepperResult.Pepper);
    }

    public SnapshotIdentityBuildResult Build(SnapshotIdentityInput input, ReadOnlySpan<byte> pepper)
    {
        ArgumentNullException.ThrowIfNull(input);

        if (!SnapshotIdentityPepperStore.IsValidPepper(pepper))
        {
            return SnapshotIdentityBuildResult.FromPepperFailure(SnapshotIdentityPepperStatus.PepperInvalid);
        }

        SnapshotIdentityNormalizedValues normalized = SnapshotIdentityNormalizer.Normalize(input);
        SnapshotIdentityEvaluationResult evaluation = SnapshotIdentityConfidenceEvaluator.Evaluate(normalized);
        // At None confidence no hash is computed, and the result is still Success.
        if (evaluation.Confidence == IdentityConfidence.None)
        {
            return SnapshotIdentityBuildResult.Success(null, IdentityConfidence.None);
        }

        byte[] canonicalBytes = SnapshotIdentityCanonicalBuilder.BuildCanonicalBytes(CurrentIdentityVersion, normalized);
        // HMAC-SHA256 yields 32 bytes, which become 64 lowercase hexadecimal characters.
        string identityHash = Convert.ToHexString(HMACSHA256.HashData(pepper, canonicalBytes)).ToLowerInvariant();

        SnapshotV2Identity identity = new()
        {
            IdentityVersion = CurrentIdentityVersion,
            IdentityHash = identityHash,
            IdentityConfidence = evaluation.Confidence,
            ComponentsAvailable = evaluation.ComponentsAvailable.ToArray()
        };

        // If the built identity fails validation, it is dropped and the result is reported as
        // Success with None confidence, not as a failure.
        if (!SnapshotIdentityValidator.TryValidate(identity, out _))
        {
            return SnapshotIdentityBuildResult.Success(null, IdentityConfidence.None);
        }

        return SnapshotIdentityBuildResult.Success(identity, evaluation.Confidence);
    }
}
