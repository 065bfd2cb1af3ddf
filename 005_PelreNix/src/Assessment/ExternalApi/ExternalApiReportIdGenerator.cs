/*
 * Builds a deterministic report id by joining five fields with '|' into a seed and hashing it as a
 * name-based version 5 UUID under a fixed namespace. Identical inputs always give the same
 * lowercase hyphenated id.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PelreNix.Assessment.ExternalApi;

public static class ExternalApiReportIdGenerator
{
    public static readonly Guid NamespaceUuid = new("6ffd3b2e-8c4a-5d5a-9b1e-0a4d5e6f7081");

    public static string Generate(
        ReportSourceKind sourceKind,
        ReportProfile reportProfile,
        DateTimeOffset diagnosedAt,
        DateTimeOffset generatedAt,
        string snapshotIdOrEmpty)
    {
        var source = ExternalApiEnumMapper.MapSourceKind(sourceKind);
        var profile = ExternalApiEnumMapper.MapReportProfile(reportProfile);
        // Timestamps go through the CSV formatter, so any change to that format changes every
        // generated id.
        var diagnosed = FormatDateTime(diagnosedAt);
        var generated = FormatDateTime(generatedAt);
        // Null and empty snapshot ids give the same seed, which ends in an empty field after the
        // last '|'.
        var snapshot = snapshotIdOrEmpty ?? string.Empty;
        var seed = string.Join('|', source, profile, diagnosed, generated, snapshot);
        var guid = CreateUuidV5(NamespaceUuid, Encoding.UTF8.GetBytes(seed));
        return guid.ToString("d").ToLowerInvariant();
    }

    internal static string FormatDateTime(DateTimeOffset value)
        => DiagnosticCsvEncoding.FormatDateTime(value);

    private static Guid CreateUuidV5(Guid namespaceId, ReadOnlySpan<byte> name)
    {
        var namespaceBytes = namespaceId.ToByteArray();
        // Guid.ToByteArray stores the first three fields little-endian; the swap gives the
        // big-endian order the hash uses, and the later swap restores the layout the Guid
        // constructor expects.
        SwapByteOrder(namespaceBytes);

        Span<byte> hash = stackalloc byte[20];
        var buffer = new byte[16 + name.Length];
        namespaceBytes.CopyTo(buffer, 0);
        name.CopyTo(buffer.AsSpan(16));
        SHA1.HashData(buffer, hash);

        var result = new byte[16];
        hash[..16].CopyTo(result);
        // Keeps the first 16 of the 20 SHA-1 bytes, then sets the version nibble to 5 and the top
        // variant bits to 10.
        result[6] = (byte)((result[6] & 0x0F) | 0x50);
        result[8] = (byte)((result[8] & 0x3F) | 0x80);
        SwapByteOrder(result);
        return new Guid(result);
    }

    private static void SwapByteOrder(byte[] guid)
    {
        Array.Reverse(guid, 0, 4);
        Array.Reverse(guid, 4, 2);
        Array.Reverse(guid, 6, 2);
    }
}
