using Privilix.Core.Models;

namespace Privilix.App.ViewModels;

/// <summary>One virtual disk on the Storage page, with the VM that owns it.</summary>
public sealed record DiskRow(
    string Path,
    string Owner,
    VhdType Type,
    VhdFormat Format,
    long SizeBytes,
    long FileSizeBytes,
    bool IsCheckpointDisk)
{
    public string FileName => System.IO.Path.GetFileName(Path);
}
