namespace Privilix.Core.DiskResize;

/// <summary>
/// Kind of a partition on the VHD/VHDX.
/// </summary>
public enum GuestPartitionKind
{
    /// <summary>Data partition (ordinary volume).</summary>
    Data,

    /// <summary>EFI system partition.</summary>
    Efi,

    /// <summary>Reserved partition (GPT).</summary>
    Reserved,

    /// <summary>Recovery partition.</summary>
    Recovery,

    /// <summary>Other unknown kind.</summary>
    Other,
    // Other spellings for the kinds above.
    FileSystem = Data,
    Basic = Data,
    System = Efi,
    Esp = Efi,
    ReservedSystem = Reserved,
}
