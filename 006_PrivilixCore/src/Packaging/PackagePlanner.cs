/*
 * Plans three operations without touching the disk: archiving a machine to a zip file, restoring
 * one from a package, and copying one to a removable drive. Each Plan method checks the inputs the
 * caller measured, gathers blockers that stop the operation and warnings that do not, and returns
 * a plan record whose CanRun depends on the blockers alone. The space checks differ. An archive
 * needs its estimated size. A restore needs the full size plus a 1 GiB margin. A USB copy needs
 * either the archive estimate or the bytes still to copy. SafeName is shared by every destination
 * name and by the erasure report.
 */
using Privilix.Core.Cloning;
using Privilix.Core.Models;
using Privilix.Core.Utilities;

namespace Privilix.Core.Packaging;

/// <summary>
/// The decisions behind archiving, restoring and copying a machine to a removable drive, free of
/// any I/O: the caller measures the files, the free space and what already exists.
/// </summary>
public static class PackagePlanner
{
    /// <summary>
    /// This 1 GiB is added only to the restore's free-space need.
    /// </summary>
    private const long SafetyMarginBytes = 1024L * 1024 * 1024;
    /// <summary>
    /// This is 4,294,967,295 bytes, the largest single file FAT32 can hold.
    /// </summary>
    private const long Fat32MaxFileBytes = 4L * 1024 * 1024 * 1024 - 1;
    /// <summary>
    /// These are the characters Windows rejects in names. Control characters below 0x20 are handled
    /// separately by the code that uses this list.
    /// </summary>
    private const string InvalidNameChars = "\\/:*?\"<>|";

    /// <summary>A name usable as a file or folder name on Windows; "vm" when nothing is left.</summary>
    public static string SafeName(string name)
    {
        // A null name counts as empty. For example, " my:vm. " becomes " my_vm. ", then "my_vm."
        // after Trim, then "my_vm" after TrimEnd. A name of only dots or spaces ends empty and
        // becomes "vm".
        var chars = (name ?? string.Empty).Select(c => c < 0x20 || InvalidNameChars.Contains(c) ? '_' : c).ToArray();
        var safe = new string(chars).Trim().TrimEnd('.');
        return safe.Length == 0 ? "vm" : safe;
    }

    /// <summary>
    /// Balanced and any level not listed both fall to "balanced".
    /// </summary>
    public static string LevelText(ArchiveLevel level) => level switch
    {
        ArchiveLevel.Store => "no",
        ArchiveLevel.Fast => "fast",
        ArchiveLevel.Smallest => "smallest",
        _ => "balanced",
    };

    /// <summary>Beside the machine's folder, named after it and the time.</summary>
    public static string SuggestArchivePath(VirtualMachine vm, DateTime now)
    {
        // Trailing separators are trimmed so GetDirectoryName returns the parent of the machine's
        // folder rather than the folder itself. For example, D:\VMs\web\ gives D:\VMs. An empty
        // result falls back to the temp path.
        var folder = Path.GetDirectoryName(vm.ConfigurationLocation.TrimEnd('\\', '/'));
        return Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, $"{SafeName(vm.Name)}-{now:yyyyMMdd-HHmm}.zip");
    }

    /// <summary>Where a copy of <paramref name="vmName"/> goes on the drive: a folder, or one .zip file.</summary>
    public static string UsbDestination(string driveRoot, string vmName, UsbCopyMode mode) =>
        Path.Combine(driveRoot, SafeName(vmName) + (mode == UsbCopyMode.Archive ? ".zip" : string.Empty));

    /// <summary>A rough size of the archive; virtual disks usually shrink to about half.</summary>
    public static long EstimateArchiveBytes(long totalBytes, ArchiveLevel level) => level switch
    {
        ArchiveLevel.Store => totalBytes,
        ArchiveLevel.Fast => totalBytes * 7 / 10,
        ArchiveLevel.Smallest => totalBytes / 2,
        _ => totalBytes * 6 / 10,
    };

    public static ArchivePlan PlanArchive(VirtualMachine vm, ArchiveRequest request, IReadOnlyList<PackageFile> files,
        long freeBytes, string volumeType, bool destinationExists)
    {
        ArgumentNullException.ThrowIfNull(vm);
        ArgumentNullException.ThrowIfNull(request);
        var blockers = new List<string>();
        var warnings = new List<string>();
        // Total of the caller-measured file sizes; an empty list gives 0.
        var total = files.Sum(f => f.Bytes);
        var estimate = EstimateArchiveBytes(total, request.Level);
        var destination = request.DestinationPath?.Trim() ?? string.Empty;

        // Only Off passes here, so a Saved machine blocks, although deletion accepts it.
        if (vm.State != VmState.Off)
            blockers.Add($"{vm.Name} is {vm.State.ToDisplayString().ToLowerInvariant()}. Shut it down first; only a machine that is Off is archived.");
        // A relative name such as backup.zip blocks. The existing-file check runs only once the
        // path itself is usable, so the two messages never appear together.
        if (destination.Length == 0 || !Path.IsPathFullyQualified(destination))
            blockers.Add($"Choose a full path for the archive, for example E:\\Backups\\{SafeName(vm.Name)}.zip.");
        else if (destinationExists)
            blockers.Add("A file of that name already exists. Choose another name.");
        // A negative free size means unknown and skips this check. For example, 100 GB at Balanced
        // is estimated at 60 GB, so 50 GB free blocks.
        if (freeBytes >= 0 && freeBytes < estimate)
            blockers.Add($"Not enough free space for the archive: about {ByteFormatter.Format(estimate)} needed, {ByteFormatter.Format(freeBytes)} free.");
        // An archive is one file, so its estimate is held against the FAT32 limit. For example, 10
        // GB at Smallest estimates 5 GB and is blocked.
        if (IsFat32(volumeType) && estimate > Fat32MaxFileBytes)
            blockers.Add("The destination is FAT32, which cannot hold a file over 4 GB. Choose an NTFS or exFAT drive.");
        // With no disks the archive still runs, so this is only a warning.
        if (files.Count == 0)
            warnings.Add($"{vm.Name} has no virtual hard disks; only its configuration is archived.");

        // WillCompact holds only when compaction was asked for and at least one file can be
        // compacted.
        return new ArchivePlan
        {
            Request = request,
            VmName = vm.Name,
            Files = files,
            TotalBytes = total,
            EstimatedBytes = estimate,
            DestinationFreeBytes = freeBytes,
            DestinationFileSystem = volumeType,
            WillCompact = request.CompactFirst && files.Any(f => f.Compactable),
            Blockers = blockers,
            Warnings = warnings,
        };
    }

    public static RestorePlan PlanRestore(RestoreRequest request, RestoreSourceKind kind, VmPackageManifest? manifest,
        IReadOnlyList<PackageFile> files, IEnumerable<string> existingNames, long freeBytes, bool destinationHasFiles, string? problem)
    {
        ArgumentNullException.ThrowIfNull(request);
        var blockers = new List<string>();
        var warnings = new List<string>();
        var total = files.Sum(f => f.Bytes);
        var destination = request.DestinationFolder?.Trim() ?? string.Empty;

        // A caller-reported problem takes precedence, so a missing manifest is reported only when
        // there is no other problem.
        if (problem is not null)
            blockers.Add(problem);
        else if (manifest is null)
            blockers.Add("The package has no manifest; it was not made by this program.");
        // ValidateName returns a message or null. The pattern keeps only a non-null message as a
        // blocker.
        if (ClonePlanner.ValidateName(request.NewName, existingNames) is { } nameProblem)
            blockers.Add(nameProblem);
        if (destination.Length == 0 || !Path.IsPathFullyQualified(destination))
            blockers.Add(@"Choose a full destination folder, for example D:\Hyper-V\" + SafeName(request.NewName) + ".");
        else if (destinationHasFiles)
            blockers.Add("The destination folder already contains files. Choose a new or empty folder.");
        // For example, 20 GB of files needs 21 GB free. A negative free size skips the check.
        if (freeBytes >= 0 && freeBytes < total + SafetyMarginBytes)
            blockers.Add($"Not enough free space on the destination: needs {ByteFormatter.Format(total + SafetyMarginBytes)} (including a 1 GB margin), {ByteFormatter.Format(freeBytes)} free.");
        // The names are compared ignoring case, so restoring "web" as "Web" gives no warning.
        if (manifest is not null && !string.Equals(manifest.VmName, request.NewName, StringComparison.OrdinalIgnoreCase))
            warnings.Add($"It is restored as {request.NewName}, with a new ID, beside any machine still called {manifest.VmName}.");

        return new RestorePlan
        {
            Request = request,
            SourceKind = kind,
            Manifest = manifest,
            Files = files,
            TotalBytes = total,
            DestinationFreeBytes = freeBytes,
            Blockers = blockers,
            Warnings = warnings,
        };
    }

    public static UsbCopyPlan PlanUsb(VirtualMachine vm, UsbCopyRequest request, IReadOnlyList<PackageFile> files,
        UsbDrive? drive, long resumableBytes, bool alreadyThere)
    {
        ArgumentNullException.ThrowIfNull(vm);
        ArgumentNullException.ThrowIfNull(request);
        var blockers = new List<string>();
        var warnings = new List<string>();
        var total = files.Sum(f => f.Bytes);
        var archive = request.Mode == UsbCopyMode.Archive;
        // A folder copy needs only what is not yet on the drive, floored at 0. For example, 30 GB
        // total with 12 GB resumable needs 18 GB. An archive needs its full estimate, because
        // resumable bytes are not counted.
        var required = archive ? EstimateArchiveBytes(total, request.Level) : Math.Max(0, total - resumableBytes);
        var needsFormat = false;

        if (vm.State != VmState.Off)
            blockers.Add($"{vm.Name} is {vm.State.ToDisplayString().ToLowerInvariant()}. Shut it down first; only a machine that is Off is copied.");
        // Without a drive, every drive check below is skipped, and the destination stays empty.
        if (drive is null)
            blockers.Add("Choose a drive. The one chosen is no longer connected.");
        else
        {
            if (drive.FreeBytes < required)
                blockers.Add($"Not enough free space on {drive.DisplayName}: {ByteFormatter.Format(required)} needed, {ByteFormatter.Format(drive.FreeBytes)} free.");
            // For an archive, the single zip's estimate must fit. For a folder copy, the largest
            // file must fit. DefaultIfEmpty makes an empty list give 0, so Max does not throw.
            needsFormat = drive.IsFat32 && (archive ? required : files.Select(f => f.Bytes).DefaultIfEmpty().Max()) > Fat32MaxFileBytes;
            if (needsFormat)
                blockers.Add($"{drive.DisplayName} is FAT32, which cannot hold a file over 4 GB. Format it as exFAT or NTFS first.");
            // Whether earlier bytes remain decides between the resume message and the replace
            // message.
            if (alreadyThere)
                warnings.Add(resumableBytes > 0
                    ? $"An earlier copy stopped part way; {ByteFormatter.Format(resumableBytes)} already on the drive is kept and the copy resumes."
                    : $"{drive.DisplayName} already holds a copy of {vm.Name}; it is replaced.");
        }

        return new UsbCopyPlan
        {
            Request = request,
            VmName = vm.Name,
            Drive = drive,
            Destination = drive is null ? string.Empty : UsbDestination(drive.Root, vm.Name, request.Mode),
            Files = files,
            TotalBytes = total,
            ResumableBytes = resumableBytes,
            RequiredBytes = required,
            NeedsFormat = needsFormat,
            Blockers = blockers,
            Warnings = warnings,
        };
    }

    /// <summary>
    /// "FAT" counts as FAT32 too. The comparison ignores case, and null matches neither name.
    /// </summary>
    private static bool IsFat32(string? fileSystem) =>
        string.Equals(fileSystem, "FAT32", StringComparison.OrdinalIgnoreCase) || string.Equals(fileSystem, "FAT", StringComparison.OrdinalIgnoreCase);
}
