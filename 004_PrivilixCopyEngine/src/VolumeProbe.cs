namespace Privilix.CopyEngine;

/// <summary>Free space and file system of the volume that holds a path.</summary>
public static class VolumeProbe
{
    /// <summary>
    /// The volume's free bytes and file-system name (NTFS, ReFS, FAT32, ...), or -1 and an empty
    /// name when the volume cannot be read.
    /// </summary>
    public static (long FreeBytes, string FileSystem) Probe(string path)
    {
        try
        {
            var root = Erase.StorageMediaProbe.VolumeRoot(path);
            if (root.Length == 0)
            {
                return (-1, string.Empty);
            }
            var drive = new DriveInfo(root);
            return (drive.AvailableFreeSpace, drive.DriveFormat);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return (-1, string.Empty);
        }
    }
}
