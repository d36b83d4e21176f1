using Privilix.Core.Models;

namespace Privilix.Core.Cloning;

/// <summary>Pure planning logic for cloning: name and path suggestions, the readiness checks the dialog gates on, and disk-file naming. No I/O.</summary>
public static class ClonePlanner
{
    /// <summary>Headroom demanded on the destination volume beyond the bytes to copy.</summary>
    const long SafetyMarginBytes = 1024L * 1024 * 1024;

    /// <summary>"{source}-clone", or "-clone-2", "-clone-3", ... when taken.</summary>
    public static string SuggestName(string sourceName, IEnumerable<string> existingNames)
    {
        var taken = new HashSet<string>(existingNames, StringComparer.OrdinalIgnoreCase);
        var candidate = sourceName + "-clone";
        // Stops at the first free candidate, and the numbering starts at 2. With "web-clone" and
        // "web-clone-2" taken, "web" gets "web-clone-3".
        for (int n = 2; taken.Contains(candidate); n++)
        {
            candidate = $"{sourceName}-clone-{n}";
        }

        return candidate;
    }

    /// <summary>The folder the source machine's own folder lives in, plus the clone's name.</summary>
    public static string SuggestDestination(VirtualMachine source, string newName)
    {
        // Trailing separators are trimmed so GetDirectoryName yields the folder above the
        // machine's own folder, not that folder itself. "D:\VMs\Web\" becomes parent "D:\VMs", so
        // the suggestion is "D:\VMs\<newName>".
        var configDir = source.ConfigurationLocation.TrimEnd('\\', '/');
        var parent = string.IsNullOrEmpty(configDir)
            ? null
            : Path.GetDirectoryName(configDir);
        // Used when the location is empty or has no parent directory.
        parent ??= @"C:\ProgramData\Microsoft\Windows\Hyper-V";
        return Path.Combine(parent, newName);
    }

    /// <summary>Why <paramref name="name"/> cannot be used for the new machine, or <see langword="null"/> when it is usable. Existing machines are matched case-insensitively, as Windows does.</summary>
    public static string? ValidateName(string name, IEnumerable<string> existingNames)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "Enter a name for the clone.";
        }

        if (name.Length > 100)
        {
            return "The name must be 100 characters or fewer.";
        }

        // Whitespace-only names were already rejected above, so this catches only leading or
        // trailing spaces.
        if (name.Trim() != name)
        {
            return "The name cannot start or end with a space.";
        }

        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return "The name contains characters that are not allowed in file names (\\ / : * ? \" < > |).";
        }

        if (existingNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            return $"A virtual machine called '{name}' already exists.";
        }

        return null;
    }

    /// <summary>
    /// The file name a copied disk should get in its new folder: the old machine's name embedded in the original disk name is replaced by the new name, so a machine's disks keep following its name; otherwise the original file name is kept. Case-insensitive.
    /// </summary>
    public static string MapDiskFileName(string sourceVmName, string newName, string fileName)
    {
        if (!string.IsNullOrEmpty(sourceVmName))
        {
            // Only the first match is replaced, and it can sit inside a longer word. With "Web"
            // renamed to "Api", "Web-OS.vhdx" becomes "Api-OS.vhdx", and "webserver.vhdx" becomes
            // "Apiserver.vhdx". An empty source name would match at index 0, hence the guard.
            int at = fileName.IndexOf(sourceVmName, StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                return fileName[..at] + newName + fileName[(at + sourceVmName.Length)..];
            }
        }

        return fileName;
    }

    /// <summary>Lays out the copied disks inside <c>&lt;destination&gt;\Virtual Hard Disks</c>: mapped name first; if two sources would map to the same name, a numeric suffix keeps them apart.</summary>
    public static IReadOnlyList<PlannedFile> PlanDisks(
        string sourceVmName,
        string newName,
        string destinationFolder,
        IEnumerable<(string SourcePath, long Size)> disks)
    {
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var plan = new List<PlannedFile>();
        var targetDir = Path.Combine(destinationFolder, "Virtual Hard Disks");

        foreach (var (sourcePath, size) in disks)
        {
            var fileName = MapDiskFileName(sourceVmName, newName, Path.GetFileName(sourcePath));

            // Two sources could map to the same name: give the collision a deterministic suffix rather than overwriting.
            var stem = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            // Add fails when the name is already planned. The suffix is built from the mapped
            // stem, so two "Api.vhdx" become "Api.vhdx" and "Api-2.vhdx". Which disk keeps the
            // plain name follows the input order.
            for (int n = 2; !usedNames.Add(fileName); n++)
            {
                fileName = $"{stem}-{n}{extension}";
            }

            plan.Add(new PlannedFile(
                sourcePath,
                Path.Combine(targetDir, fileName),
                size,
                PlannedFileKind.VirtualHardDisk));
        }

        return plan;
    }

    /// <summary>
    /// The clone dialog's pre-flight checks: Off source, no checkpoints, a valid name, a full destination path to a folder that holds no files yet, free space for the copy plus <see cref="SafetyMarginBytes"/> headroom, and honest notes about what the clone inherits (identities, differencing parents).
    /// </summary>
    public static (List<string> Problems, List<string> Notes) Check(
        VirtualMachine source,
        CloneRequest request,
        IEnumerable<string> existingNames,
        long totalBytes,
        long freeBytes,
        bool destinationHasFiles)
    {
        var problems = new List<string>();
        var notes = new List<string>();

        // Problems are collected rather than returned early, so the dialog can list them all at
        // once.
        if (source.State != VmState.Off)
        {
            problems.Add($"{source.Name} is {source.State.ToDisplayString().ToLowerInvariant()}. Shut it down first; this version clones virtual machines that are Off.");
        }

        if (source.CheckpointCount > 0)
        {
            problems.Add($"{source.Name} has {source.CheckpointCount} checkpoint(s). Delete or merge them first; cloning checkpoint chains arrives in a later version.");
        }

        var nameProblem = ValidateName(request.NewName, existingNames);
        if (nameProblem is not null)
        {
            problems.Add(nameProblem);
        }

        if (string.IsNullOrWhiteSpace(request.DestinationFolder) || !Path.IsPathFullyQualified(request.DestinationFolder))
        {
            problems.Add("Choose a full destination folder path, for example D:\\Hyper-V\\MyClone.");
        }
        else if (destinationHasFiles)
        {
            problems.Add("The destination folder already contains files. Choose a new or empty folder.");
        }

        // A negative freeBytes means free space is unknown, and the check is skipped. Copying 20
        // GiB needs at least 21 GiB free.
        if (freeBytes >= 0 && freeBytes < totalBytes + SafetyMarginBytes)
        {
            problems.Add($"Not enough free space on the destination: needs {Privilix.Core.Utilities.ByteFormatter.Format(totalBytes + SafetyMarginBytes, 1)} (including a 1 GB margin), {Privilix.Core.Utilities.ByteFormatter.Format(freeBytes, 1)} free.");
        }

        if (source.HardDrives.Count == 0)
        {
            notes.Add($"{source.Name} has no virtual hard disks; only the configuration will be cloned.");
        }

        // Checkpoint disks are excluded, since checkpoints are already reported as a problem
        // above.
        if (source.HardDrives.Any(d => d.ParentPath is not null && !d.IsCheckpointDisk))
        {
            notes.Add("A disk is a differencing disk. The clone's copy will keep pointing at the same parent disk; do not move or modify that parent.");
        }

        if (source.Generation == VmGeneration.Generation2)
        {
            notes.Add("The clone starts with the same computer name, Windows identity and any static IP as the original. Rename it (or run Sysprep) before running both on the same network.");
        }

        return (problems, notes);
    }
}
