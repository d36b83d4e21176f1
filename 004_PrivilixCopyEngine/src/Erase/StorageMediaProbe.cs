using System.IO;
using System.Runtime.InteropServices;
using Privilix.Core.Deletion;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine.Erase;

/// <summary>
/// Inspects the storage under a path so the delete plan can report what overwriting will actually
/// reach. None of this decides whether a delete is allowed — an overwrite cannot reach remapped
/// flash or retained filesystem blocks whatever the medium says, so every answer here is advice
/// about the confirmation, never a gate. Everything degrades to "unknown" rather than failing.
/// </summary>
public static class StorageMediaProbe
{
    private const int StorageDeviceSeekPenaltyProperty = 7;
    private const int StorageDeviceTrimProperty = 8;

    public static StorageMedia Probe(string filePath)
    {
        ArgumentNullException.ThrowIfNull(filePath);
        var volume = VolumeRoot(filePath);
        var fileSystem = VolumeProbe.Probe(filePath).FileSystem;
        // && binds tighter than ||, so a path is network if it starts with \\ but not the \\?\
        // prefix, or if its resolved volume reports a remote drive type.
        var network = filePath.StartsWith(@"\\", StringComparison.Ordinal)
                      && !filePath.StartsWith(@"\\?\", StringComparison.Ordinal)
                      || volume.Length > 0 && StorageNative.GetDriveType(volume) == StorageNative.DriveRemote;

        bool? solidState = null, trimmable = null;
        // Device queries are skipped for network paths and for an unresolved (empty) root, leaving
        // both answers unknown.
        if (!network && volume.Length > 0)
        {
            (solidState, trimmable) = QueryDevice(volume);
        }

        // Both flags stay false if the metadata read below throws.
        var integrity = false;
        var compressed = false;
        try
        {
            compressed = File.Exists(filePath)
                         && File.GetAttributes(filePath).HasFlag(FileAttributes.Compressed);
            // The integrity query runs only on ReFS and only for a file that exists.
            if (string.Equals(fileSystem, "ReFS", StringComparison.OrdinalIgnoreCase)
                && File.Exists(filePath))
            {
                integrity = QueryIntegrity(filePath);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // unreadable metadata: treat as unknown, not as a hazard.
        }

        return new StorageMedia(volume, fileSystem, solidState, trimmable, network, integrity, compressed);
    }

    /// <summary>The advice a delete should carry for this media, if any.</summary>
    public static IReadOnlyList<string> Warnings(IEnumerable<StorageMedia> media)
    {
        ArgumentNullException.ThrowIfNull(media);
        var warnings = new List<string>();
        var list = media.ToList();

        // Only a definite true counts; drives whose queries failed (null) get no warning.
        var solidState = list.Where(m => m.IsSolidState == true)
                              .Select(m => m.Volume)
                              .Distinct(StringComparer.OrdinalIgnoreCase)
                              .ToList();
        if (solidState.Count > 0)
        {
            warnings.Add(
                $"{string.Join(", ", solidState)} {(solidState.Count == 1 ? "is a solid-state drive" : "are solid-state drives")}. " +
                "Overwriting cannot reach blocks the drive has remapped internally; Privilix overwrites every allocated block, " +
                "then deletes the files so Windows TRIMs them. For certified SSD sanitization use BitLocker or the drive's own Sanitize command.");
        }

        var integrityStreams = list.Where(m => m.IntegrityStreams)
                                    .Select(m => m.Volume)
                                    .Distinct(StringComparer.OrdinalIgnoreCase)
                                    .ToList();
        if (integrityStreams.Count > 0)
        {
            warnings.Add(
                $"ReFS integrity streams are on for files on {string.Join(", ", integrityStreams)}. " +
                "ReFS writes changes to new locations, so earlier blocks are freed rather than overwritten.");
        }

        if (list.Any(m => m.Compressed))
        {
            warnings.Add(
                "Some files are NTFS-compressed. Compressed data can move when rewritten, so earlier blocks may survive.");
        }

        return warnings;
    }

    /// <summary>The GUID path (\\?\Volume{guid}\) for a volume root such as C:\.</summary>
    public static string? VolumeGuidPath(string volumeRoot)
    {
        // 64 chars hold a \\?\Volume{guid}\ path and its terminator.
        var buffer = new char[64];
        if (string.IsNullOrEmpty(volumeRoot)
            || !StorageNative.GetVolumeNameForVolumeMountPoint(volumeRoot, buffer, buffer.Length))
        {
            return null;
        }

        // The unused tail of the buffer is nulls; they are trimmed off.
        return new string(buffer).TrimEnd('\0');
    }

    /// <summary>The volume root of <paramref name="path"/>, resolving mount points and links.</summary>
    public static string VolumeRoot(string path)
    {
        try
        {
            var buffer = new char[1024];
            var full = Path.GetFullPath(path);

            // GetVolumePathName wants an existing path; fall back to the nearest existing parent.
            var existing = full;
            // Path.GetDirectoryName returns null above a root, which ends the walk.
            while (!string.IsNullOrEmpty(existing) && !File.Exists(existing) && !Directory.Exists(existing))
            {
                existing = Path.GetDirectoryName(existing);
            }

            if (string.IsNullOrEmpty(existing)
                || !StorageNative.GetVolumePathName(existing, buffer, buffer.Length))
            {
                // If resolution fails, the lexical root is used, so mount points are not followed
                // in that case.
                return Path.GetPathRoot(full) ?? string.Empty;
            }

            return new string(buffer).TrimEnd('\0');
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // An empty root makes Probe skip both the drive-type check and the device queries.
            return string.Empty;
        }
    }

    private static unsafe (bool? SolidState, bool? Trimmable) QueryDevice(string volumeRoot)
    {
        // Ask through the volume's GUID path where there is one, falling back to the drive-letter
        // device path, so the answer comes from whichever disk backs the volume.
        var mounted = new char[64];
        // The trailing backslash is trimmed because a GUID or \\.\ path that ends in one opens the
        // volume's root directory, not the device the storage IOCTL must reach.
        var device = StorageNative.GetVolumeNameForVolumeMountPoint(volumeRoot, mounted, mounted.Length)
            ? new string(mounted).TrimEnd('\0').TrimEnd('\\')
            : @"\\.\" + volumeRoot.TrimEnd('\\');

        // Desired access 0 asks for no read or write rights; a handle opened this way is enough
        // for property queries.
        var handle = StorageNative.CreateFile(
            device,
            0,
            StorageNative.FileShareReadWrite,
            nint.Zero,
            StorageNative.OpenExisting,
            0,
            nint.Zero);

        // The local function captures handle and is only called after the validity check below.
        bool? Query(int property, bool invert)
        {
            var query = new StorageNative.StoragePropertyQuery { PropertyId = property, QueryType = 0 };
            var descriptor = default(StorageNative.BooleanDescriptor);
            var ok = StorageNative.DeviceIoControl(
                handle,
                StorageNative.IoctlStorageQueryProperty,
                &query,
                sizeof(StorageNative.StoragePropertyQuery),
                &descriptor,
                sizeof(StorageNative.BooleanDescriptor),
                out var returned,
                nint.Zero);

            // Many device/driver pairs refuse these queries outright; that is "unknown", not "no".
            if (!ok || returned < sizeof(StorageNative.BooleanDescriptor))
            {
                return null;
            }

            // Seek penalty is phrased as its presence; flip it so the result is "solid state".
            return invert ? descriptor.Value == 0 : descriptor.Value != 0;
        }

        using (handle)
        {
            if (handle.IsInvalid)
            {
                return (null, null);
            }

            return (Query(StorageDeviceSeekPenaltyProperty, invert: true), Query(StorageDeviceTrimProperty, invert: false));
        }
    }

    private static unsafe bool QueryIntegrity(string path)
    {
        using var handle = File.OpenHandle(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete);

        var information = default(StorageNative.IntegrityInformation);
        var ok = StorageNative.DeviceIoControl(
            handle,
            StorageNative.FsctlGetIntegrityInformation,
            null,
            0,
            &information,
            sizeof(StorageNative.IntegrityInformation),
            out _,
            nint.Zero);

        // A failed query or a zero algorithm both mean "no checksums".
        return ok && information.ChecksumAlgorithm != 0;
    }

    /// <summary>
    /// The byte ranges of <paramref name="path"/> that currently occupy disk, over the first
    /// <paramref name="length"/> bytes, widened to <paramref name="alignment"/> and merged.
    /// </summary>
    internal static unsafe IReadOnlyList<(long Offset, long Length)> AllocatedRanges(
        string path,
        long length,
        int alignment)
    {
        if (length <= 0)
        {
            return Array.Empty<(long, long)>();
        }

        // Alignment must be positive, and length + alignment - 1 must fit in a long. With length
        // 5000 and alignment 4096 this gives 8192.
        var rounded = (length + alignment - 1) / alignment * alignment;
        var ranges = new List<(long Offset, long Length)>();

        try
        {
            using var handle = File.OpenHandle(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);

            // The query covers the unrounded length; rounding is applied in Merge.
            var query = new StorageNative.AllocatedRange { FileOffset = 0, Length = length };
            var result = new StorageNative.AllocatedRange[64];

            while (true)
            {
                int returned;
                bool ok;
                fixed (StorageNative.AllocatedRange* output = result)
                {
                    ok = StorageNative.DeviceIoControl(
                        handle,
                        StorageNative.FsctlQueryAllocatedRanges,
                        &query,
                        sizeof(StorageNative.AllocatedRange),
                        output,
                        result.Length * sizeof(StorageNative.AllocatedRange),
                        out returned,
                        nint.Zero);
                }

                var error = ok ? 0 : Marshal.GetLastPInvokeError();
                // ErrorMoreData means the 64-entry buffer filled and more ranges follow; any other
                // failure ends the query.
                if (!ok && error != StorageNative.ErrorMoreData)
                {
                    // Not all file systems report ranges. Fall back to "everything" so the erase
                    // still covers the file rather than silently skipping it.
                    return new[] { (0L, rounded) };
                }

                var count = returned / sizeof(StorageNative.AllocatedRange);
                for (var i = 0; i < count; i++)
                {
                    ranges.Add((result[i].FileOffset, result[i].Length));
                }

                // ok means the last batch was complete. A zero count under ErrorMoreData would
                // otherwise resume from the same offset forever.
                if (ok || count == 0)
                {
                    break;
                }

                // Continue from the end of the last reported range.
                var last = result[count - 1];
                // For example, a last range of (0, 65536) with length 100000 resumes the query at
                // offset 65536 for 34464 bytes.
                var next = last.FileOffset + last.Length;
                query = new StorageNative.AllocatedRange { FileOffset = next, Length = length - next };
                if (query.Length <= 0)
                {
                    break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A file that cannot be opened is still covered in full rather than skipped.
            return new[] { (0L, rounded) };
        }

        return Merge(ranges, length, alignment);
    }

    /// <summary>Clips, sorts and joins touching ranges; exposed for tests.</summary>
    internal static IReadOnlyList<(long Offset, long Length)> Merge(
        IEnumerable<(long Offset, long Length)> ranges,
        long length,
        int alignment)
    {
        var rounded = (length + alignment - 1) / alignment * alignment;
        var merged = new List<(long Offset, long Length)>();

        foreach (var range in ranges.Where(r => r.Length > 0).OrderBy(r => r.Offset))
        {
            // Widen to the enclosing blocks, clipped to the rounded length.
            var start = range.Offset / alignment * alignment;
            var end = Math.Min(
                rounded,
                (range.Offset + range.Length + alignment - 1) / alignment * alignment);
            // A range lying wholly past the rounded length is clipped to nothing and dropped.
            if (end <= start)
            {
                continue;
            }

            // Touching ranges join as well as overlapping ones: (0, 4096) then (4096, 4096) become
            // (0, 8192).
            if (merged.Count > 0 && start <= merged[^1].Offset + merged[^1].Length)
            {
                var previous = merged[^1];
                // Max keeps the previous end when the new range lies inside it.
                merged[^1] = (previous.Offset, Math.Max(previous.Offset + previous.Length, end) - previous.Offset);
            }
            else
            {
                merged.Add((start, end - start));
            }
        }

        return merged;
    }

    /// <summary>
    /// This is a sum of widened ranges, so it can exceed the file length, up to the rounded length.
    /// </summary>
    internal static long Total(IEnumerable<(long Offset, long Length)> ranges) => ranges.Sum(r => r.Length);

    internal static string Describe(ErasePattern pattern) => DeletePlanner.PatternName(pattern);
}
