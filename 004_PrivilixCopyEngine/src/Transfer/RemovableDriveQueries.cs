using System.Buffers.Binary;
using System.Text;
using Privilix.Core.Deletion;
using Privilix.CopyEngine.Erase;
using Privilix.CopyEngine.Usb;

namespace Privilix.CopyEngine.Transfer;

/// <summary>What a capacity check through the file system concluded. Verified and Failed are the names the USB lab uses.</summary>
public enum AuthenticityVerdict
{
    Genuine,
    Fake,
    Inconclusive,
    Verified = Genuine,
    Failed = Fake,
}

/// <summary>The mounted removable drives: listing, presence, identity, eject and a quick capacity check.</summary>
public static unsafe class RemovableDrives
{
    /// <summary>How long one drive may take to describe itself before a scan lists it as not responding.</summary>
    public static readonly TimeSpan DefaultProbeTimeout = TimeSpan.FromSeconds(3);

    private const int TestBlocks = 64;
    private const int TestBlockBytes = 1 << 20;
    private const uint GenericReadWrite = 0xC000_0000;
    private const uint FsctlLockVolume = 0x0009_0018;
    private const uint FsctlDismountVolume = 0x0009_0020;
    private const uint IoctlStorageMediaRemoval = 0x002D_4804;
    private const uint IoctlStorageEjectMedia = 0x002D_4808;

    public static IReadOnlyList<RemovableDrive> List() => Scan(Timeout.InfiniteTimeSpan).Drives;

    /// <summary>
    /// Every ready removable drive, and fixed drives on a USB or card-reader bus (USB SSDs report
    /// as fixed); drives that do not answer within <paramref name="timeout"/> are named apart.
    /// </summary>
    public static RemovableScan Scan(TimeSpan timeout)
    {
        var drives = new List<RemovableDrive>();
        var silent = new List<string>();
        foreach (var info in DriveInfo.GetDrives().Where(d => d.DriveType is DriveType.Removable or DriveType.Fixed))
        {
            var probe = Task.Run(() => Describe(info));
            if (!probe.Wait(timeout))
            {
                silent.Add(info.Name);
            }
            else if (probe.Result is { } drive)
            {
                drives.Add(drive);
            }
        }
        return new RemovableScan(drives, silent);
    }

    /// <summary>True while a volume is mounted at <paramref name="root"/> and, when a serial is given, it is the same volume.</summary>
    public static bool IsPresent(string? root, uint serial = 0)
        => !string.IsNullOrEmpty(root) && Directory.Exists(root) && (serial == 0 || SerialOf(root) == serial);

    /// <summary>The volume serial number, or 0 where it cannot be read (and off Windows).</summary>
    public static uint SerialOf(string root)
        => !string.IsNullOrEmpty(root) && OperatingSystem.IsWindows() ? StorageNative.VolumeSerial(root) : 0;

    /// <summary>Flushes, dismounts and ejects the volume at <paramref name="root"/>.</summary>
    public static (bool Ok, string Message) Eject(string root)
    {
        var letter = root.TrimEnd('\\');
        if (!OperatingSystem.IsWindows())
        {
            return (false, "Ejecting a drive needs Windows.");
        }
        using var volume = StorageNative.CreateFile(@"\\.\" + letter, GenericReadWrite, StorageNative.FileShareReadWrite,
            nint.Zero, StorageNative.OpenExisting, 0, nint.Zero);
        if (volume.IsInvalid)
        {
            return (false, $"{letter} could not be opened (Win32 error {System.Runtime.InteropServices.Marshal.GetLastPInvokeError()}).");
        }

        bool Io(uint code, void* input = null, int inputSize = 0)
            => StorageNative.DeviceIoControl(volume, code, input, inputSize, null, 0, out _, nint.Zero);

        // A lock fails while any program has a file open; Explorer often lets go within seconds.
        var locked = false;
        for (var attempt = 0; attempt < 10 && !(locked = Io(FsctlLockVolume)); attempt++)
        {
            Thread.Sleep(500);
        }
        if (!locked)
        {
            return (false, $"{letter} is in use. Close the programs using it and try again.");
        }
        Io(FsctlDismountVolume);
        byte prevent = 0;
        Io(IoctlStorageMediaRemoval, &prevent, 1);
        return Io(IoctlStorageEjectMedia)
            ? (true, $"{letter} was ejected. It is safe to remove.")
            : (false, $"{letter} was dismounted but could not be ejected (Win32 error {System.Runtime.InteropServices.Marshal.GetLastPInvokeError()}). It is safe to remove.");
    }

    /// <summary>
    /// Quick check through the file system: writes 64 test blocks, each derived from its
    /// offset, spread across the free space in one temporary file, reads them back unbuffered
    /// and removes the file. A block that reads back differently means the drive holds less than
    /// it claims.
    /// </summary>
    public static Task<AuthenticityResult> CheckAuthenticityAsync(string root, CancellationToken cancellationToken = default)
        => Task.Run(() => CheckAuthenticity(root, cancellationToken), cancellationToken);

    private static AuthenticityResult CheckAuthenticity(string root, CancellationToken ct)
    {
        var path = Path.Combine(root, $"privilix-capacity-{Guid.NewGuid():N}.tmp");
        try
        {
            var drive = new DriveInfo(root);
            // A margin stays free for the file system; FAT32 ends one file at 4 GiB.
            var room = drive.AvailableFreeSpace - 16L * TestBlockBytes;
            if (drive.DriveFormat.StartsWith("FAT", StringComparison.OrdinalIgnoreCase))
            {
                room = Math.Min(room, uint.MaxValue);
            }
            var stride = room / TestBlocks / TestBlockBytes * TestBlockBytes;
            if (stride < TestBlockBytes)
            {
                return new AuthenticityResult(AuthenticityVerdict.Inconclusive, "Too little space is free to test the drive's capacity.", 0);
            }
            var span = stride * TestBlocks;
            var key = ErasePatternGenerator.NewKey();
            using var buffer = new AlignedBuffer(TestBlockBytes);

            using (var file = File.OpenHandle(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, FileOptions.WriteThrough, span))
            {
                StorageNative.TrySkipZeroFill(file, span);
                for (var i = 0; i < TestBlocks; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    ErasePatternGenerator.FillParallel(buffer.Memory, i * stride, ErasePattern.PseudorandomStream, key);
                    RandomAccess.Write(file, buffer.GetSpan(), i * stride);
                }
                NativeMethods.FlushFileBuffers(file);
            }

            // Unbuffered, so the bytes compared come from the drive and not from the cache.
            using (var file = File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.None, FileCopyEngine.NoBuffering))
            {
                for (var i = 0; i < TestBlocks; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    var read = RandomAccess.Read(file, buffer.GetSpan(), i * stride);
                    if (read < TestBlockBytes
                        || ErasePatternGenerator.FindMismatchParallel(buffer.Memory, i * stride, ErasePattern.PseudorandomStream, key) >= 0)
                    {
                        return new AuthenticityResult(AuthenticityVerdict.Fake,
                            $"Data written at {i * stride / 1e9:0.00} GB did not read back: the drive holds less than the {drive.TotalSize / 1e9:0.0} GB it claims. Do not trust it with data.",
                            (i + 1L) * TestBlockBytes);
                    }
                }
            }
            return new AuthenticityResult(AuthenticityVerdict.Genuine,
                $"All {TestBlocks} test blocks across {span / 1e9:0.0} GB of free space read back exactly as written.",
                (long)TestBlocks * TestBlockBytes);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return new AuthenticityResult(AuthenticityVerdict.Inconclusive, "The capacity check could not run: " + ex.Message, 0);
        }
        finally
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A leftover test file only costs space; the verdict stands.
            }
        }
    }

    private static RemovableDrive? Describe(DriveInfo info)
    {
        try
        {
            if (!info.IsReady)
            {
                return null;
            }
            var root = info.RootDirectory.FullName;
            var (vendor, product, bus) = Identity(root);
            if (info.DriveType == DriveType.Fixed && bus is not ("USB" or "SD" or "MMC"))
            {
                return null;
            }
            return new RemovableDrive(root, info.VolumeLabel, info.DriveFormat, info.TotalSize, info.AvailableFreeSpace,
                vendor, product, bus, SerialOf(root), VolumeDisk.NumberOf(root));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Vendor, product and bus from the device descriptor (STORAGE_DEVICE_DESCRIPTOR).</summary>
    private static (string Vendor, string Product, string Bus) Identity(string root)
    {
        if (!OperatingSystem.IsWindows())
        {
            return (string.Empty, string.Empty, "Removable");
        }
        using var volume = StorageNative.CreateFile(@"\\.\" + root.TrimEnd('\\'), 0, StorageNative.FileShareReadWrite,
            nint.Zero, StorageNative.OpenExisting, 0, nint.Zero);
        var buffer = new byte[1024];
        var query = new StorageNative.StoragePropertyQuery { PropertyId = 0, QueryType = 0 };
        int returned;
        fixed (byte* output = buffer)
        {
            if (volume.IsInvalid || !StorageNative.DeviceIoControl(volume, StorageNative.IoctlStorageQueryProperty,
                    &query, sizeof(StorageNative.StoragePropertyQuery), output, buffer.Length, out returned, nint.Zero) || returned < 28)
            {
                return (string.Empty, string.Empty, "USB");
            }
        }

        string Text(int field)
        {
            var at = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(field));
            if (at <= 0 || at >= returned) return string.Empty;
            var end = Array.IndexOf(buffer, (byte)0, at, returned - at);
            return Encoding.ASCII.GetString(buffer, at, (end < 0 ? returned : end) - at).Trim();
        }

        var bus = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(24)) switch
        {
            7 => "USB",
            0xC => "SD",
            0xD => "MMC",
            0x11 => "NVMe",
            _ => "Disk",
        };
        return (Text(8), Text(12), bus);
    }
}
