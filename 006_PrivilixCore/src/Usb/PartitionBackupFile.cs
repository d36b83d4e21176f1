using System.Text;

namespace Privilix.Core.Usb;

/// <summary>The XeroGent backup file: identity first so a wrong file is refused.</summary>
public static class PartitionBackupFile
{
    public const string Extension = ".ptbak";

    /// <summary>What a backup holds and how big the drive must be to take it back.</summary>
    public static (long Bytes, int Partitions) Describe(string path)
    {
        using var stream = File.OpenRead(path);
        // leaveOpen is set because the stream is disposed by its own using.
        using var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
        // ReadBytes returns fewer bytes at end of file, so a too-short file fails here too. After
        // the identity come an Int64 size and an Int32 partition count.
        if (!new Span<byte>(reader.ReadBytes(5)).SequenceEqual("XGPT1"u8))
            throw new InvalidDataException("Not a XeroGent partition table backup.");
        return (reader.ReadInt64(), reader.ReadInt32());
    }
}
