using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privilix.Core.Models;
using Privilix.Core.Utilities;

namespace Privilix.Core.Cloning;

/// <summary>
/// The decisions behind a clone, kept free of any call to Hyper-V or the file
/// system so each one can be tested on its own. Where a check needs to know
/// whether something exists on disk, the caller says so; the planner never looks.
/// </summary>
public static class ClonePlanner
{
    /// <summary>How much should be free beyond the clone itself, so the host never fills.</summary>
    private const long SafetyMarginBytes = 1024L * 1024 * 1024;

    /// <summary>
    /// A name that is not taken: the original's name with "-clone" added, then
    /// "-clone-2", "-clone-3" and so on.
    /// </summary>
    public static string SuggestName(string sourceName, IEnumerable<string> existingNames)
    {
        // Case-insensitive, so "DC01-Clone" already being taken blocks "dc01-clone". ValidateName
        // compares names the same way.
        var taken = new HashSet<string>(existingNames, StringComparer.OrdinalIgnoreCase);
        // The first suggestion has no number, so the second one is "-clone-2" rather than
        // "-clone-1".
        var candidate = sourceName + "-clone";
        var n = 2;
        while (taken.Contains(candidate))
        {
            // Each candidate is built from sourceName rather than the last candidate, so suffixes
            // never stack into "-clone-2-3".
            candidate = $"{sourceName}-clone-{n}";
            n++;
        }
        return candidate;
    }

    /// <summary>
    /// The sensible place to keep a clone: beside the original, with the name you
    /// chose. Without a known location it falls back to Hyper-V's default folder.
    /// </summary>
    public static string SuggestDestination(VirtualMachine source, string newName)
    {
        // Trailing separators are trimmed first, or GetDirectoryName would return the machine's
        // own folder instead of its parent. For example, "D:\VMs\DC01\" becomes "D:\VMs\DC01",
        // then "D:\VMs", then "D:\VMs\DC02".
        var sourceFolder = source.ConfigurationLocation.TrimEnd('\\', '/');
        // GetDirectoryName returns null for a root, so a machine kept at a drive root also falls
        // back.
        var parent = string.IsNullOrEmpty(sourceFolder) ? null : Path.GetDirectoryName(sourceFolder);
        parent ??= @"C:\ProgramData\Microsoft\Windows\Hyper-V";
        return Path.Combine(parent, newName);
    }

    /// <summary>
    /// Whether a proposed name can be a folder name and job label and does not clash
    /// with a machine that is already here. Returns null when it is usable.
    /// </summary>
    public static string? ValidateName(string? name, IEnumerable<string> existingNames)
    {
        // This runs first so the later checks can use name without a null test; a name of only
        // spaces stops here.
        if (string.IsNullOrWhiteSpace(name))
            return "Enter a name for the clone.";
        if (name.Length > 100)
            return "The name must be 100 characters or fewer.";
        // Any leading or trailing whitespace is refused rather than trimmed, so the name checked
        // is the name used.
        if (name.Trim() != name)
            return "The name cannot start or end with a space.";
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return "The name contains characters that are not allowed in file names (\\ / : * ? \" < > |).";
        if (existingNames.Contains(name, StringComparer.OrdinalIgnoreCase))
            return $"A virtual machine called '{name}' already exists.";
        return null;
    }

    /// <summary>
    /// A disk's own name, rewritten after its virtual machine so it still says
    /// what is inside it. A disk called "DC01.vhdx" belongs to a machine called
    /// "DC01" by convention; a clone called "DC02" keeping that name is exactly
    /// the kind of thing that is found later and deleted by mistake.
    ///
    /// Only when the disk carries the old machine's name: one called "Data.vhdx",
    /// or one with no relationship to the machine at all, comes back unchanged.
    /// </summary>
    public static string MapDiskFileName(string? sourceVmName, string newName, string fileName)
    {
        // The empty check matters because IndexOf with an empty string returns 0, which would put
        // newName in front of every file name.
        if (!string.IsNullOrEmpty(sourceVmName))
        {
            // Only the first match is replaced, case-insensitively, anywhere in the name.
            // "dc01-os.vhdx" becomes "DC02-os.vhdx".
            var at = fileName.IndexOf(sourceVmName, StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
                return fileName[..at] + newName + fileName[(at + sourceVmName.Length)..];
        }

        return fileName;
    }

    /// <summary>
    /// Where each disk lands. Every disk goes into a "Virtual Hard Disks" folder
    /// under the destination; collisions are resolved a second time here because
    /// two disks may have different names on the source and the same name after renaming.
    /// </summary>
    public static IReadOnlyList<PlannedFile> PlanDisks(
        string? sourceVmName,
        string newName,
        string destinationFolder,
        IEnumerable<(string Source, long Bytes)> disks)
    {
        // Names are deduplicated only among the disks in this call. Existing files need no check
        // because Check refuses a destination that already has files.
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var files = new List<PlannedFile>();
        var diskFolder = Path.Combine(destinationFolder, "Virtual Hard Disks");

        foreach (var (source, bytes) in disks)
        {
            // Only the file name is kept, so disks from different source folders can land on the
            // same name in the one disk folder.
            var mapped = MapDiskFileName(sourceVmName, newName, Path.GetFileName(source));
            var baseName = Path.GetFileNameWithoutExtension(mapped);
            var extension = Path.GetExtension(mapped);
            var n = 2;
            // Add returns false for a taken name. Two disks both called "DC01.vhdx" become
            // "DC02.vhdx" and "DC02-2.vhdx", in input order.
            while (!taken.Add(mapped))
            {
                mapped = $"{baseName}-{n}{extension}";
                n++;
            }

            files.Add(new PlannedFile(source, Path.Combine(diskFolder, mapped), bytes,PlannedFileKind.VirtualHardDisk));
        }

        return files;
    }

    /// <summary>
    /// Everything wrong with cloning this machine to that folder, with the total
    /// size the disk copies need. Blocking problems and warnings come back
    /// separately so the page can stop at one and caution about the other.
    ///
    /// A machine that is not Off is refused rather than paused or stopped: copying a VHDX
    /// that the hypervisor is writing to produces files without the guarantee a
    /// clean copy has. Shutting it down for a minute is the price of a clone you can trust.
    /// </summary>
    public static (List<string> Blocking, List<string> Warnings) Check(
        VirtualMachine source,
        CloneRequest request,
        IEnumerable<string> existingNames,
        long totalBytes,
        long freeBytes,
        bool destinationHasFiles)
    {
        var problems = new List<string>();
        var warnings = new List<string>();

        // Saved and Paused block as well; only Off passes.
        if (source.State != VmState.Off)
            problems.Add($"{source.Name} is {source.State.ToDisplayString().ToLowerInvariant()}. Shut it down first; this version clones virtual machines that are Off.");

        // Checkpoints are a parent chain the copy does not know how to re-root.
        if (source.CheckpointCount > 0)
            problems.Add($"{source.Name} has {source.CheckpointCount} checkpoint(s). Delete or merge them first; cloning checkpoint chains arrives in a later version.");

        var nameProblem = ValidateName(request.NewName, existingNames);
        if (nameProblem is not null)
            problems.Add(nameProblem);

        // A relative path is refused. The contents of the folder are judged only once the path is
        // usable, so at most one folder message appears.
        if (string.IsNullOrWhiteSpace(request.DestinationFolder) || !Path.IsPathFullyQualified(request.DestinationFolder))
            problems.Add(@"Choose a full destination folder path, for example D:\Hyper-V\MyClone.");
        else if (destinationHasFiles)
            problems.Add("The destination folder already contains files. Choose a new or empty folder.");

        // A negative freeBytes means the free space is unknown, and the check is skipped. A 40 GB
        // clone needs at least 41 GB free.
        if (freeBytes >= 0 && freeBytes < totalBytes + SafetyMarginBytes)
            problems.Add($"Not enough free space on the destination: needs {ByteFormatter.Format(totalBytes + SafetyMarginBytes)} (including a 1 GB margin), {ByteFormatter.Format(freeBytes)} free.");

        if (source.HardDrives.Count == 0)
            warnings.Add($"{source.Name} has no virtual hard disks; only the configuration will be cloned.");

        if (source.HardDrives.Any(d => d.ParentPath is not null && !d.IsCheckpointDisk))
            warnings.Add("A disk is a differencing disk. The clone's copy will keep pointing at the same parent disk; do not move or modify that parent.");

        if (source.Generation == VmGeneration.Generation2)
            warnings.Add("The clone starts with the same computer name, Windows identity and any static IP as the original. Rename it (or run Sysprep) before running both on the same network.");

        // An empty Blocking list means the clone can go ahead; warnings never stop it.
        return (problems, warnings);
    }
}
