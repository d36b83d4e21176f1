/*
 * Runs the copy engines on real files in a per-test temp folder, which Dispose deletes.
 * FileCopyEngine copies and verifies files and refuses existing destinations. SecureFileEraser
 * overwrites with patterns. ParallelZipWriter and ParallelZipReader build and extract a chunked
 * archive, and ResilientCopier copies with a journal. Several tests set a FaultInjector through
 * ConfigureTarget, which throws an IOException once the write offset passes a set mark, standing
 * for a removed drive. The writer or copier is then expected to reconnect and resume from its last
 * commit or segment.
 */
using System.IO.Compression;
using Privilix.Core.Deletion;
using Privilix.CopyEngine;
using Privilix.CopyEngine.Erase;
using Privilix.CopyEngine.Transfer;
using Privilix.CopyEngine.Zip;

namespace Privilix.Tests.CopyEngine;

/// <summary>Copy, secure erase, zip and resilient transfer on files in a temp folder.</summary>
public sealed class FileEngineTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("privilix-ce-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Fills the file from a seeded Random, so equal seeds give equal bytes and comparisons are
    /// repeatable. Missing parent folders are created first.
    /// </summary>
    private string Make(string name, int length, int seed)
    {
        var data = new byte[length];
        new Random(seed).NextBytes(data);
        var path = Path.Combine(_dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public async Task Copy_copies_and_verifies_every_file()
    {
        var disk = Make("src/disk.vhdx", 300_000, 1);
        var config = Make("src/Virtual Machines/vm.vmcx", 5_000, 2);
        // The second item uses a folder name with a space, so destination folders must be created
        // with their exact names.
        CopyItem[] items = [new(disk, Path.Combine(_dir, "dst/disk.vhdx")), new(config, Path.Combine(_dir, "dst/Virtual Machines/vm.vmcx"))];

        var result = await new FileCopyEngine(new CopyEngineOptions { ChunkBytes = 64 * 1024 }).CopyAsync(items);

        Assert.All(result.Files, f => Assert.True(f.Verified));
        Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(items[0].Destination));
        Assert.Equal(File.ReadAllBytes(config), File.ReadAllBytes(items[1].Destination));
    }

    [Fact]
    public async Task Copy_refuses_an_existing_destination_before_writing_anything()
    {
        var a = Make("a.bin", 10_000, 1);
        var b = Make("b.bin", 10_000, 2);
        var taken = Make("taken.bin", 10, 3);
        var fresh = Path.Combine(_dir, "fresh.bin");

        // The second destination already exists. The whole copy must fail before the first file is
        // written, so fresh must not appear and taken keeps its 10 bytes.
        await Assert.ThrowsAsync<IOException>(() => new FileCopyEngine().CopyAsync([new CopyItem(a, fresh), new CopyItem(b, taken)]));

        Assert.False(File.Exists(fresh));
        Assert.Equal(10, new FileInfo(taken).Length);

        // A destination that another program makes while the copy runs is left to it.
        var pause = new Privilix.Core.Jobs.PauseController();
        pause.Pause();
        var late = Path.Combine(_dir, "late.bin");
        // The copy starts paused. The loop below waits until the engine has created fresh, then
        // creates late behind its back and resumes.
        var copy = new FileCopyEngine().CopyAsync([new CopyItem(a, fresh), new CopyItem(b, late)], pause: pause);
        while (!File.Exists(fresh)) await Task.Delay(10);
        File.WriteAllBytes(late, [1, 2, 3]);
        pause.Resume();

        // The clash is found only at write time. The engine is expected to throw, remove the fresh
        // file it made, and leave the other program's file untouched.
        await Assert.ThrowsAsync<IOException>(() => copy);
        Assert.False(File.Exists(fresh));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(late));
    }

    [Fact]
    public async Task Secure_erase_overwrites_verifies_and_removes_the_file()
    {
        var path = Make("vm/disk.vhdx", 200_000, 4);

        // Two passes are requested, so Passes must equal 2. With default options the file is also
        // deleted, leaving the vm folder empty.
        var result = await new SecureFileEraser(new EraseOptions { ChunkBytes = 64 * 1024 }).EraseAsync([path], [ErasePattern.Random, ErasePattern.Zeros]);

        var file = Assert.Single(result.Files);
        Assert.True(file.Verified && file.Deleted);
        Assert.Equal(2, file.Passes);
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(_dir, "vm")));
    }

    [Fact]
    public async Task Secure_erase_that_keeps_the_file_leaves_only_the_last_pattern()
    {
        var path = Make("keep.bin", 70_000, 5);

        // DeleteAfterErase is false, so the file stays at its full 70,000 bytes. The Zeros pass,
        // run last, must be all that remains.
        await new SecureFileEraser(new EraseOptions { ChunkBytes = 64 * 1024, DeleteAfterErase = false }).EraseAsync([path], [ErasePattern.Ones, ErasePattern.Zeros]);

        var bytes = File.ReadAllBytes(path);
        Assert.Equal(70_000, bytes.Length);
        Assert.All(bytes, b => Assert.Equal(0, b));
    }

    [Fact]
    public async Task Zip_written_in_parallel_reads_back_identically_with_this_reader_and_a_standard_one()
    {
        var disk = Make("vm/disk.vhdx", 600_000, 6);
        var sparse = Path.Combine(_dir, "vm/sparse.vhdx");
        // An all-zero file checks that runs of zeros come back at full length rather than
        // truncated.
        File.WriteAllBytes(sparse, new byte[200_000]);
        var archive = Path.Combine(_dir, "vm.zip");

        await new ParallelZipWriter(new ZipWriterOptions { ChunkBytes = 64 * 1024 }).WriteAsync(archive,
            [new ZipSource("vm/disk.vhdx", disk), new ZipSource("vm/sparse.vhdx", sparse), new ZipSource("vm/README.txt", null!, "hello"u8.ToArray())]);

        using (var reader = await ParallelZipReader.OpenAsync(archive))
        {
            // The writer adds its own index entry, named by ZipIndex.EntryName. It is left out so
            // only the three sources are extracted.
            var wanted = reader.Entries.Where(e => e.Name != ZipIndex.EntryName).ToList();
            var extracted = await reader.ExtractAsync(wanted, e => Path.Combine(_dir, "out", e.Name));
            Assert.Equal(3, extracted.Count);
            Assert.All(extracted, e => Assert.True(e.Parallel));
            Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(_dir, "out/vm/disk.vhdx")));
            Assert.Equal(new byte[200_000], File.ReadAllBytes(Path.Combine(_dir, "out/vm/sparse.vhdx")));
            Assert.Equal("hello"u8.ToArray(), await reader.ReadAllBytesAsync("vm/README.txt"));
        }

        // The same archive must also open with System.IO.Compression, so the parallel format stays
        // a valid standard zip.
        using var zip = ZipFile.OpenRead(archive);
        using var stream = zip.GetEntry("vm/disk.vhdx")!.Open();
        var copy = new MemoryStream();
        stream.CopyTo(copy);
        Assert.Equal(File.ReadAllBytes(disk), copy.ToArray());
    }

    [Fact]
    public async Task Zip_writer_resumes_from_its_last_commit_when_the_drive_drops()
    {
        var disk = Make("disk.vhdx", 500_000, 12);
        var archive = Path.Combine(_dir, "usb.zip");
        var writer = new ParallelZipWriter(new ZipWriterOptions
        {
            ChunkBytes = 64 * 1024,
            CommitBytes = 128 * 1024,
            Target = new TargetOptions { SettleDelay = TimeSpan.Zero },
        });
        var dropped = false;
        // The injector fails once at the first write at or past 300,000 bytes. The assignment
        // inside the condition sets dropped so later writes pass. With 128 KiB commits, the writer
        // has to resume from the commit before that offset.
        writer.ConfigureTarget = target => target.FaultInjector = offset =>
            !dropped && offset >= 300_000 && (dropped = true) ? new IOException("The device is not connected.") : null;

        var result = await writer.WriteAsync(archive, [new ZipSource("disk.vhdx", disk)]);

        Assert.Equal(1, result.Reconnects);
        using var reader = await ParallelZipReader.OpenAsync(archive);
        Assert.Equal(File.ReadAllBytes(disk), await reader.ReadAllBytesAsync("disk.vhdx"));
    }

    [Fact]
    public async Task Zip_verification_finds_a_damaged_chunk()
    {
        var disk = Make("disk.vhdx", 300_000, 7);
        var archive = Path.Combine(_dir, "damaged.zip");
        await new ParallelZipWriter(new ZipWriterOptions { ChunkBytes = 64 * 1024 }).WriteAsync(archive, [new ZipSource("disk.vhdx", disk)]);
        using (var file = File.Open(archive, FileMode.Open, FileAccess.ReadWrite))
        {
            file.Position = 100_000;
            var b = file.ReadByte();
            file.Position = 100_000;
            // Inverts one byte inside the first file's data. The reader's chunk checks must then
            // reject extraction.
            file.WriteByte((byte)~b);
        }

        using var reader = await ParallelZipReader.OpenAsync(archive);
        // No destination mapper is passed. The test only needs extraction to fail with
        // InvalidDataException.
        await Assert.ThrowsAsync<InvalidDataException>(() => reader.ExtractAsync(reader.Entries.Where(e => e.Name == "disk.vhdx").ToList(), null));
    }

    [Fact]
    public async Task Transfer_survives_a_dropped_drive_and_resumes_at_the_last_segment()
    {
        var disk = Make("src/disk.vhdx", 300_000, 8);
        var config = Make("src/vm.vmcx", 3_000, 9);
        var usb = Path.Combine(_dir, "usb");
        var copier = new ResilientCopier(new TransferOptions
        {
            SegmentBytes = 64 * 1024,
            ChunkBytes = 16 * 1024,
            Target = new TargetOptions { SettleDelay = TimeSpan.Zero },
        });
        var dropped = false;
        copier.ConfigureTarget = target => target.FaultInjector = offset =>
            !dropped && offset >= 150_000 && (dropped = true) ? new IOException("The device is not connected.") : null;

        var result = await copier.CopyAsync(usb, [new TransferFile(disk, "VM/disk.vhdx"), new TransferFile(config, "VM/vm.vmcx")]);

        Assert.True(dropped);
        Assert.Equal(1, result.Reconnects);
        Assert.All(result.Files, f => Assert.True(f.Verified));
        Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(usb, "VM/disk.vhdx")));
        // After success the journal on the target records the state "complete".
        Assert.Equal("complete", TransferJournal.TryLoad(usb)!.State);
    }

    [Fact]
    public async Task Transfer_resumed_after_its_partial_file_was_deleted_copies_the_file_again()
    {
        var disk = Make("src/disk.vhdx", 300_000, 13);
        var usb = Path.Combine(_dir, "usb");
        // With WaitForDevice false the copier is expected to give up on the drop and throw
        // DeviceLostException instead of waiting. The injector here never stops failing.
        var options = new TransferOptions { SegmentBytes = 64 * 1024, ChunkBytes = 16 * 1024, Target = new TargetOptions { WaitForDevice = false } };
        var failing = new ResilientCopier(options);
        failing.ConfigureTarget = target => target.FaultInjector = offset => offset >= 150_000 ? new IOException("The device is not connected.") : null;
        await Assert.ThrowsAsync<DeviceLostException>(() => failing.CopyAsync(usb, [new TransferFile(disk, "disk.vhdx")]));
        // The partial file is removed while the journal stays. The resumed copy must notice this
        // and start the file over rather than trust the journal.
        File.Delete(Path.Combine(usb, "disk.vhdx"));

        // A fresh TargetOptions clears WaitForDevice and the injector, because ConfigureTarget is
        // not set on this copier.
        var result = await new ResilientCopier(options with { Target = new TargetOptions() }).CopyAsync(usb, [new TransferFile(disk, "disk.vhdx")]);

        Assert.True(Assert.Single(result.Files).Verified);
        Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(usb, "disk.vhdx")));
    }

    [Fact]
    public async Task Transfer_refuses_a_folder_holding_another_copy()
    {
        var disk = Make("src/disk.vhdx", 10_000, 10);
        // A file already in the target folder with no journal of this copy makes it foreign. The
        // copier must throw and leave its 10 bytes alone.
        var foreign = Make("usb/VM/disk.vhdx", 10, 11);

        await Assert.ThrowsAsync<IOException>(() => new ResilientCopier().CopyAsync(Path.Combine(_dir, "usb"), [new TransferFile(disk, "VM/disk.vhdx")]));

        Assert.Equal(10, new FileInfo(foreign).Length);
    }

    [Fact]
    public void Allocated_ranges_are_widened_to_blocks_and_joined()
    {
        // Trace with 4096-byte blocks: (0,10) widens to 0–4096, (4096,10) to 4096–8192, and
        // (9000,100) to 8192–12288. These touch, so they join into (0,12288). (20000,5) lies past
        // length 10,000 and is dropped. The end is not cut back to the length.
        var merged = StorageMediaProbe.Merge([(9000, 100), (0, 10), (4096, 10), (20_000, 5)], length: 10_000, alignment: 4096);

        Assert.Equal([(0L, 12288L)], merged);
    }
}
