/*
 * Writes a report to "<final>.tmp", reads the bytes back, passes them to a caller-supplied
 * validator and then moves the file into place without overwriting. All file access goes through
 * IReportFileSystem, and the physical implementation is used by default. Exceptions from the
 * write, read or move are turned into failure results. A temporary file is deleted on failure only
 * if this call created it. Argument errors are thrown, not returned.
 */
using System;
using System.IO;
using System.Text;

namespace PelreNix.Assessment;

public sealed class AtomicReportFileWriter
{
    /// <summary>
    /// The text overload encodes its content as UTF-8 with no byte-order mark.
    /// </summary>
    private static readonly UTF8Encoding Utf8WithoutEncoderBom = new(encoderShouldEmitUTF8Identifier: false);

    private readonly IReportFileSystem _fileSystem;

    /// <summary>
    /// Passing an IReportFileSystem lets the writer run against a substitute file system.
    /// </summary>
    public AtomicReportFileWriter(IReportFileSystem? fileSystem = null)
    {
        _fileSystem = fileSystem ?? new PhysicalReportFileSystem();
    }

    /// <summary>
    /// The optional pre-validator checks the string before any file is touched, and its non-null
    /// return value becomes the error code. The validator for the written bytes is required and
    /// follows the same convention: null means the bytes are acceptable.
    /// </summary>
    public AtomicReportWriteResult WriteTextAtomically(
        string finalPath,
        string content,
        Func<string, string?>? preValidateContent,
        Func<byte[], string?> validateWrittenBytes)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(finalPath);
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(validateWrittenBytes);

        if (preValidateContent is not null)
        {
            var preValidationError = preValidateContent(content);
            if (preValidationError is not null)
                return AtomicReportWriteResult.Failure(preValidationError);
        }

        // Both existence checks run before anything is created, so an existing report or a
        // leftover temporary file makes the call fail without changing either file.
        if (_fileSystem.FileExists(finalPath))
            return AtomicReportWriteResult.Failure("FinalFileAlreadyExists");

        var temporaryPath = finalPath + ".tmp";
        if (_fileSystem.FileExists(temporaryPath))
            return AtomicReportWriteResult.Failure("TemporaryFileAlreadyExists");

        // This is set only after OpenCreateNew succeeds, so a failure to create the file never
        // leads to deleting a temporary file that another writer owns.
        var createdTemporary = false;

        try
        {
            var contentBytes = Utf8WithoutEncoderBom.GetBytes(content);
            using (var writable = _fileSystem.OpenCreateNew(temporaryPath))
            {
                createdTemporary = true;
                writable.Write(contentBytes);
                writable.Flush(true);
            }

            // The bytes are read back after the using block has closed the stream, so the
            // validator checks what the file system returns rather than the in-memory buffer.
            var writtenBytes = _fileSystem.ReadAllBytes(temporaryPath);
            var writtenBytesError = validateWrittenBytes(writtenBytes);
            if (writtenBytesError is not null)
                return CleanupAndFail(temporaryPath, createdTemporary, writtenBytesError);

            // Ownership is cleared only after the move succeeds. If the move throws, the temporary
            // file is still owned and is deleted during cleanup.
            _fileSystem.MoveNoOverwrite(temporaryPath, finalPath);
            createdTemporary = false;
            return AtomicReportWriteResult.Success(finalPath);
        }
        catch (UnauthorizedAccessException)
        {
            return CleanupAndFail(temporaryPath, createdTemporary, "AccessDenied");
        }
        catch (IOException)
        {
            return CleanupAndFail(temporaryPath, createdTemporary, "WriteFailed");
        }
        catch (Exception)
        {
            return CleanupAndFail(temporaryPath, createdTemporary, "WriteFailed");
        }
    }

    /// <summary>
    /// Same sequence as the text overload, but without pre-validation; the bytes are written
    /// exactly as given.
    /// </summary>
    public AtomicReportWriteResult WriteBytesAtomically(
        string finalPath,
        byte[] content,
        Func<byte[], string?> validateWrittenBytes)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(finalPath);
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(validateWrittenBytes);

        if (_fileSystem.FileExists(finalPath))
            return AtomicReportWriteResult.Failure("FinalFileAlreadyExists");

        var temporaryPath = finalPath + ".tmp";
        if (_fileSystem.FileExists(temporaryPath))
            return AtomicReportWriteResult.Failure("TemporaryFileAlreadyExists");

        var createdTemporary = false;

        try
        {
            using (var writable = _fileSystem.OpenCreateNew(temporaryPath))
            {
                createdTemporary = true;
                writable.Write(content);
                writable.Flush(true);
            }

            var writtenBytes = _fileSystem.ReadAllBytes(temporaryPath);
            var writtenBytesError = validateWrittenBytes(writtenBytes);
            if (writtenBytesError is not null)
                return CleanupAndFail(temporaryPath, createdTemporary, writtenBytesError);

            _fileSystem.MoveNoOverwrite(temporaryPath, finalPath);
            createdTemporary = false;
            return AtomicReportWriteResult.Success(finalPath);
        }
        catch (UnauthorizedAccessException)
        {
            return CleanupAndFail(temporaryPath, createdTemporary, "AccessDenied");
        }
        catch (IOException)
        {
            return CleanupAndFail(temporaryPath, createdTemporary, "WriteFailed");
        }
        catch (Exception)
        {
            return CleanupAndFail(temporaryPath, createdTemporary, "WriteFailed");
        }
    }

    /// <summary>
    /// Any exception from the delete is swallowed, so the caller always receives the original error
    /// code. If the temporary file was not created by this call, it is left in place.
    /// </summary>
    private AtomicReportWriteResult CleanupAndFail(string temporaryPath, bool ownsTemporary, string errorCode)
    {
        if (ownsTemporary)
        {
            try
            {
                _fileSystem.DeleteIfExists(temporaryPath);
            }
            catch
            {
                // Best-effort cleanup of a file that this operation still owns.
            }
        }

        return AtomicReportWriteResult.Failure(errorCode);
    }
}
