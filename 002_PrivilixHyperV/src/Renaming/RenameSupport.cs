using System.Text;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.Core.Renaming;

namespace Privilix.HyperV.Renaming;

/// <summary>
/// The parts every <see cref="IRenameService"/> shares: building the plan from the machine, its
/// disks and the other machines on the host; the undo script; and removing the emptied old folders.
/// </summary>
internal static class RenameSupport
{
    private static readonly char[] Separators = ['\\', '/'];

    /// <summary>
    /// Plans renaming the machine to <see cref="RenameRequest.NewName"/>: the display name and, when
    /// <see cref="RenameRequest.RenameFiles"/> is set, the folder named after the machine (with the
    /// checkpoint and smart-paging folders inside it) and every disk file whose name carries the old name.
    /// </summary>
    public static async Task<RenamePlan> BuildPlanAsync(IHyperVService hyperV, RenameRequest request, Func<string, bool> exists, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);
        var all = await hyperV.GetVirtualMachinesAsync(ct).ConfigureAwait(false);
        var vm = all.FirstOrDefault(v => v.Id == request.VmId) ?? throw new InvalidOperationException("The virtual machine no longer exists.");
        IReadOnlyList<VirtualHardDisk> disks = await hyperV.GetHardDisksAsync(vm.Id, ct).ConfigureAwait(false);
        if (disks.Count == 0) disks = vm.HardDrives;

        var newName = (request.NewName ?? string.Empty).Trim();
        var blockers = new List<string>();
        var warnings = new List<string>();
        var others = all.Where(v => v.Id != vm.Id).ToList();

        if (newName.Length == 0)
            blockers.Add("Type a new name.");
        else if (string.Equals(newName, vm.Name, StringComparison.Ordinal))
            blockers.Add($"Nothing would change: the machine is already called {vm.Name}.");
        if (others.Any(o => string.Equals(o.Name, newName, StringComparison.OrdinalIgnoreCase)))
            blockers.Add($"Another virtual machine is already called {newName}.");
        if (request.RenameFiles && newName.IndexOfAny(Path.GetInvalidFileNameChars().Concat(Separators).Concat([':', '*', '?', '"', '<', '>', '|']).ToArray()) >= 0)
            blockers.Add($"'{newName}' cannot be used as a folder or file name.");

        var oldRoot = RenamePlanner.Clean(vm.ConfigurationLocation);
        var oldSnapshots = RenamePlanner.Clean(vm.SnapshotFileLocation);
        var oldPaging = RenamePlanner.Clean(vm.SmartPagingFilePath);
        var newRoot = oldRoot;
        var items = new List<RenameItem>();
        var files = request.RenameFiles && newName.Length > 0 && blockers.Count == 0;

        if (files)
        {
            if (vm.State != VmState.Off)
                blockers.Add($"{vm.Name} is {vm.State.ToDisplayString().ToLowerInvariant()}; its files can only be renamed while it is off. Turn it off, or rename the display name only.");

            // Only a folder named after the machine, and holding no other machine, is renamed with it.
            if (oldRoot.Length > 0 && string.Equals(Leaf(oldRoot), vm.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (RenamePlanner.OwnsFolder(oldRoot, others.Select(o => o.ConfigurationLocation).ToList()))
                    newRoot = Join(Parent(oldRoot), newName);
                else
                    warnings.Add($"{oldRoot} also holds another virtual machine, so the folder keeps its name.");
            }
            else if (oldRoot.Length > 0)
            {
                warnings.Add($"The folder {oldRoot} is not named after the machine, so it keeps its name.");
            }

            if (!string.Equals(newRoot, oldRoot, StringComparison.OrdinalIgnoreCase) && exists(newRoot))
                blockers.Add($"{newRoot} already exists.");
        }

        string Rebase(string path) => files && oldRoot.Length > 0 && path.Length > 0 && RenamePlanner.IsUnder(path, oldRoot)
            ? newRoot + path[oldRoot.Length..]
            : path;

        var newSnapshots = Rebase(oldSnapshots);
        var newPaging = Rebase(oldPaging);
        if (files)
        {
            items.Add(new RenameItem(RenameItemKind.Folder, oldRoot, newRoot));
            if (oldSnapshots.Length > 0 && !string.Equals(oldSnapshots, oldRoot, StringComparison.OrdinalIgnoreCase))
                items.Add(new RenameItem(RenameItemKind.Checkpoints, oldSnapshots, newSnapshots));
            if (oldPaging.Length > 0 && !string.Equals(oldPaging, oldRoot, StringComparison.OrdinalIgnoreCase))
                items.Add(new RenameItem(RenameItemKind.SmartPaging, oldPaging, newPaging));
        }

        var otherDisks = new HashSet<string>(others.SelectMany(o => o.HardDrives).SelectMany(d => new[] { d.Path, d.ParentPath ?? string.Empty }).Where(p => p.Length > 0).Select(RenamePlanner.Clean), StringComparer.OrdinalIgnoreCase);
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var disk in disks)
        {
            var oldPath = RenamePlanner.Clean(disk.Path);
            if (oldPath.Length == 0) continue;
            var newPath = oldPath;
            if (files)
            {
                var fileName = Leaf(oldPath);
                if (request.DiskFileNames.TryGetValue(oldPath, out var typed) && !string.IsNullOrWhiteSpace(typed))
                    fileName = typed.Trim();
                else if (disk.Type == VhdType.Differencing || otherDisks.Contains(oldPath))
                    // A differencing disk is named by its parent's chain, and a shared disk belongs to more than this machine.
                    fileName = Leaf(oldPath);
                else
                    fileName = ReplaceName(fileName, vm.Name, newName);
                newPath = Join(Parent(Rebase(oldPath)), fileName);

                if (otherDisks.Contains(oldPath) && !string.Equals(newPath, oldPath, StringComparison.OrdinalIgnoreCase))
                    blockers.Add($"{Leaf(oldPath)} is also used by another virtual machine, so it cannot be moved.");
                if (!taken.Add(newPath))
                    blockers.Add($"Two disks would both be called {Leaf(newPath)}.");
                else if (!string.Equals(newPath, oldPath, StringComparison.OrdinalIgnoreCase) && exists(newPath))
                    blockers.Add($"{newPath} already exists.");
            }

            items.Add(new RenameItem(RenameItemKind.Disk, oldPath, newPath, disk.FileSizeBytes));
        }

        if (files && vm.CheckpointCount > 0)
            warnings.Add($"{vm.Name} has {vm.CheckpointCount} checkpoint(s); their differencing disks keep their names.");

        return new RenamePlan
        {
            Request = request,
            OldName = vm.Name,
            NewName = newName.Length > 0 ? newName : vm.Name,
            OldRoot = oldRoot,
            NewRoot = newRoot,
            OldSnapshotRoot = oldSnapshots,
            NewSnapshotRoot = newSnapshots,
            OldSmartPagingRoot = oldPaging,
            NewSmartPagingRoot = newPaging,
            Items = items,
            Blockers = blockers,
            Warnings = warnings,
        };
    }

    /// <summary>Whether a file or folder is at <paramref name="path"/> on this machine.</summary>
    public static bool RealExists(string path) => File.Exists(path) || Directory.Exists(path);

    /// <summary>
    /// Writes a PowerShell script that puts the name, the disks and the folders back, for the case
    /// where rolling back inside the job does not fully succeed. Returns its path.
    /// </summary>
    public static string WriteUndoScript(Guid vmId, RenamePlan plan)
    {
        static string Q(string s) => "'" + s.Replace("'", "''", StringComparison.Ordinal) + "'";
        var sb = new StringBuilder();
        sb.AppendLine("#Requires -RunAsAdministrator");
        sb.AppendLine($"# Undoes the rename of {plan.OldName} to {plan.NewName}, written {DateTimeOffset.Now:yyyy-MM-dd HH:mm}.");
        sb.AppendLine("$ErrorActionPreference = 'Continue'");
        sb.AppendLine($"$vm = Get-VM -Id {Q(vmId.ToString())}");
        if (plan.MovesConfiguration)
            sb.AppendLine($"Move-VMStorage -VM $vm -VirtualMachinePath {Q(plan.OldRoot)} -SnapshotFilePath {Q(WmiRenameService.Or(plan.OldSnapshotRoot, plan.OldRoot))} -SmartPagingFilePath {Q(WmiRenameService.Or(plan.OldSmartPagingRoot, plan.OldRoot))}");
        foreach (var disk in plan.Disks.Where(d => d.Changes))
        {
            sb.AppendLine($"if (Test-Path -LiteralPath {Q(disk.NewPath)}) {{ Move-Item -LiteralPath {Q(disk.NewPath)} -Destination {Q(disk.OldPath)} }}");
            sb.AppendLine($"Get-VMHardDiskDrive -VM $vm | Where-Object Path -eq {Q(disk.NewPath)} | Set-VMHardDiskDrive -Path {Q(disk.OldPath)}");
        }
        if (plan.RenamesDisplayName)
            sb.AppendLine($"Rename-VM -VM $vm -NewName {Q(plan.OldName)}");

        var folder = Path.Combine(Path.GetTempPath(), "Privilix", "Undo");
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"undo-rename-{vmId:N}-{DateTime.Now:yyyyMMdd-HHmmss}.ps1");
        File.WriteAllText(path, sb.ToString().ReplaceLineEndings("\r\n"), Encoding.UTF8);
        return path;
    }

    /// <summary>
    /// Removes every empty folder under <paramref name="root"/>, the root included, deepest first,
    /// and returns the files still there: they never belonged to the machine and are left in place.
    /// </summary>
    public static List<string> RemoveEmptyFolders(string root)
    {
        var left = new List<string>();
        if (!Directory.Exists(root)) return left;
        try
        {
            foreach (var folder in Directory.EnumerateDirectories(root, "*", SearchOption.AllDirectories).OrderByDescending(f => f.Length).Append(root))
            {
                if (!Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
            }
            if (Directory.Exists(root)) left.AddRange(Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            left.Add(root);
        }
        return left;
    }

    /// <summary>Replaces the old machine name in a file name, ignoring case; a name without it is kept.</summary>
    private static string ReplaceName(string fileName, string oldName, string newName) =>
        fileName.Contains(oldName, StringComparison.OrdinalIgnoreCase)
            ? fileName.Replace(oldName, newName, StringComparison.OrdinalIgnoreCase)
            : fileName;

    // Hyper-V paths use '\'; these split on either separator, so a plan reads the same on any host.
    private static string Leaf(string path) => path[(path.LastIndexOfAny(Separators) + 1)..];

    private static string Parent(string path) => path.LastIndexOfAny(Separators) is var i and > 0 ? path[..i] : string.Empty;

    private static string Join(string folder, string name)
    {
        if (folder.Length == 0) return name;
        var separator = folder.Contains('\\', StringComparison.Ordinal) ? '\\' : Path.DirectorySeparatorChar;
        return folder.TrimEnd(Separators) + separator + name;
    }
}
