/*
 * Tests the USB lab engines on FileBlockDevice, a block device kept in a temp file with 512-byte
 * sectors. WithBadRange marks byte ranges that fail to read, and WrapAt makes writes past that
 * offset land back at the start, like a fake-capacity stick. Each engine takes the device, a
 * BlockMap sized to it, a silent progress sink and the shared Options. The tests cover surface
 * scan, capacity probe, erase, FAT32 format, image backup and write, and partition snapshots.
 */
using Privilix.Core.Deletion;
using Privilix.Core.Usb;
using Privilix.CopyEngine.Usb;

namespace Privilix.Tests.CopyEngine;

/// <summary>The USB lab engines on file-backed devices, built the way the demo USB service builds them.</summary>
public sealed class UsbEngineTests : IDisposable
{
    private const long MB = 1024 * 1024;
    /// <summary>
    /// 1 MiB chunks, 64 KiB probes for narrowing failures, and an 8 MiB stride for quick capacity
    /// checks.
    /// </summary>
    private static readonly UsbEngineOptions Options = new() { ChunkBytes = 1 << 20, ProbeBytes = 64 << 10, QuickStrideBytes = 8 * MB };
    private static readonly IProgress<UsbToolProgress> Quiet = new Progress<UsbToolProgress>();
    private readonly string _dir = Directory.CreateTempSubdirectory("privilix-usb-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// wrapAt 0 is used for devices that keep every byte honestly.
    /// </summary>
    private FileBlockDevice Device(string name, long length, long wrapAt = 0)
        => new(Path.Combine(_dir, name), length, 512, true) { WrapAt = wrapAt };

    private static byte[] Random(int length, int seed)
    {
        var data = new byte[length];
        new Random(seed).NextBytes(data);
        return data;
    }

    private static byte[] ReadAll(IBlockDevice device)
    {
        var data = new byte[device.Length];
        device.Read(0, data);
        return data;
    }

    [Fact]
    public void Surface_scan_finds_bad_sectors_narrowed_to_the_probe_size()
    {
        // Bad bytes run from 3 MiB + 32 KiB to 3 MiB + 128 KiB. Rounded out to 64 KiB probes, the
        // scan should report 3 MiB to 3 MiB + 128 KiB.
        using var device = Device("old.bin", 8 * MB).WithBadRange(3 * MB + 32 * 1024, 96 * 1024);
        var map = new BlockMap(device.Length);

        var result = SurfaceScanner.Scan(device, map, Quiet, Options);

        var bad = Assert.Single(result.BadRanges);
        Assert.Equal((3 * MB, 128 * 1024L), (bad.Offset, bad.Length));
        // Unreadable bytes still count as read, so the scan covers all 8 MiB.
        Assert.Equal(8 * MB, result.BytesRead);
        Assert.True(map.Count(CellState.Bad) > 0);
    }

    [Fact]
    public void Capacity_probe_catches_devices_that_wrap_or_end_early_and_passes_an_honest_one()
    {
        // fake keeps only 8 MiB, and shortOne fails to read everything from 20 MiB on. RealBytes
        // must match those limits, while the honest device passes.
        using var fake = Device("fake.bin", 32 * MB, wrapAt: 8 * MB);
        using var shortOne = Device("short.bin", 32 * MB).WithBadRange(20 * MB, 12 * MB);
        using var honest = Device("ssd.bin", 32 * MB);

        var wrapped = CapacityProber.Probe(fake, false, new BlockMap(fake.Length), Quiet, Options);
        var ended = CapacityProber.Probe(shortOne, false, new BlockMap(shortOne.Length), Quiet, Options);
        var passed = CapacityProber.Probe(honest, false, new BlockMap(honest.Length), Quiet, Options);

        Assert.Equal((CapacityVerdict.Counterfeit, 8 * MB), (wrapped.Verdict, wrapped.RealBytes));
        Assert.Equal((CapacityVerdict.Counterfeit, 20 * MB), (ended.Verdict, ended.RealBytes));
        Assert.Equal(CapacityVerdict.Genuine, passed.Verdict);
    }

    [Fact]
    public void Erase_overwrites_every_byte_and_verifies_the_last_pass()
    {
        using var device = Device("ssd.bin", 4 * MB);
        device.Write(0, Random((int)device.Length, 1));

        // Two passes over 4 MiB give 8 MiB written. Verification checks the Zeros pass, run last,
        // so every byte must read as 0.
        var result = DeviceEraser.Erase(device, [ErasePattern.Random, ErasePattern.Zeros], true, false, new BlockMap(device.Length), Quiet, Options);

        Assert.True(result.Verified);
        Assert.Equal(8 * MB, result.BytesWritten);
        // IndexOfAnyExcept returning -1 means no byte other than 0 was found.
        Assert.Equal(-1, ReadAll(device).AsSpan().IndexOfAnyExcept((byte)0));
    }

    [Fact]
    public void Erase_verification_fails_on_a_device_that_does_not_keep_what_it_is_given()
    {
        // Writes past 2 MiB wrap onto the first half, so reading back cannot match what was
        // written and mismatches are counted.
        using var device = Device("fake.bin", 4 * MB, wrapAt: 2 * MB);

        var result = DeviceEraser.Erase(device, [ErasePattern.Random], true, false, new BlockMap(device.Length), Quiet, Options);

        Assert.False(result.Verified);
        Assert.True(result.VerifyMismatches > 0);
    }

    [Fact]
    public void Fat32_format_writes_structures_that_verify_and_a_broken_table_is_caught()
    {
        using var device = Device("blank.bin", 64 * MB);

        // Formats a 63 MiB volume starting 1 MiB into the device, with 512-byte sectors, a label
        // and a fixed volume serial. The returned layout is what Verify checks against.
        var layout = Fat32Formatter.Format(device, MB, 63 * MB, 512, "privilix", 0x1234_5678);
        var (ok, detail) = Fat32Formatter.Verify(device, MB, layout);
        var boot = new byte[512];
        device.Read(MB, boot);

        Assert.True(ok, detail);
        // The boot sector holds the label upper-cased and padded to 11 bytes at offset 71.
        Assert.Equal("PRIVILIX   ", System.Text.Encoding.ASCII.GetString(boot, 71, 11));
        // Zeroes the first sector after the reserved area, the start of the first FAT. Verify must
        // then fail.
        device.Write(MB + layout.ReservedSectorCount * 512L, new byte[512]);
        Assert.False(Fat32Formatter.Verify(device, MB, layout).Ok);
    }

    [Fact]
    public void Fat32_refuses_sizes_it_cannot_hold()
    {
        Assert.Null(Fat32Formatter.Validate(64 * MB, 512));
        // The expected failures are a volume too small for 4096-byte sectors, too small at all,
        // and a sector size that is not a power of two.
        Assert.Contains("Too few clusters", Fat32Formatter.Validate(64 * MB, 4096));
        Assert.Contains("33 MB", Fat32Formatter.Validate(32 * MB, 512));
        Assert.Contains("power of two", Fat32Formatter.Validate(64 * MB, 3072));
    }

    [Fact]
    public void Image_backup_saves_unreadable_sectors_as_zeros_and_the_image_writes_back_verified()
    {
        using var source = Device("old.bin", 4 * MB);
        var content = Random(4 * (int)MB, 2);
        source.Write(0, content);
        // The bad range is added after the data is written, so the first 64 KiB past 1 MiB exists
        // on the device but cannot be read back.
        source.WithBadRange(MB, 64 * 1024);
        var image = Path.Combine(_dir, "old.img");

        var backup = DeviceImager.Backup(source, image, true, new BlockMap(source.Length), Quiet, Options);
        using var target = Device("blank.bin", 8 * MB);
        var written = DeviceImager.Write(target, image, true, new BlockMap(target.Length), Quiet, Options);

        Assert.True(backup.Verified);
        Assert.Equal(64 * 1024, backup.UnreadableBytes);
        // The expected image is the content with the unreadable range zeroed.
        content.AsSpan((int)MB, 64 * 1024).Clear();
        Assert.Equal(content, File.ReadAllBytes(image));
        Assert.True(written.Verified);
        Assert.Equal(backup.Sha256, written.Sha256);
        // The target is twice the image size, so only its first 4 MiB are compared.
        Assert.Equal(content, ReadAll(target)[..content.Length]);
    }

    [Fact]
    public void Image_write_refuses_a_compressed_file_before_touching_the_drive()
    {
        using var target = Device("blank.bin", 4 * MB);
        target.Write(0, Random(4096, 3));
        var before = ReadAll(target);
        var image = Path.Combine(_dir, "disk.img.gz");
        // The file starts with the gzip magic bytes. Write must throw before any byte of the
        // target changes.
        File.WriteAllBytes(image, [0x1F, 0x8B, 8, 0, .. new byte[4096]]);

        Assert.Throws<InvalidOperationException>(() => DeviceImager.Write(target, image, true, new BlockMap(target.Length), Quiet, Options));
        Assert.Equal(before, ReadAll(target));
    }

    [Fact]
    public void Partition_snapshot_restores_head_and_tail_and_refuses_a_drive_of_another_size()
    {
        using var device = Device("disk.bin", 4 * MB);
        var content = Random(4 * (int)MB, 4);
        device.Write(0, content);
        // Save writes a snapshot file into _dir and returns its path. The next lines wipe the
        // first 1 MiB and the last 64 KiB, which Restore must bring back.
        var saved = PartitionSnapshot.Save(device, _dir, "disk");
        device.Write(0, new byte[MB]);
        device.Write(device.Length - 64 * 1024, new byte[64 * 1024]);

        PartitionSnapshot.Restore(device, saved);

        Assert.Equal(content, ReadAll(device));
        using var other = Device("other.bin", 8 * MB);
        // An 8 MiB device differs in size from the 4 MiB one saved, so restore is refused.
        Assert.Throws<InvalidOperationException>(() => PartitionSnapshot.Restore(other, saved));

        // A snapshot cut short writes nothing.
        using (var file = File.Open(saved, FileMode.Open)) file.SetLength(file.Length - 4096);
        device.Write(0, new byte[MB]);
        Assert.Throws<EndOfStreamException>(() => PartitionSnapshot.Restore(device, saved));
        Assert.Equal(new byte[MB], ReadAll(device)[..(int)MB]);
    }
}
