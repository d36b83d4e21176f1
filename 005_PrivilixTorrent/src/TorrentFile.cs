namespace Privilix.Torrent;

/// <summary>One path in a torrent, with the part of it that occupies the pieces.</summary>
public sealed record TorrentFile(IReadOnlyList<string> Path, long Length, long Offset, byte[] PiecesRoot, bool Padding)
{
  /// <summary>
  /// ["a", "b.txt"] becomes "a/b.txt" on Unix and "a\b.txt" on Windows.
  /// </summary>
  public string RelativePath => string.Join(System.IO.Path.DirectorySeparatorChar, Path);
}
