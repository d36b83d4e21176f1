/*
 * Names file system kinds; ReFs is an alias that shares ReFS's value.
 */
namespace Privilix.Core.Models;

public enum FileSystemKind
{
    Unknown,
    Ntfs,
    ReFS,
    Smb,
    Fat,
    ExFat,
    Other,
    ReFs = ReFS,
}
