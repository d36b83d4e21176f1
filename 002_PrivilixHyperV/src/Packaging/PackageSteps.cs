/*
 * Builds the pieces of a Hyper-V VM package and turns copy-engine progress into job progress. Step
 * makes fixed progress records for single phases, while the two Map overloads rescale zip or
 * transfer progress into a caller-chosen slice of the overall job fraction. Manifest captures VM
 * properties and the file list. Serialize and Deserialize round-trip that manifest as indented
 * JSON with enum names. Readme and ImportScript produce the UTF-8 text files stored beside it, and
 * both refer to the manifest by a literal file name rather than through ManifestName.
 */
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.CopyEngine.Transfer;
using Privilix.CopyEngine.Zip;

namespace Privilix.HyperV.Packaging;

internal static class PackageSteps
{
    public const string ManifestName = VmPackageManifest.FileName;
    public const string ReadmeName = "README.txt";
    public const string ImportScriptName = "Import-VM.ps1";

    /// <summary>
    /// JsonStringEnumConverter writes enums as their names, so Deserialize must use these same
    /// options to read them back; sharing one instance keeps both directions in step.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// State follows from phase: Preparing reports Queued, Failed and Compensating both report
    /// Failed, and any phase not listed falls to Running. BytesDone equals total only for Completed
    /// and is zero otherwise, so total matters mostly for the final step.
    /// </summary>
    public static JobProgress Step(Guid jobId, JobPhase phase, double overall, string message, long total = 0) => new()
    {
        JobId = jobId,
        State = phase switch
        {
            JobPhase.Preparing => JobState.Queued, JobPhase.Verifying => JobState.Verifying,
            JobPhase.Failed or JobPhase.Compensating => JobState.Failed, JobPhase.Completed => JobState.Completed,
            _ => JobState.Running,
        },
        Phase = phase,
        BytesTotal = total,
        BytesDone = phase == JobPhase.Completed ? total : 0,
        Message = message,
        OverallFraction = overall,
    };

    /// <summary>
    /// OverallFraction maps the engine's fraction into the slice from..to; for example from 0.2, to
    /// 0.9 and p.OverallFraction 0.5 give 0.2 + 0.7 × 0.5 = 0.55. The waiting stage sets
    /// WaitingForDevice and a message, and Message stays null otherwise.
    /// </summary>
    public static JobProgress Map(Guid jobId, ZipProgress p, JobPhase phase, double from, double to) => new()
    {
        JobId = jobId, State = phase == JobPhase.Verifying ? JobState.Verifying : JobState.Running, Phase = phase,
        BytesDone = p.BytesDone, BytesTotal = p.BytesTotal, FilesDone = p.EntryIndex, FilesTotal = p.EntryCount, CurrentFile = p.CurrentEntry,
        ThroughputBytesPerSecond = p.BytesPerSecond, InstantThroughputBytesPerSecond = p.InstantBytesPerSecond, EstimatedRemaining = p.Eta,
        Retries = p.Retries, Reconnects = p.Reconnects, WaitingForDevice = p.Stage == ZipStage.Waiting, Pacing = p.Condition == TargetCondition.Struggling,
        LatencyMs = p.LatencyMs, CompressedBytes = p.CompressedBytes, Message = p.Stage == ZipStage.Waiting ? "Waiting for the drive to come back" : null,
        OverallFraction = from + (to - from) * p.OverallFraction,
    };

    /// <summary>
    /// Phase is Verifying during the Verifying stage and also while waiting past the halfway point
    /// (fraction above 0.5), so a device wait late in the run is not shown as copying; State still
    /// reports Running in that waiting case.
    /// </summary>
    public static JobProgress Map(Guid jobId, TransferProgress p, double from, double to) => new()
    {
        JobId = jobId, State = p.Stage == TransferStage.Verifying ? JobState.Verifying : JobState.Running,
        Phase = p.Stage == TransferStage.Verifying || (p.Stage == TransferStage.Waiting && p.OverallFraction > 0.5) ? JobPhase.Verifying : JobPhase.Copying,
        BytesDone = p.BytesDone, BytesTotal = p.BytesTotal, FilesDone = p.FileIndex, FilesTotal = p.FileCount, CurrentFile = p.CurrentFile,
        ThroughputBytesPerSecond = p.BytesPerSecond, InstantThroughputBytesPerSecond = p.InstantBytesPerSecond, EstimatedRemaining = p.Eta,
        Retries = p.Retries, Reconnects = p.Reconnects, WaitingForDevice = p.Stage == TransferStage.Waiting, Pacing = p.Condition == TargetCondition.Struggling, LatencyMs = p.LatencyMs,
        Message = p.Stage == TransferStage.Waiting ? "Waiting for the drive to come back" : null,
        OverallFraction = from + (to - from) * p.OverallFraction,
    };

    /// <summary>
    /// Only Store and Smallest map directly; any other value, including an undefined enum value,
    /// falls back to Fast.
    /// </summary>
    public static ZipLevel ToZip(ArchiveLevel level) => level switch
    {
        ArchiveLevel.Store => ZipLevel.Store, ArchiveLevel.Smallest => ZipLevel.Smallest, _ => ZipLevel.Fast,
    };

    /// <summary>
    /// Keeps the informational version up to the first '+', so "1.4.2+abc123" becomes "1.4.2";
    /// without the attribute the result is "0". The value is recomputed on each access.
    /// </summary>
    public static string ToolVersion => typeof(PackageSteps).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
        .InformationalVersion.Split('+')[0] ?? "0";

    /// <summary>
    /// Created takes local time with its offset, and Host is the machine doing the packaging. The
    /// files sequence is enumerated once into a new collection here.
    /// </summary>
    public static VmPackageManifest Manifest(VirtualMachine vm, string kind, string configurationFile, IEnumerable<ManifestFile> files) => new()
    {
        ToolVersion = ToolVersion, Kind = kind, Created = DateTimeOffset.Now, Host = Environment.MachineName,
        VmId = vm.Id, VmName = vm.Name, Generation = (int)vm.Generation, ConfigurationVersion = vm.ConfigurationVersion,
        ProcessorCount = vm.ProcessorCount, MemoryStartupBytes = vm.MemoryStartupBytes, ConfigurationFile = configurationFile,
        Files = [.. files],
    };

    public static byte[] Serialize(VmPackageManifest manifest) => JsonSerializer.SerializeToUtf8Bytes(manifest, Json);

    /// <summary>
    /// A JSON null literal deserializes to null and becomes InvalidDataException; malformed JSON
    /// throws from the serializer instead.
    /// </summary>
    public static VmPackageManifest Deserialize(byte[] json) =>
        JsonSerializer.Deserialize<VmPackageManifest>(json, Json) ?? throw new InvalidDataException("The package manifest is empty.");

    /// <summary>
    /// Invariant culture keeps the date and the grouped N0 byte counts independent of the host
    /// locale; a length of 1048576 prints as 1,048,576. Kind must equal "archive" exactly, and any
    /// other value gets the folder wording and no extract step.
    /// </summary>
    public static byte[] Readme(VmPackageManifest m)
    {
        var invariant = System.Globalization.CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        sb.AppendLine(invariant, $"{m.VmName} — Hyper-V virtual machine package made by XeroGent {m.ToolVersion}");
        sb.AppendLine(invariant, $"Created {m.Created:yyyy-MM-dd HH:mm} on {m.Host}. Generation {m.Generation}, configuration version {m.ConfigurationVersion}.");
        sb.AppendLine();
        sb.AppendLine("To restore it:");
        sb.AppendLine("  1. With XeroGent: Virtual Machines > Restore…, then choose this " + (m.Kind == "archive" ? "archive." : "folder."));
        sb.AppendLine("  2. Without XeroGent: " + (m.Kind == "archive" ? "extract the archive, then " : string.Empty) +
                      "right-click Import-VM.ps1 > Run with PowerShell (as administrator) on any Hyper-V host.");
        sb.AppendLine("     It imports a copy with a new ID and asks Hyper-V to use the disks in this package.");
        sb.AppendLine();
        sb.AppendLine("Files (xxHash3-128 tree hashes in privilix-vm.json):");
        foreach (var f in m.Files) sb.AppendLine(invariant, $"  {f.Path}  ({f.Length:N0} bytes)");
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// ReplaceLineEndings("\n") gives the raw literal LF line breaks whatever the source file uses.
    /// The script imports the first .vmcx under 'Virtual Machines' as a copy with a new ID and
    /// defaults the destination to the host's VM path plus the VM name. For two specific report
    /// message IDs, it either points the disk at the same file name in this package's 'Virtual Hard
    /// Disks' folder or disconnects the network adapter.
    /// </summary>
    public static byte[] ImportScript() => Encoding.UTF8.GetBytes(
        """
        #Requires -RunAsAdministrator
        # Imports the VM in this XeroGent package as a copy with a new ID.
        param([string]$Destination)
        $ErrorActionPreference = 'Stop'
        $manifest = Get-Content -Raw (Join-Path $PSScriptRoot 'privilix-vm.json') | ConvertFrom-Json
        if (-not $Destination) { $Destination = Join-Path (Get-VMHost).VirtualMachinePath $manifest.VmName }
        $vmcx = Get-ChildItem -Path (Join-Path $PSScriptRoot 'Virtual Machines') -Filter *.vmcx | Select-Object -First 1
        Write-Host "Importing $($manifest.VmName) to $Destination ..."
        $report = Compare-VM -Path $vmcx.FullName -Copy -GenerateNewId -VirtualMachinePath $Destination -SnapshotFilePath $Destination -SmartPagingFilePath $Destination -VhdDestinationPath (Join-Path $Destination 'Virtual Hard Disks')
        foreach ($issue in $report.Incompatibilities) {
            switch ($issue.MessageId) {
                40010 { $issue.Source | Set-VMHardDiskDrive -Path (Join-Path (Join-Path $PSScriptRoot 'Virtual Hard Disks') (Split-Path $issue.Source.Path -Leaf)) }
                33012 { $issue.Source | Disconnect-VMNetworkAdapter }
            }
        }
        $vm = Import-VM -CompatibilityReport $report
        Write-Host "Imported $($vm.Name) ($($vm.Id)). Connect its network adapter in Hyper-V Manager if needed."
        """.ReplaceLineEndings("\n"));
}
