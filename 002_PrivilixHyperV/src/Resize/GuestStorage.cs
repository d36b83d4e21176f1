using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using Privilix.Core.DiskResize;
using Privilix.Core.Usb;
using Privilix.HyperV.Wmi;

namespace Privilix.HyperV.Resize;

/// <summary>
/// Windows' view of the disk VM GEM just mounted on the host.
/// <para>
/// The Storage API (<c>MSFT_Disk</c> / <c>MSFT_Partition</c> /
/// <c>MSFT_Volume</c>) reports the disc's partitions, their file systems and
/// used space, and can grow or shrink a partition together with the file
/// system inside it through its <c>.Resize</c> call.
/// </para>
/// <para>
/// An attached disc may arrive <em>offline</em> or read only. Both are changed
/// here, the latter only when the caller asked to write.
/// </para>
/// </summary>
internal static class GuestStorage
{
    /// <summary>
    /// Windows holds a disk offline for this reason by its policy; such a disk
    /// may be brought online.
    /// </summary>
    private const ushort OfflineByPolicy = 1;

    /// <summary>
    /// A disk offline for this reason has a peer: another disk on this host
    /// answers to the same signature.
    /// </summary>
    private const ushort OfflineByCollision = 4;

    /// <summary>
    /// Brings the attached disc online (and, when writing, out of read-only)
    /// so it can be examined or written.
    /// </summary>
    public static void Prepare(int number, bool writable, CancellationToken ct)
    {
        ManagementObject? disk = null;
        // Polls up to 60 times, 200 ms apart, so a freshly mounted disk has about 12 seconds to
        // show up in the Storage API before this gives up.
        for (int attempt = 0; attempt < 60 && disk is null; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            disk = Query($"SELECT * FROM MSFT_Disk WHERE Number = {number}")
                .OfType<ManagementObject>()
                .FirstOrDefault();
            if (disk is null)
            {
                Thread.Sleep(200);
            }
        }

        if (disk is null)
        {
            throw new InvalidOperationException(
                $"The Storage API did not show disk {number} after mounting it.");
        }

        using (disk)
        {
            if (WmiHelpers.GetBool(disk, "IsOffline"))
            {
                ushort reason = WmiHelpers.GetUInt16(disk, "OfflineReason");
                // Only a disk held offline by policy is brought online here; any other reason
                // throws, so a disk Windows withheld on purpose stays offline.
                if (reason != OfflineByPolicy)
                {
                    string why = reason switch
                    {
                        OfflineByCollision =>
                            "Windows left the disk offline because another disk on this host has the same "
                            + "signature (a copy of it is mounted). Dismount the other copy first; "
                            + "VM GEM will not change the disk's signature.",
                        _ => $"Windows left the disk offline (reason {reason}).",
                    };
                    throw new InvalidOperationException(why);
                }
                Invoke(disk, "Online", _ => { }, "Bring the disk online");
            }

            // Re-reads the disk's properties so that IsReadOnly reflects the state after it was
            // brought online, not the values fetched before.
            disk.Get();
            if (writable && WmiHelpers.GetBool(disk, "IsReadOnly"))
            {
                Invoke(disk, "SetAttributes", p => p["IsReadOnly"] = false, "Make the disk writable");
            }
        }
    }

    /// <summary>
    /// Reads what is on the disc: its partition style, and each partition's
    /// kind, number, offset, size, file system, label, used space and — when
    /// asked — the smallest size Windows supports for it.
    /// </summary>
    public static GuestLayout ReadLayout(int number, bool supportedSizes, CancellationToken ct)
    {
        string style;
        using (ManagementBaseObject? d = Query($"SELECT PartitionStyle FROM MSFT_Disk WHERE Number = {number}")
            .FirstOrDefault())
        {
            // A missing disk and any style other than 1 or 2 are both reported as RAW.
            ushort? value = d is null ? null : WmiHelpers.GetUInt16(d, "PartitionStyle");
            style = value switch
            {
                1 => "MBR",
                2 => "GPT",
                _ => "RAW",
            };
        }

        // A fresh partition table comes before the volume its file system
        // formats, so give formatting a beat before calling the layout empty.
        var partitions = new List<ManagementBaseObject>();
        Dictionary<string, ManagementBaseObject> volumes = new();
        // Waits up to 25 rounds of 200 ms (about 5 seconds); after that the last reading is used
        // even if some volume is still missing.
        for (int attempt = 0; attempt < 25; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            partitions = Query($"SELECT * FROM MSFT_Partition WHERE DiskNumber = {number}").ToList();
            // Paths are grouped case-insensitively, so a duplicate path keeps its first volume
            // instead of making ToDictionary throw.
            volumes = Query("SELECT Path, FileSystem, FileSystemLabel, Size, SizeRemaining FROM MSFT_Volume")
                .GroupBy(v => WmiHelpers.GetString(v, "Path")!, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // A raw disc has no partitions to wait for, and a formatted one has
            // a volume for every data partition: either way the layout is real.
            bool formatting = partitions.Any(p => Classify(p) == GuestPartitionKind.Basic && VolumeOf(p, volumes) is null);
            // A partitioned disk that reports no partitions yet keeps waiting until the rounds run
            // out.
            if (style == "RAW" || (partitions.Count > 0 && !formatting))
            {
                break;
            }
            Thread.Sleep(200);
        }

        var list = new List<GuestPartition>();
        // Partitions are listed in disk order by offset, which need not match their partition
        // numbers.
        foreach (ManagementBaseObject p in partitions.OrderBy(p => WmiHelpers.GetUInt64(p, "Offset")))
        {
            GuestPartitionKind kind = Classify(p);
            ManagementBaseObject? volume = VolumeOf(p, volumes);
            long sizeBytes = (long)WmiHelpers.GetUInt64(p, "Size");

            // Used space is what makes shrinking safe to offer: ask only of a
            // volume that is there and has a file system.
            string fileSystem = (volume is null ? null : WmiHelpers.GetString(volume, "FileSystem")) ?? string.Empty;
            // Used space is volume size minus free space, e.g. 100 GiB with 40 GiB remaining gives
            // 60 GiB; -1 means unknown.
            long used = volume is not null && fileSystem.Length > 0
                ? (long)(WmiHelpers.GetUInt64(volume, "Size") - WmiHelpers.GetUInt64(volume, "SizeRemaining"))
                : -1;

            // Stays -1 when not requested, when the partition is not Basic, when it has no file
            // system, or when Windows will not give bounds.
            long minimum = -1;
            if (supportedSizes && kind == GuestPartitionKind.Basic && fileSystem.Length > 0)
            {
                minimum = TrySupportedSize(number, (int)WmiHelpers.GetUInt64(p, "PartitionNumber")).MinBytes;
            }

            list.Add(new GuestPartition
            {
                Number = (int)WmiHelpers.GetUInt64(p, "PartitionNumber"),
                OffsetBytes = (long)WmiHelpers.GetUInt64(p, "Offset"),
                SizeBytes = sizeBytes,
                Kind = kind,
                FileSystem = fileSystem,
                Label = (volume is null ? null : WmiHelpers.GetString(volume, "FileSystemLabel")) ?? string.Empty,
                UsedBytes = used,
                SupportedMinBytes = minimum,
            });
        }

        return new GuestLayout { PartitionStyle = style, Partitions = list };
    }

    /// <summary>
    /// Windows' validated shrink bounds for a partition, <c>(-1,-1)</c> when
    /// it will not say.
    /// </summary>
    public static (long MinBytes, long MaxBytes) TrySupportedSize(int disk, int partition)
    {
        try
        {
            return SupportedSize(disk, partition);
        }
        catch (Exception e) when (e is InvalidOperationException or ManagementException)
        {
            return (-1, -1);
        }
    }

    /// <summary>
    /// Windows' validated shrink bounds for a partition, in bytes. Fails when
    /// Windows will not say.
    /// </summary>
    public static (long MinBytes, long MaxBytes) SupportedSize(int disk, int partition)
    {
        using ManagementObject o = GetPartition(disk, partition);
        using ManagementBaseObject? result = Invoke(o, "GetSupportedSize", _ => { }, "Ask Windows how far the volume can change");
        return (
            result is null ? 0 : (long)WmiHelpers.GetUInt64(result, "SizeMin"),
            result is null ? 0 : (long)WmiHelpers.GetUInt64(result, "SizeMax"));
    }

    /// <summary>
    /// Resizes a partition — and the file system inside it — to
    /// <paramref name="size"/> bytes. Returns the new size.
    /// </summary>
    public static long Resize(int disk, int partition, long size)
    {
        using (ManagementObject o = GetPartition(disk, partition))
        using (ManagementBaseObject? _ = Invoke(o, "Resize", a => a["Size"] = unchecked((ulong)size), "Resize the volume"))
        {
        }

        using ManagementObject g = GetPartition(disk, partition);
        return (long)WmiHelpers.GetUInt64(g, "Size");
    }

    /// <summary>
    /// Asks Windows to re-read a disc's layout, so its partition sizes match
    /// what was just written.
    /// </summary>
    public static void Refresh(int number)
    {
        using ManagementObject? disk = Query($"SELECT * FROM MSFT_Disk WHERE Number = {number}")
            .OfType<ManagementObject>()
            .FirstOrDefault();
        // A disk that is gone is not an error; the refresh is best effort.
        if (disk is null)
        {
            return;
        }
        // A failed Update is ignored, so a refresh never stops the caller.
        try
        {
            using ManagementBaseObject? _ = disk.InvokeMethod("Update", null, null);
        }
        catch (ManagementException)
        {
        }
    }

    private static GuestPartitionKind Classify(ManagementBaseObject p) =>
        DiskResizePlanner.Classify(WmiHelpers.GetString(p, "GptType"), WmiHelpers.GetUInt16(p, "MbrType"));

    /// <summary>
    /// A partition's volume is the first of its access paths that names a
    /// volume Windows reports.
    /// </summary>
    private static ManagementBaseObject? VolumeOf(ManagementBaseObject partition, Dictionary<string, ManagementBaseObject> volumes) =>
        WmiHelpers.GetStringArray(partition, "AccessPaths")
            .Select(a => volumes.GetValueOrDefault(a))
            .FirstOrDefault(v => v is not null);

    private static ManagementObject GetPartition(int disk, int partition) =>
        Query($"SELECT * FROM MSFT_Partition WHERE DiskNumber = {disk} AND PartitionNumber = {partition}")
            .OfType<ManagementObject>()
            .FirstOrDefault()
        ?? throw new InvalidOperationException($"Partition {partition} of disk {disk} is no longer there.");

    private static readonly ManagementScope Scope = new(@"\\.\root\Microsoft\Windows\Storage");

    private static IEnumerable<ManagementBaseObject> Query(string wql)
    {
        // The query runs lazily; the searcher and collection are disposed only when enumeration
        // ends or the enumerator is disposed, for example by FirstOrDefault.
        using var searcher = new ManagementObjectSearcher(Scope, new ObjectQuery(wql));
        using ManagementObjectCollection results = searcher.Get();
        using ManagementObjectCollection.ManagementObjectEnumerator it = results.GetEnumerator();
        while (it.MoveNext())
        {
            // Yielded objects are not disposed here; the caller owns each one.
            yield return it.Current;
        }
    }

    private static ManagementBaseObject? Invoke(ManagementObject target, string method, System.Action<ManagementBaseObject> set, string what)
    {
        using (ManagementBaseObject? parameters = target.GetMethodParameters(method))
        {
            // Null parameters mean the method takes none, so the setter is skipped.
            if (parameters is not null)
            {
                set(parameters);
            }
            ManagementBaseObject? result = target.InvokeMethod(method, parameters, null);
            // A missing result or missing ReturnValue counts as failure (code 1), so a result is
            // never returned without a zero code.
            uint code = Convert.ToUInt32(result?["ReturnValue"] ?? 1u, CultureInfo.InvariantCulture);
            if (code != 0)
            {
                // The MSFT_StorageExtendedStatus carries what actually went
                // wrong (sharing violation, locked volume, ...), which the
                // storage code alone does not say.
                string? detail = (result?["ExtendedStatus"] as ManagementBaseObject)?["ErrorDescription"]?.ToString()?.Trim().TrimEnd('.');
                // On failure the result is disposed here because the caller never receives it; on
                // success the caller owns and disposes it.
                result?.Dispose();
                throw new InvalidOperationException($"{what} failed: {StorageErrors.Describe(code)}{(string.IsNullOrWhiteSpace(detail) ? string.Empty : " (" + detail + ")")}. Windows code {code}.");
            }
            return result;
        }
    }
}
