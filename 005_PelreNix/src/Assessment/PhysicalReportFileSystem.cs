/*
 * Backs the report writer's file-system abstraction with real disk calls. OpenCreateNew and
 * MoveNoOverwrite both refuse to replace an existing file. That lets a caller write a new path and
 * then move it into place without overwriting anything already there.
 */
using System.IO;

namespace PelreNix.Assessment;

/// <summary>
/// 診断レポート書き出し用の実ファイルシステム。
/// </summary>
internal sealed class PhysicalReportFileSystem : IReportFileSystem
{
    public bool FileExists(string path) => File.Exists(path);

    public bool DirectoryExists(string path) => Directory.Exists(path);

    public IReportWritableFile OpenCreateNew(string path)
    {
        // CreateNew throws if the path exists, FileShare.None keeps other handles out during the
        // write, and WriteThrough asks the OS not to cache writes.
        var stream = new FileStream(
            path,
            FileMode.CreateNew,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 4096,
            FileOptions.WriteThrough);
        return new PhysicalReportWritableFile(stream);
    }

    public void MoveNoOverwrite(string sourcePath, string destinationPath)
    {
        File.Move(sourcePath, destinationPath, overwrite: false);
    }

    public void DeleteIfExists(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);
}

/// <summary>
/// Owns the stream it is given: Dispose closes it, and Flush(true) also pushes OS buffers to disk.
/// </summary>
internal sealed class PhysicalReportWritableFile : IReportWritableFile
{
    private readonly FileStream _stream;

    public PhysicalReportWritableFile(FileStream stream)
    {
        _stream = stream;
    }

    public void Write(ReadOnlySpan<byte> data) => _stream.Write(data);

    public void Flush(bool flushToDisk) => _stream.Flush(flushToDisk);

    public void Dispose() => _stream.Dispose();
}
