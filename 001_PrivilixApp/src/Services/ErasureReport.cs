using System.Security.Cryptography;
using System.Text;
using Privilix.Core.Deletion;
using Privilix.Core.Utilities;

namespace Privilix.App.Services;

/// <summary>
/// The record a finished deletion leaves in <see cref="JobService.ReportFolder"/>: the VM, the
/// method, every file and how its deletion ended, sealed with the SHA-256 of the text above the
/// seal, so a later edit shows.
/// </summary>
public static class ErasureReport
{
    /// <summary>For example "erasure-web01-20260301-142233.txt"; characters a file name cannot hold become '_'.</summary>
    public static string FileName(DeleteResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var invalid = Path.GetInvalidFileNameChars();
        var name = string.Concat(result.VmName.Select(c => invalid.Contains(c) ? '_' : c));
        return $"erasure-{name}-{result.FinishedAt.LocalDateTime:yyyyMMdd-HHmmss}.txt";
    }

    public static string Build(DeleteResult result, string machine, string user)
    {
        ArgumentNullException.ThrowIfNull(result);
        var text = new StringBuilder();
        text.AppendLine("Erasure report");
        text.AppendLine($"VM:        {result.VmName} ({result.VmId})");
        text.AppendLine($"Host:      {machine}");
        text.AppendLine($"User:      {user}");
        text.AppendLine($"Method:    {DeletePlanner.ShortName(result.Method)} · {DeletePlanner.Standard(result.Method)}");
        if (result.Passes.Count > 0)
            text.AppendLine($"Passes:    {string.Join(", ", result.Passes.Select(DeletePlanner.PatternName))}" +
                            (result.Verified ? " · last pass read back and verified" : string.Empty));
        text.AppendLine($"Started:   {result.StartedAt:u}");
        text.AppendLine($"Finished:  {result.FinishedAt:u} ({ByteFormatter.FormatDuration(result.Elapsed)})");
        text.AppendLine($"Removed:   {result.RemovedCount} file(s), {ByteFormatter.Format(result.RemovedBytes)}; " +
                        $"{ByteFormatter.Format(result.BytesWritten)} overwritten, {result.Retries} retries");
        text.AppendLine();
        text.AppendLine("Files");
        foreach (var file in result.Files)
            text.AppendLine($"  {file.Action,-8} {file.Passes} pass(es){(file.Verified ? ", verified" : string.Empty)} · " +
                            $"{ByteFormatter.Format(file.Bytes)} · {file.Path} · {file.Outcome}");
        foreach (var folder in result.RemovedFolders)
            text.AppendLine($"  Folder removed · {folder}");
        foreach (var warning in result.Warnings)
            text.AppendLine($"  Warning: {warning}");
        text.AppendLine();

        var body = text.ToString();
        var seal = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(body)));
        return body + "SHA-256 of the text above: " + seal + Environment.NewLine;
    }
}
