/*
 * Read boundary that returns a status-bearing result for one snapshot path.
 */
namespace PelreNix.Assessment;

/// <summary>
/// スナップショット文書の読み込み境界。
/// </summary>
public interface ISnapshotDocumentReader
{
    SnapshotReadResult Read(string sourcePath);
}
