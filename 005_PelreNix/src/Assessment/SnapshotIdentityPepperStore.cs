/*
 * Keeps a per-install random key in a Base64 text file under a Settings directory and returns it
 * inside a load result. LoadOrCreate serializes callers in this process with a lock per file path
 * and makes sure the directory exists. It then either reads and validates the existing file or
 * creates a new one. Creation writes 32 random bytes to a .tmp sibling opened with CreateNew,
 * flushes them to disk, renames the file onto the final name without overwriting, and rereads it,
 * so concurrent processes settle on whichever key was renamed first. Exceptions become failure
 * statuses rather than escaping to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelreNix.Assessment;

/// <summary>
/// Loads or lazily creates the local install-specific pepper used only to generate
/// keyed snapshot identity hashes. It is not a secret, TPM, Windows Credential Store,
/// BitLocker, long-term signing key, or proof against an attacker who already controls
/// the machine and this resource directory.
/// </summary>
public sealed class SnapshotIdentityPepperStore
{
    /// <summary>
    /// Minimum accepted pepper size in bytes. The pepper is used as the HMAC-SHA256 key;
    /// 32 bytes / 256 bits is secure parameter sizing and stays aligned with the existing
    /// SHA-256 output length.
    /// </summary>
    public const int MinPepperBytes = 32;

    /// <summary>
    /// Current pepper sidecar file name stored in the installed Settings directory.
    /// </summary>
    public const string PepperFileName = "identity.pepper";

    /// <summary>
    /// Shared by all instances and keyed by the path string, so stores given the same path string
    /// lock the same object. It only coordinates threads of this process; the CreateNew open and
    /// the no-overwrite rename handle other processes.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> PepperFileLocks = new();
    private readonly string _settingsDirectory;

    /// <summary>
    /// Creates a pepper store rooted at the default Settings directory:
    /// AppDomain base directory + "Settings".
    /// </summary>
    public SnapshotIdentityPepperStore()
        : this(GetDefaultSettingsDirectory())
    {
    }

    /// <summary>
    /// Creates a pepper store rooted at an explicit Settings directory. This constructor
    /// exists for tests; normal production callers use the parameterless constructor.
    /// </summary>
    /// <param name="settingsDirectory">Directory containing the pepper sidecar.</param>
    internal SnapshotIdentityPepperStore(string settingsDirectory)
    {
        // Null throws ArgumentNullException and empty or whitespace throws ArgumentException, so
        // PepperFilePath always has a real directory part.
        ArgumentException.ThrowIfNullOrWhiteSpace(settingsDirectory);
        _settingsDirectory = settingsDirectory;
    }

    /// <summary>
    /// Returns the trusted default directory where the pepper sidecar lives.
    /// </summary>
    public static string GetDefaultSettingsDirectory() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings");

    /// <summary>
    /// Returns the fixed pepper sidecar path used by production code.
    /// </summary>
    public static string GetDefaultPepperFilePath() => Path.Combine(GetDefaultSettingsDirectory(), PepperFileName);

    /// <summary>
    /// Full path to this store's pepper sidecar.
    /// </summary>
    public string PepperFilePath => Path.Combine(_settingsDirectory, PepperFileName);

    /// <summary>
    /// Lives beside the final file in the same directory, so File.Move is a rename within one
    /// volume.
    /// </summary>
    private string TemporaryPepperFilePath => PepperFilePath + ".tmp";

    /// <summary>
    /// Loads a valid binary pepper or atomically creates one if the file does not exist.
    /// Manual/user writes must not rotate a valid pepper implicitly; only this no-file
    /// path may create or replace identity.pepper.
    /// </summary>
    public SnapshotIdentityPepperLoadResult LoadOrCreate()
    {
        // Under contention GetOrAdd may run the factory more than once, but only one object is
        // stored per key, so every caller locks the same instance.
        object fileLock = PepperFileLocks.GetOrAdd(PepperFilePath, static _ => new object());
        lock (fileLock)
        {
            try
            {
                // The directory is created first so that opening the temp file with CreateNew can
                // succeed on a first run.
                EnsureSettingsDirectoryExists();

                if (File.Exists(PepperFilePath))
                {
                    return LoadExisting();
                }

                return CreateNewAtomic();
            }
            catch (UnauthorizedAccessException)
            {
                // Catches run from specific to general: UnauthorizedAccessException maps to
                // AccessDenied, other IOExceptions map to UnknownIoFailure, and any other
                // exception maps to PepperUnavailable.
                return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.AccessDenied);
            }
            catch (IOException)
            {
                return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.UnknownIoFailure);
            }
            catch (Exception)
            {
                return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperUnavailable);
            }
        }
    }

    private void EnsureSettingsDirectoryExists()
    {
        if (!Directory.Exists(_settingsDirectory))
        {
            Directory.CreateDirectory(_settingsDirectory);
        }
    }

    private SnapshotIdentityPepperLoadResult LoadExisting()
    {
        byte[] pepperBytes;
        try
        {
            // Trim drops a trailing newline or spaces left by hand edits. Whitespace-only content
            // fails as invalid before it reaches the decoder.
            string fileText = File.ReadAllText(PepperFilePath, Encoding.UTF8).Trim();
            if (string.IsNullOrWhiteSpace(fileText))
            {
                return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperInvalid);
            }

            // A 32-byte key is stored as 44 Base64 characters (11 groups of 4 with one '=' pad).
            // Malformed text throws FormatException, which is mapped to PepperInvalid below.
            pepperBytes = Convert.FromBase64String(fileText);
        }
        catch (FormatException)
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperInvalid);
        }
        catch (UnauthorizedAccessException)
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.AccessDenied);
        }
        catch (IOException)
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.UnknownIoFailure);
        }

        // Decoded keys shorter than 32 bytes are reported as PepperInvalid and are never replaced
        // on this path. Longer keys are accepted.
        if (!IsValidPepper(pepperBytes))
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperInvalid);
        }

        return SnapshotIdentityPepperLoadResult.Success(pepperBytes);
    }

    private SnapshotIdentityPepperLoadResult CreateNewAtomic()
    {
        // Existence is checked again because another process may have created the file since
        // LoadOrCreate looked, and the in-process lock does not cover that.
        if (File.Exists(PepperFilePath))
        {
            return LoadExisting();
        }

        // A leftover temp file may belong to another process that is still writing, so it is
        // neither reused nor deleted here. Creation reports PepperCreateFailed until that file is
        // gone.
        if (File.Exists(TemporaryPepperFilePath))
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperCreateFailed);
        }

        byte[] pepperBytes = new byte[MinPepperBytes];
        // The new key is exactly MinPepperBytes long, so it passes IsValidPepper when it is
        // reread.
        RandomNumberGenerator.Fill(pepperBytes);
        string pepperText = Convert.ToBase64String(pepperBytes);
        bool temporaryCreated = false;

        try
        {
            // CreateNew throws IOException if the temp file appeared after the check above.
            // WriteThrough and the disk flush push the bytes to storage before the rename
            // publishes the file, so a crash does not leave an empty identity.pepper.
            using (FileStream temporaryStream = new(
                       TemporaryPepperFilePath,
                       FileMode.CreateNew,
                       FileAccess.Write,
                       FileShare.None,
                       bufferSize: 256,
                       FileOptions.WriteThrough))
            {
                // Marks the temp file as created by this call as soon as it exists, so the finally
                // block removes it on every exit, a failed write included, until the rename succeeds.
                temporaryCreated = true;
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(pepperText);
                temporaryStream.Write(utf8Bytes, 0, utf8Bytes.Length);
                temporaryStream.Flush(flushToDisk: true);
            }

            try
            {
                // With overwrite set to false, an existing identity.pepper is never replaced: the
                // rename either publishes this key or fails.
                File.Move(TemporaryPepperFilePath, PepperFilePath, overwrite: false);
                temporaryCreated = false;
            }
            catch (UnauthorizedAccessException)
            {
                // temporaryCreated is still true here, so the finally block deletes the temp file.
                return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.AccessDenied);
            }
            catch (IOException) when (File.Exists(PepperFilePath))
            {
                // Another process won the race, so this call drops its own temp file and returns
                // the key already on disk; both processes then use the same key.
                TryDeleteTemporaryFile();
                return LoadExisting();
            }
            catch (IOException)
            {
                return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperCreateFailed);
            }

            // The published file is reread instead of returning pepperBytes, so the result is
            // exactly what later loads will see. Any read failure at this point becomes
            // PepperCreateFailed.
            SnapshotIdentityPepperLoadResult loaded = LoadExisting();
            return loaded.IsSuccess
                ? loaded
                : SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperCreateFailed);
        }
        catch (UnauthorizedAccessException)
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.AccessDenied);
        }
        catch (IOException) when (File.Exists(TemporaryPepperFilePath) && !temporaryCreated)
        {
            // Reached when CreateNew failed because the temp file already existed. The outcome is
            // the same as the general IOException case below.
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperCreateFailed);
        }
        catch (IOException)
        {
            return SnapshotIdentityPepperLoadResult.Failure(SnapshotIdentityPepperStatus.PepperCreateFailed);
        }
        finally
        {
            // Cleanup runs only while temporaryCreated is true, so a temp file created by another
            // process is left alone.
            if (temporaryCreated)
            {
                TryDeleteTemporaryFile();
            }
        }
    }

    private void TryDeleteTemporaryFile()
    {
        try
        {
            if (File.Exists(TemporaryPepperFilePath))
            {
                File.Delete(TemporaryPepperFilePath);
            }
        }
        catch
        {
            // Best-effort cleanup only; a leftover temp file blocks future create attempts safely.
        }
    }

    /// <summary>
    /// Null or fewer than 32 bytes is invalid. The span overload below applies the same length rule
    /// to callers that hold spans.
    /// </summary>
    internal static bool IsValidPepper(byte[]? pepperBytes)
    {
        return pepperBytes is not null && pepperBytes.Length >= MinPepperBytes;
    }

    internal static bool IsValidPepper(ReadOnlySpan<byte> pepperBytes)
    {
        return pepperBytes.Length >= MinPepperBytes;
    }
}
