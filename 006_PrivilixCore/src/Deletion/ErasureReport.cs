/*
 * Turns a finished DeleteResult into a plain-text erasure record and a file name for it. FileName
 * combines the machine's name, passed through PackagePlanner.SafeName, with the UTC finish time.
 * Build writes fixed header lines: machine, host and operator, the method with its standard text
 * from DeletePlanner, the passes, the verification and byte counts, and the start and finish
 * times. It then writes one line per file, and adds the folder and warning sections only when they
 * have entries.
 */
using System.Globalization;
using System.Text;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;

namespace Privilix.Core.Deletion;

/// <summary>The plain-text record of a finished deletion, kept as evidence of what was erased.</summary>
public static class ErasureReport
{
    public static string FileName(DeleteResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        // The time comes from UtcDateTime, so the name does not depend on the offset FinishedAt
        // carries. For example, a machine named a:b becomes erasure-a_b-yyyyMMdd-HHmmss.txt,
        // because SafeName turns the colon into an underscore.
        return $"erasure-{PackagePlanner.SafeName(result.VmName)}-{result.FinishedAt.UtcDateTime:yyyyMMdd-HHmmss}.txt";
    }

    public static string Build(DeleteResult result, string machine, string user)
    {
        ArgumentNullException.ThrowIfNull(result);
        // Every AppendLine that formats a value passes the invariant culture, so numbers and times
        // read the same whatever the host's culture.
        var c = CultureInfo.InvariantCulture;
        var b = new StringBuilder();
        b.AppendLine("ERASURE REPORT");
        b.AppendLine(c, $"Virtual machine: {result.VmName} ({result.VmId})");
        b.AppendLine(c, $"Host: {machine}    Operator: {user}");
        b.AppendLine(c, $"Method: {DeletePlanner.ShortName(result.Method)} ({DeletePlanner.Standard(result.Method)})");
        // An empty pass list prints "none" rather than an empty line.
        b.AppendLine(c, $"Passes: {(result.Passes.Count == 0 ? "none" : string.Join(", ", result.Passes.Select(DeletePlanner.PatternName)))}");
        b.AppendLine(c, $"Verified: {(result.Verified ? "yes" : "no")}    Written: {result.BytesWritten.Format()}    Read back: {result.BytesVerified.Format()}    Retries: {result.Retries}");
        // Unlike the file name, these times keep their own offset, which zzz prints.
        b.AppendLine(c, $"Started: {result.StartedAt:yyyy-MM-dd HH:mm:ss zzz}    Finished: {result.FinishedAt:yyyy-MM-dd HH:mm:ss zzz}");
        b.AppendLine();
        b.AppendLine("Files:");
        foreach (var f in result.Files)
            b.AppendLine(c, $"  {f.Path}  {f.Bytes.Format()}  {f.Kind}  {f.Outcome}");
        // The folder and warning headings are left out when their lists are empty, so the report
        // never shows a heading with nothing under it.
        if (result.RemovedFolders.Count > 0)
        {
            b.AppendLine("Folders removed:");
            foreach (var folder in result.RemovedFolders)
                b.AppendLine(c, $"  {folder}");
        }
        if (result.Warnings.Count > 0)
        {
            b.AppendLine("Warnings:");
            foreach (var warning in result.Warnings)
                b.AppendLine(c, $"  {warning}");
        }
        return b.ToString();
    }
}
