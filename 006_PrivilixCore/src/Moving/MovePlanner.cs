using System.IO;
using Privilix.Core.Models;
using Privilix.Core.Renaming;
using Privilix.Core.Utilities;

namespace Privilix.Core.Moving;

/// <summary>
/// Pure logic of moving a VM's files to another folder or drive. No Hyper-V
/// commands and no disk access live here: the caller reads the VM's readiness and its disks'
/// sizes into plain values, inspects paths through <see cref="MoveEnvironment"/>, and feeds both
/// to <see cref="Build"/>. The service executes a finished plan, so every refusal of the verified
/// method is produced exactly once and says why.
/// </summary>
public static class MovePlanner
{
    /// <summary>
    /// Spare space demanded on top of the bytes copied: snapshot life while the guest runs,
    /// metadata growth and the summary the operation writes back to the event log.
    /// </summary>
    public const long SafetyMarginBytes = 1L << 30;

    /// <summary>
    /// Where to put the files when the user has not chosen: a Hyper-V folder on the drive, like the
    /// product's own default.
    /// </summary>
    public static string SuggestFolder(string driveRoot, string vmName)
    {
        System.ArgumentNullException.ThrowIfNull(driveRoot);
        // Adds the backslash so a bare "E:" becomes "E:\". Otherwise Path.Combine would build the
        // drive-relative "E:Hyper-V".
        var root = driveRoot.EndsWith('\\') ? driveRoot : driveRoot + '\\';
        return Path.Combine(root, "Hyper-V", SafeName(vmName));
    }

    /// <summary>
    /// The sensible preselection: a drive other than the current one, with
    /// room for the files, a VM-capable file system; drives other than the system drive preferred,
    /// then the one with the most room. Null when nothing qualifies; the user types a path instead.
    /// <paramref name="vmBytes"/> is what the VM occupies here; the needed room adds a quarter of it
    /// for snapshots and growth and the safety margin.
    /// </summary>
    public static MoveTarget? RecommendTarget(IEnumerable<MoveTarget> targets, string currentRoot, long vmBytes)
    {
        System.ArgumentNullException.ThrowIfNull(targets);
        // A blank current root is treated as C:\. Its volume is excluded, since moving onto the
        // same volume frees nothing.
        var current = MoveEnvironment.DefaultVolumeOf(string.IsNullOrWhiteSpace(currentRoot) ? @"C:\" : currentRoot);
        // Needed room is the VM's size plus a quarter of it plus the 1 GiB margin. For example, 40
        // GiB of files need 40 + 10 + 1 = 51 GiB free.
        var needed = vmBytes + vmBytes / 4 + SafetyMarginBytes;
        return targets
            .Where(t => !string.Equals(t.Root, current, StringComparison.OrdinalIgnoreCase))
            .Where(t => IsVmFileSystem(t.FileSystem))
            .Where(t => t.FreeBytes >= needed)
            .OrderBy(t => t.IsSystem)
            .ThenByDescending(t => t.FreeBytes)
            .FirstOrDefault();
    }

    /// <summary>Hyper-V keeps virtual machines only on NTFS or ReFS.</summary>
    public static bool IsVmFileSystem(string fileSystem)
        => string.Equals(fileSystem, "NTFS", StringComparison.OrdinalIgnoreCase)
            || string.Equals(fileSystem, "ReFS", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Why <paramref name="target"/> cannot receive the VM (null when it can): a volume that is not
    /// NTFS or ReFS, or too small although it is not the volume the files come from (which would
    /// already be counted). <paramref name="vmBytes"/> is what the VM occupies where it is now.
    /// </summary>
    public static string? TargetProblem(MoveTarget target, string currentRoot, long vmBytes)
    {
        System.ArgumentNullException.ThrowIfNull(target);
        if (!IsVmFileSystem(target.FileSystem))
            return (string.IsNullOrEmpty(target.FileSystem) ? "Unknown file system" : target.FileSystem)
                + ": Hyper-V needs NTFS or ReFS";
        var current = MoveEnvironment.DefaultVolumeOf(string.IsNullOrWhiteSpace(currentRoot) ? @"C:\" : currentRoot);
        // The current volume already holds the files, so its free space is not tested. Any other
        // volume needs the VM's size plus the margin, without the quarter that RecommendTarget
        // adds.
        if (!string.Equals(target.Root, current, StringComparison.OrdinalIgnoreCase)
            && target.FreeBytes < vmBytes + SafetyMarginBytes)
            return "Too small: needs " + ByteFormatter.Format(vmBytes + SafetyMarginBytes);
        return null;
    }

    /// <summary>
    /// The plan for one request: blockers for what cannot run now, warnings about what any move
    /// involves, everything the service needs to carry it out.
    /// </summary>
    public static MovePlan Build(VirtualMachine vm, IReadOnlyList<MoveDiskInfo> disks, MoveRequest request, MoveEnvironment env)
    {
        System.ArgumentNullException.ThrowIfNull(vm);
        System.ArgumentNullException.ThrowIfNull(disks);
        System.ArgumentNullException.ThrowIfNull(request);
        System.ArgumentNullException.ThrowIfNull(env);
        var oldRoot = RenamePlanner.Clean(vm.ConfigurationLocation);
        var oldSnapshot = RenamePlanner.Clean(vm.SnapshotFileLocation);
        var oldSmartPaging = RenamePlanner.Clean(vm.SmartPagingFilePath);
        var newRoot = RenamePlanner.Clean(request.DestinationFolder);

        var blockers = new List<string>();
        var warnings = new List<string>();

        // An unreadable disk blocks every method, not only the chosen one.
        foreach (var disk in disks.Where(d => d.Bytes is null))
            blockers.Add("Disk file not found or not readable: " + disk.Path);

        var verifiedProblem = VerifiedProblem(vm, disks);
        var liveProblem = LiveProblem(vm, disks, oldRoot, env);
        // The verified method is preferred whenever it can run; live is recommended only when
        // verified cannot.
        var recommended = verifiedProblem is null ? MoveMethod.Verified
            : liveProblem is null ? MoveMethod.Live
            : MoveMethod.None;

        var files = new List<MoveFile>();
        // Disks of unknown size count as 0 toward the total. They are already blocked above, so
        // this plan never runs.
        long total = disks.Sum(d => d.Bytes ?? 0);
        var plan = new MovePlan
        {
            Request = request,
            VmName = vm.Name,
            State = vm.State,
            OldRoot = oldRoot,
            OldSnapshotRoot = oldSnapshot,
            OldSmartPagingRoot = oldSmartPaging,
            TotalBytes = total,
            VerifiedUnavailable = verifiedProblem,
            LiveUnavailable = liveProblem,
            RecommendedMethod = recommended,
        };

        switch (request.Method)
        {
            case MoveMethod.None:
                blockers.Add(recommended == MoveMethod.None
                    ? "Neither way of moving can run for this VM right now; see the reasons under each method."
                    : "Choose how to move it: the verified move or Hyper-V's live move.");
                break;
            // A chosen method with no problem falls through the switch without adding a blocker.
            case MoveMethod.Verified when verifiedProblem is not null:
                blockers.Add(verifiedProblem);
                break;
            case MoveMethod.Live when liveProblem is not null:
                blockers.Add(liveProblem);
                break;
        }

        // With no old folder, the nesting checks below are skipped, and Rebase sends every path to
        // newRoot.
        if (oldRoot.Length == 0)
            blockers.Add("Hyper-V did not report where this VM's files are.");

        // Destination.
        bool destinationChosen = false;
        if (newRoot.Length == 0)
            blockers.Add("Choose a drive, or type the VM's new folder, for example " +
                         @"E:\Hyper-V\" + SafeName(vm.Name) + ".");
        else if (newRoot.StartsWith(@"\\", StringComparison.Ordinal) || !Path.IsPathFullyQualified(newRoot) || newRoot.Length < 4)
            blockers.Add(@"Choose a new folder on a local drive, for example E:\Hyper-V\" + SafeName(vm.Name)
                         + " (not a drive root or a network share).");
        else if (newRoot.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.GetFileName(newRoot).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            blockers.Add("The destination folder contains characters Windows does not allow in folder names.");
        else if (string.Equals(newRoot, oldRoot, StringComparison.OrdinalIgnoreCase))
            blockers.Add("That is where the VM already is. Choose another drive or folder.");
        else if (oldRoot.Length > 0 && RenamePlanner.IsUnder(newRoot, oldRoot))
            blockers.Add("The new folder is inside the VM's current folder. Choose a folder outside it.");
        else if (oldRoot.Length > 0 && RenamePlanner.IsUnder(oldRoot, newRoot))
            blockers.Add("The VM's current folder is inside the new folder. Choose a new, empty folder.");
        else if (env.OtherVmRoots.Select(RenamePlanner.Clean)
                     .Any(o => o.Length > 0 && (string.Equals(o, newRoot, StringComparison.OrdinalIgnoreCase)
                                                || RenamePlanner.IsUnder(o, newRoot) || RenamePlanner.IsUnder(newRoot, o))))
            blockers.Add("Another virtual machine keeps its files in or around that folder. Give this VM a folder of its own.");
        else if (env.FolderHasFiles(newRoot))
            blockers.Add("The destination folder already contains files. Choose a new or empty folder.");
        else destinationChosen = true;

        bool sameVolume = false;
        // -1 marks free space as not probed. It stays -1 when no valid destination was chosen.
        long free = -1;
        string fileSystem = string.Empty;
        if (destinationChosen)
        {
            var probed = env.ProbeVolume(newRoot);
            free = probed.FreeBytes;
            fileSystem = probed.FileSystem;
            var destVolume = env.VolumeOf(newRoot);
            // Same volume means every disk and the old folder sit on the destination's volume.
            // With no disks, All would be true on its own, so Count > 0 keeps sameVolume false. A
            // null volume also makes it false.
            sameVolume = destVolume is not null && disks.Count > 0
                && disks.All(d => string.Equals(env.VolumeOf(d.Path), destVolume, StringComparison.OrdinalIgnoreCase))
                && string.Equals(env.VolumeOf(oldRoot), destVolume, StringComparison.OrdinalIgnoreCase);

            // An empty file system means it could not be read; only a known, unsuitable one
            // blocks.
            if (fileSystem.Length > 0 && !IsVmFileSystem(fileSystem))
                blockers.Add("The destination drive is formatted " + fileSystem + ". Hyper-V keeps virtual machines only on NTFS or ReFS.");

            files = PlanFiles(disks, newRoot);
            // A verified move within one volume renames the files and copies nothing, so it needs
            // no space. A live move copies every byte even on the same volume, so it needs the
            // full total.
            long needed = sameVolume && request.Method == MoveMethod.Verified ? 0 : total;
            // A negative free value means the volume was not probed, and needed of 0 means nothing
            // is copied. Either way the space check is skipped.
            if (free >= 0 && needed > 0 && free < needed + SafetyMarginBytes)
                blockers.Add($"Not enough free space on the destination: needs {ByteFormatter.Format(needed + SafetyMarginBytes)} (including a 1 GB margin), {ByteFormatter.Format(free)} free.");

            if (sameVolume && request.Method == MoveMethod.Verified)
                warnings.Add("Same drive: the disks are renamed into the new folder, which takes seconds whatever their size. Nothing is copied.");
            else if (sameVolume && request.Method == MoveMethod.Live)
                warnings.Add("Same drive: Hyper-V's live move still copies every byte. With the VM off, the verified move renames the disks instead, in seconds.");
        }

        if (request.Method == MoveMethod.Live && vm.State == VmState.Running)
            warnings.Add("The VM keeps running. Hyper-V copies its disks while it works and switches over in a moment at the end; expect the guest's disk to be slower during the move.");
        if (request.Method == MoveMethod.Live && vm.CheckpointCount > 0)
            warnings.Add($"Its {vm.CheckpointCount} checkpoint{(vm.CheckpointCount == 1 ? string.Empty : "s")} and their disk chain move with it.");
        if (request.Method == MoveMethod.Verified)
            warnings.Add("The originals are deleted only after the VM runs from the copies and every byte has been compared. If anything fails before that, the VM is put back as it was.");
        // A shared or default folder is left in place; only this VM's files leave it.
        if (oldRoot.Length > 0 && !RenamePlanner.OwnsFolder(oldRoot, env.OtherVmRoots))
            warnings.Add(oldRoot + " is shared with other VMs or is Hyper-V's default folder. Only this VM's own files leave it; the folder stays.");

        // Destination facts are filled in last, so the plan records whatever the checks above
        // found, blockers included.
        return plan with
        {
            NewRoot = newRoot,
            NewSnapshotRoot = newRoot.Length == 0 ? string.Empty : Rebase(oldSnapshot, oldRoot, newRoot),
            NewSmartPagingRoot = newRoot.Length == 0 ? string.Empty : Rebase(oldSmartPaging, oldRoot, newRoot),
            Files = files,
            SameVolume = sameVolume,
            DestinationFreeBytes = free,
            DestinationFileSystem = fileSystem,
            Blockers = blockers,
            Warnings = warnings,
        };
    }

    /// <summary>Why the verified (offline) method cannot run on these facts, or null when it can.</summary>
    public static string? VerifiedProblem(VirtualMachine vm, IReadOnlyList<MoveDiskInfo> disks)
    {
        System.ArgumentNullException.ThrowIfNull(vm);
        System.ArgumentNullException.ThrowIfNull(disks);
        if (vm.State != VmState.Off)
            return "The verified move needs the VM Off; it is " + vm.State.ToDisplayString().ToLowerInvariant()
                + ". Shut it down, or use Hyper-V's live move.";
        // A disk with a parent path counts as differencing even when its type says otherwise.
        if (vm.CheckpointCount > 0 || disks.Any(d => d.Type == VhdType.Differencing || d.ParentPath is not null))
            return "The verified move does not carry checkpoints or differencing disks. Use Hyper-V's live move, or delete the checkpoints first.";
        if (vm.ReplicationState != ReplicationState.Disabled)
            return "Hyper-V Replica is on for this VM. Remove replication first.";
        if (disks.Any(d => d.Format == VhdFormat.Vhds))
            return "A shared disk (VHD Set) is attached; shared disks stay where they are. Detach it first.";
        return null;
    }

    /// <summary>Why Hyper-V's live move cannot run on these facts, or null when it can.</summary>
    public static string? LiveProblem(VirtualMachine vm, IReadOnlyList<MoveDiskInfo> disks, string oldRoot, MoveEnvironment env)
    {
        System.ArgumentNullException.ThrowIfNull(vm);
        System.ArgumentNullException.ThrowIfNull(disks);
        System.ArgumentNullException.ThrowIfNull(env);
        // Only running, saved or off VMs can be live-moved; every other state is refused here.
        if (vm.State is not (VmState.Running or VmState.Saved or VmState.Off))
            return "The VM is " + vm.State.ToDisplayString().ToLowerInvariant() + ". Hyper-V moves a VM that is running, saved or off; resume or shut it down first.";
        if (vm.ReplicationState != ReplicationState.Disabled)
            return "Hyper-V Replica is on for this VM. Remove replication first.";
        if (disks.Any(d => d.Format == VhdFormat.Vhds))
            return "A shared disk (VHD Set) is attached; Hyper-V cannot move it. Detach it first.";
        // Paths are cleaned and compared case-insensitively, so differing spellings of one file
        // match.
        var otherDisks = new HashSet<string>(env.OtherVmDisks.Select(RenamePlanner.Clean), StringComparer.OrdinalIgnoreCase);
        var chain = new HashSet<string>(disks.Select(d => RenamePlanner.Clean(d.Path)), StringComparer.OrdinalIgnoreCase);
        foreach (var disk in disks)
        {
            var path = RenamePlanner.Clean(disk.Path);
            if (otherDisks.Contains(path))
                return Path.GetFileName(path) + " is attached to another VM as well. A disk two VMs use cannot move with one of them.";
            // A disk outside the VM's folders, and not part of its checkpoint chain either, is a
            // parent somebody else may chain off (a shared template). Moving it would strand the
            // others.
            if (!disk.Attached && oldRoot.Length > 0 && !RenamePlanner.IsUnder(path, oldRoot)
                && !disks.Any(c => c.Attached && string.Equals(Path.GetDirectoryName(RenamePlanner.Clean(c.Path)), Path.GetDirectoryName(path), StringComparison.OrdinalIgnoreCase)))
                return "Its disk depends on " + path + ", a parent disk outside the VM's folders that other VMs may share (a template). Merge the disk first, or move the parent by hand.";
            // An unreadable parent would quietly drop out of the move-set, and every operation
            // refuses unknown disks: the move could never succeed. Stop at the planner instead.
            if (disk.ParentPath is { } parent && !chain.Contains(RenamePlanner.Clean(parent)))
                return $"The parent of {Path.GetFileName(path)} ({parent}) could not be read, so the chain cannot be moved safely.";
        }
        return null;
    }

    /// <summary>
    /// Where each disk lands: its file name under <c>Virtual Hard Disks</c> in the new folder,
    /// with <c>-2</c>, <c>-3</c> appended to names that would collide, in the order given.
    /// </summary>
    public static List<MoveFile> PlanFiles(IReadOnlyList<MoveDiskInfo> disks, string newRoot)
    {
        System.ArgumentNullException.ThrowIfNull(disks);
        var folder = Path.Combine(newRoot, "Virtual Hard Disks");
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var files = new List<MoveFile>();
        foreach (var disk in disks)
        {
            var name = Path.GetFileName(RenamePlanner.Clean(disk.Path));
            var stem = Path.GetFileNameWithoutExtension(name);
            var extension = Path.GetExtension(name);
            int n = 2;
            // Names collide case-insensitively, and the counter restarts at 2 for each disk. For
            // example, two "disk.vhdx" become "disk.vhdx" and "disk-2.vhdx". A third disk already
            // named "disk-2.vhdx" then moves on to "disk-3.vhdx".
            while (!used.Add(name))
            {
                name = $"{stem}-{n}{extension}";
                n++;
            }
            files.Add(new MoveFile(
                disk.Path,
                Path.Combine(folder, name),
                disk.Bytes ?? 0,
                disk.Type == VhdType.Differencing));
        }
        return files;
    }

    /// <summary>
    /// Where <paramref name="path"/> lands once the VM's folder becomes <paramref name="newRoot"/>:
    /// a path below the VM's folder keeps its place relative to it; any other path, or the VM's
    /// folder itself, becomes <paramref name="newRoot"/>.
    /// </summary>
    public static string Rebase(string path, string oldRoot, string newRoot)
    {
        path = RenamePlanner.Clean(path);
        oldRoot = RenamePlanner.Clean(oldRoot);
        // A snapshot or paging path outside the VM's folder, or equal to it, is collected into
        // newRoot itself. An empty path also yields newRoot.
        if (path.Length == 0 || oldRoot.Length == 0 || string.Equals(path, oldRoot, StringComparison.OrdinalIgnoreCase)
            || !RenamePlanner.IsUnder(path, oldRoot))
            return newRoot;
        // Drops the old root and the separator after it. For example, with oldRoot D:\VMs\A and
        // newRoot E:\Hyper-V\A, D:\VMs\A\Snapshots becomes E:\Hyper-V\A\Snapshots.
        return Path.Combine(newRoot, path[(oldRoot.Length + 1)..]);
    }

    /// <summary>
    /// A blank name becomes "VM", and characters not allowed in file names become '_'.
    /// </summary>
    private static string SafeName(string name)
        => new(string.IsNullOrWhiteSpace(name) ? "VM" : name.Trim()
            .Select(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 ? '_' : c).ToArray());
}
