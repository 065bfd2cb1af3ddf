/*
 * Abstracts the file operations that report export needs: existence checks, create-new files
 * written as byte spans and flushed, a non-overwriting move, deletion and reading bytes back.
 */
using System;

namespace PelreNix.Assessment;

/// <summary>
/// レポート出力の書き込み境界。既存ファイルへの上書きは行わない。
/// </summary>
public interface IReportFileSystem
{
    bool FileExists(string path);

    bool DirectoryExists(string path);

    IReportWritableFile OpenCreateNew(string path);

    void MoveNoOverwrite(string sourcePath, string destinationPath);

    void DeleteIfExists(string path);

    byte[] ReadAllBytes(string path);
}

public interface IReportWritableFile : IDisposable
{
    void Write(ReadOnlySpan<byte> data);

    void Flush(bool flushToDisk);
}
