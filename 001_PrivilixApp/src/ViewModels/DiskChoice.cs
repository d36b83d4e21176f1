/*
 * Wraps a virtual hard disk as a selectable list item that exposes its path, its name, a one-line
 * summary and a selection flag that raises change notifications.
 */
using System.IO;
using Privilix.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Privilix.App.ViewModels;

public sealed partial class DiskChoice : ObservableObject
{
    public DiskChoice(VirtualHardDisk disk) => Disk = disk;
    public VirtualHardDisk Disk { get; }
    public string Path => Disk.Path;
    public string Name => Disk.FileName;
    /// <summary>
    /// Builds text such as "Dynamic · capacity · file size on disk". Unrecognised types read
    /// "Disk", the capacity part is dropped when SizeBytes is zero or less, and the controller
    /// suffix appears only when ControllerType is non-empty.
    /// </summary>
    public string Detail =>
        $"{(Disk.Type == VhdType.Fixed ? "Fixed" : Disk.Type == VhdType.Dynamic ? "Dynamic" : Disk.Type == VhdType.Differencing ? "Differencing" : "Disk")} · " +
        $"{(Disk.SizeBytes > 0 ? Privilix.Core.Utilities.ByteFormatter.Format(Disk.SizeBytes, 0) + " · " : string.Empty)}{Privilix.Core.Utilities.ByteFormatter.Format(Disk.FileSizeBytes, 1)} on disk" +
        (string.IsNullOrEmpty(Disk.ControllerType) ? string.Empty : $" · {Disk.ControllerType} {Disk.ControllerLocation}");
    /// <summary>
    /// The MVVM toolkit generates this property's body, which raises change notifications.
    /// </summary>
    [ObservableProperty] public partial bool IsSelected { get; set; }
}
