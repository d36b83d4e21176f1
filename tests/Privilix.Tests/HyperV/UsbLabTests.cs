/*
 * Drives the USB tool service against the demo's four file-backed devices: inspect and surface
 * scan, capacity probe, erase, format, partition-table restore, image backup and write, and
 * benchmark. Each test builds its own provider, disposes it at the end and finds devices by label.
 * Each also passes a BlockMap whose first argument is the device size in bytes.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Packaging;
using Privilix.Core.Usb;

namespace Privilix.Tests.HyperV;

/// <summary>The USB lab on the demo's file-backed devices; one class, so the tests share the devices one at a time.</summary>
public class UsbLabTests
{
    /// <summary>
    /// One MiB, 1,048,576 bytes.
    /// </summary>
    private const long MB = 1024 * 1024;

    /// <summary>
    /// The caller owns the returned provider and must dispose it; the tool service lives inside it.
    /// </summary>
    private static (ServiceProvider Services, IUsbToolService Tools) Start()
    {
        var services = DemoHost.Start();
        return (services, services.GetRequiredService<IUsbToolService>());
    }

    /// <summary>
    /// Single throws if no device, or more than one, carries the label.
    /// </summary>
    private static UsbDrive Drive(IUsbToolService tools, string label) => tools.ListDrives().Single(d => d.Label == label);

    [Fact]
    public async Task Inspect_and_surface_scan_find_the_worn_stick_and_its_bad_sectors()
    {
        var (services, tools) = Start();
        using var _ = services;
        Assert.Equal(4, tools.ListDrives().Count);
        var old = Drive(tools, "OLD-STICK");

        var report = await tools.InspectAsync(old.Root);
        Assert.Equal("Warning", report.HealthStatus);
        // The map covers the whole device, sized from the inspected byte count.
        var map = new BlockMap(report.DiskBytes, 256);
        var scan = await tools.ScanAsync(old.Root, map, new Sink<UsbToolProgress>());

        Assert.NotEmpty(scan.BadRanges);
        // A bad range must cover the byte at 70 MiB + 32 KiB: 73,400,320 + 32,768 = 73,433,088, so
        // Offset ≤ 73,433,088 < Offset + Length.
        Assert.Contains(scan.BadRanges, r => r.Offset <= 70 * MB + 32 * 1024 && r.Offset + r.Length > 70 * MB + 32 * 1024);
        Assert.True(scan.SlowCells > 0);
    }

    [Fact]
    public async Task Capacity_probe_catches_the_counterfeit_stick()
    {
        var (services, tools) = Start();
        using var _ = services;
        var fake = Drive(tools, "KINGSTON");

        // A quick probe with a 192 MiB map must judge the stick fake, with at most 64 MiB
        // (67,108,864 bytes) of real capacity.
        var result = await tools.ProbeCapacityAsync(new CapacityProbeRequest(fake.Root, Thorough: false), new BlockMap(192 * MB, 256), new Sink<UsbToolProgress>());

        Assert.Equal(CapacityVerdict.Fake, result.Verdict);
        Assert.True(result.RealBytes <= 64 * MB, $"real {result.RealBytes}");
    }

    [Fact]
    public async Task Erase_format_and_partition_restore_work_on_the_devices()
    {
        var (services, tools) = Start();
        using var _ = services;
        var ssd = Drive(tools, "DEMO-SSD");
        // One pass of Ones over the 256 MiB device writes 268,435,456 bytes, and afterwards the
        // volume reads as RAW.
        var erased = await tools.EraseAsync(new EraseRequest { Root = ssd.Root, Passes = [ErasePattern.Ones], Verify = true, Snapshot = false }, new BlockMap(256 * MB, 256), new Sink<UsbToolProgress>());
        Assert.True(erased.Verified);
        Assert.Equal(256 * MB, erased.BytesWritten);
        Assert.Equal("RAW", Drive(tools, "DEMO-SSD").FileSystem);

        // The erased SSD still counts as having a volume (RAW), so Single finds just the blank
        // device.
        var blank = tools.ListDrives().Single(d => !d.HasVolume);
        var formatted = await tools.FormatAsync(new FormatRequest { Root = blank.Root, Preset = UsbPreset.BootAndDevices, Label = "LAB" },
            new BlockMap(128 * MB, 256), new Sink<UsbToolProgress>());
        // The BootAndDevices preset on this 128 MiB device goes through the service's own FAT32
        // formatter and yields FAT32.
        Assert.True(formatted.UsedOwnFat32Formatter);
        Assert.Equal("FAT32", tools.ListDrives().Single(d => d.Root == formatted.Root).FileSystem);
        // Snapshot is not set in this request, yet a snapshot path comes back.
        Assert.NotNull(formatted.SnapshotPath);
        // The blank disk's root is \\.\PhysicalDrive4: its snapshot still lies directly in the Reports folder, on Windows too.
        Assert.Equal("Reports", Path.GetFileName(Path.GetDirectoryName(formatted.SnapshotPath)));
        // The file name must contain none of \ / : * ? " < > |, characters that a device root such
        // as \\.\PhysicalDrive4 could otherwise bring into it.
        Assert.Equal(-1, Path.GetFileName(formatted.SnapshotPath)!.IndexOfAny(@"\/:*?""<>|".ToCharArray()));

        // The snapshot just written is fed back to restore the same device's partition table.
        var restored = await tools.RestorePartitionTableAsync(formatted.Root, formatted.SnapshotPath!);
        Assert.Contains("written back", restored);
    }

    [Fact]
    public async Task Image_backup_then_write_copies_one_device_onto_another()
    {
        var (services, tools) = Start();
        using var _ = services;
        var blank = tools.ListDrives().Single(d => !d.HasVolume);
        // Formats the blank device as SOURCE without a snapshot, giving a known volume to back up.
        await tools.FormatAsync(new FormatRequest { Root = blank.Root, Preset = UsbPreset.BootAndDevices, Label = "SOURCE", Snapshot = false },
            new BlockMap(128 * MB, 256), new Sink<UsbToolProgress>());
        var source = Drive(tools, "SOURCE");
        var image = Path.Combine(DemoHost.TempFolder(), "source.img");

        var backup = await tools.BackupImageAsync(new ImageBackupRequest(source.Root, image), new BlockMap(128 * MB, 256), new Sink<UsbToolProgress>());
        Assert.True(backup.Verified);
        // The image holds the whole 128 MiB device, 134,217,728 bytes.
        Assert.Equal(128 * MB, new FileInfo(image).Length);

        var ssd = Drive(tools, "DEMO-SSD");
        // The 128 MiB image goes onto the 256 MiB SSD; the matching SHA-256 values tie the bytes
        // written to the bytes backed up.
        var written = await tools.WriteImageAsync(new ImageWriteRequest { Root = ssd.Root, SourcePath = image, Snapshot = false }, new BlockMap(256 * MB, 256), new Sink<UsbToolProgress>());
        Assert.True(written.Verified);
        Assert.Equal(backup.Sha256, written.Sha256);
    }

    [Fact]
    public async Task Benchmark_measures_the_ssd()
    {
        var (services, tools) = Start();
        using var _ = services;
        var ssd = Drive(tools, "DEMO-SSD");
        var result = await tools.BenchmarkAsync(new BenchmarkRequest(ssd.Root, IncludeWrites: true), new BlockMap(256 * MB, 256), new Sink<UsbToolProgress>());

        // Writes are included, so the sequential and random write figures must be positive as well
        // as the read ones.
        Assert.True(result.SequentialReadBytesPerSecond > 0 && result.SequentialWriteBytesPerSecond > 0);
        Assert.True(result.RandomReadIops > 0 && result.RandomWriteIops > 0);
        Assert.False(string.IsNullOrEmpty(result.Classification));
    }
}
