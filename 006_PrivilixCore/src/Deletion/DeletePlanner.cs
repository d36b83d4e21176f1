using Privilix.Core.Models;
using Privilix.Core.Renaming;

namespace Privilix.Core.Deletion;

/// <summary>
/// The decisions behind a deletion, free of any call to Hyper-V or the file system: the caller
/// lists the files, their sizes and which of them other machines use.
/// </summary>
public static partial class DeletePlanner
{
    /// <summary>A file the machine owns, as the caller found it.</summary>
    public sealed record Candidate(string Path, DeletionFileKind Kind);

    /// <summary>The key under which paths are compared (with a case-insensitive comparer).</summary>
    public static string Normalize(string? path) => RenamePlanner.Clean(path);

    public static string ShortName(DeleteMethod method) => method switch
    {
        DeleteMethod.RemoveFromHyperV => "Remove from Hyper-V",
        DeleteMethod.DeleteFiles => "Delete VM and files",
        DeleteMethod.SecureErase => "Secure erase",
        DeleteMethod.SecureErase3Pass => "Secure erase, 3 passes",
        _ => method.ToString(),
    };

    /// <summary>What the method does to the data, in the terms of the usual standards.</summary>
    public static string Standard(DeleteMethod method) => method switch
    {
        DeleteMethod.RemoveFromHyperV => "Unregistered only; every file stays",
        DeleteMethod.DeleteFiles => "Files deleted, not overwritten",
        DeleteMethod.SecureErase => "NIST SP 800-88 Clear: one random pass",
        DeleteMethod.SecureErase3Pass => "DoD 5220.22-M: zeros, ones, random",
        _ => string.Empty,
    };

    /// <summary>The overwrite passes of a method, in order; empty when nothing is overwritten.</summary>
    public static IReadOnlyList<ErasePattern> PassesFor(DeleteMethod method) => method switch
    {
        DeleteMethod.SecureErase => [ErasePattern.Random],
        DeleteMethod.SecureErase3Pass => [ErasePattern.Zeros, ErasePattern.Ones, ErasePattern.Random],
        _ => [],
    };

    /// <summary>
    /// The plan for deleting <paramref name="vm"/>. A file another machine uses
    /// (<paramref name="busy"/>, keyed by <see cref="Normalize"/>) is kept; a file whose size
    /// <paramref name="sizeOf"/> cannot tell is missing. Only an Off or Saved machine can be deleted.
    /// </summary>
    public static DeletePlan Build(
        VirtualMachine vm,
        DeleteRequest request,
        IEnumerable<Candidate> candidates,
        IReadOnlyDictionary<string, string> busy,
        Func<string, long?> sizeOf,
        IEnumerable<string>? mediaWarnings = null,
        string? busyReason = null)
    {
        ArgumentNullException.ThrowIfNull(vm);
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(candidates);
        ArgumentNullException.ThrowIfNull(busy);
        ArgumentNullException.ThrowIfNull(sizeOf);

        var blockers = new List<string>();
        var warnings = new List<string>();
        if (!string.IsNullOrWhiteSpace(busyReason))
            blockers.Add(busyReason);
        if (vm.State is not (VmState.Off or VmState.Saved))
            blockers.Add($"{vm.Name} is {vm.State.ToDisplayString().ToLowerInvariant()}. Turn it off first.");

        var passes = PassesFor(request.Method);
        var removesFiles = request.Method != DeleteMethod.RemoveFromHyperV;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var files = new List<DeletionFile>();
        foreach (var candidate in candidates)
        {
            var key = Normalize(candidate.Path);
            if (key.Length == 0 || !seen.Add(key))
                continue;
            var size = sizeOf(candidate.Path);
            var (action, note) =
                size is null ? (DeletionAction.Missing, "Not found on disk.")
                : busy.TryGetValue(key, out var other) ? (DeletionAction.Keep, $"Kept: {other} uses it too.")
                : !removesFiles ? (DeletionAction.Keep, "Kept: the VM is only removed from Hyper-V.")
                : passes.Count > 0 ? (DeletionAction.Erase, (string?)null)
                : (DeletionAction.Delete, (string?)null);
            files.Add(new DeletionFile { Path = candidate.Path, Bytes = size ?? 0, Kind = candidate.Kind, Action = action, Note = note });
            if (action is DeletionAction.Erase or DeletionAction.Delete && candidate.Kind == DeletionFileKind.ParentDisk)
                warnings.Add($"{Path.GetFileName(candidate.Path)} is the parent of a disk of {vm.Name} and no other VM uses it, so it is removed too.");
        }

        if (files.Any(f => f.Action == DeletionAction.Keep && busy.ContainsKey(Normalize(f.Path))))
            warnings.Add("Some disks are shared with other VMs and are kept.");
        if (passes.Count > 0 && mediaWarnings is not null)
            warnings.AddRange(mediaWarnings);

        // The folders the removed files leave behind, deepest first, then the VM's own folder.
        var folders = new List<string>();
        if (removesFiles)
        {
            var root = Normalize(vm.ConfigurationLocation);
            folders.AddRange(files.Where(f => f.IsRemoved)
                .Select(f => Normalize(Path.GetDirectoryName(f.Path)))
                .Where(d => d.Length > 0 && (root.Length == 0 || RenamePlanner.IsUnder(d, root)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(d => d.Length));
            if (root.Length > 0)
                folders.Add(root);
        }

        return new DeletePlan
        {
            Request = request,
            VmName = vm.Name,
            State = vm.State,
            ConfigurationLocation = vm.ConfigurationLocation,
            CheckpointCount = vm.CheckpointCount,
            Files = files,
            Folders = folders,
            Passes = passes,
            Blockers = blockers,
            Warnings = warnings,
        };
    }
}
