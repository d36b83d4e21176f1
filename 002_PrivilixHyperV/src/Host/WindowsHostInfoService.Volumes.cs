using Privilix.Core.Models;

namespace Privilix.HyperV.Host;

public sealed partial class WindowsHostInfoService
{
    /// <summary>
    /// The host's fixed volumes that are ready, with their label, file system and space. A volume
    /// that fails to answer is left out rather than failing the whole detection.
    /// </summary>
    private static List<VolumeInfo> DetectVolumes()
    {
        var list = new List<VolumeInfo>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                if (drive.DriveType != DriveType.Fixed || !drive.IsReady) continue;
                list.Add(new VolumeInfo
                {
                    Root = drive.RootDirectory.FullName,
                    Label = drive.VolumeLabel,
                    FileSystem = drive.DriveFormat,
                    TotalBytes = drive.TotalSize,
                    FreeBytes = drive.AvailableFreeSpace,
                });
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Not ready or denied: skipped.
            }
        }

        return list;
    }
}
