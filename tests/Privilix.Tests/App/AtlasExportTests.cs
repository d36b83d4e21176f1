/*
 * Exercises the System Atlas export. A baseline and a current snapshot differing in one added disk
 * and one changed MAC are rendered to an HTML report with their diff, then checked with
 * AtlasReport.Verify. The same snapshot is also written masked as JSON and read back through
 * AtlasStore.Load. Both paths must keep serial numbers and MAC values out of the output.
 */
using System.Text.Json;
using Privilix.Core.SystemAtlas;

namespace Privilix.Tests.App;

/// <summary>
/// The System Atlas export as the app's SystemAtlasViewModel.ExportAsync writes it: the HTML
/// report with the diff against the baseline, or the snapshot as JSON, serials masked.
/// </summary>
public sealed class AtlasExportTests
{
    private static readonly AtlasSnapshot Baseline = new()
    {
        TakenAt = DateTimeOffset.UtcNow.AddDays(-2),
        MachineName = "HOST",
        Disks = [new AtlasDisk { Number = 0, Model = "NVMe A", SerialNumber = "SN-0000-1234", SizeBytes = 1L << 40 }],
        Network = [new AtlasNetworkAdapter { Name = "Ethernet", MacAddress = "020000AABB01" }],
    };

    /// <summary>
    /// The with-expression copies Baseline and overrides three members. Disks gains disk 1, and the
    /// single adapter keeps its name but gets a new MAC, so the diff holds one addition and one
    /// change.
    /// </summary>
    private static readonly AtlasSnapshot Current = Baseline with
    {
        TakenAt = DateTimeOffset.UtcNow,
        Disks = [.. Baseline.Disks, new AtlasDisk { Number = 1, Model = "SATA B", SerialNumber = "SN-9999-5678", SizeBytes = 1L << 39 }],
        Network = [new AtlasNetworkAdapter { Name = "Ethernet", MacAddress = "020000AABB02" }],
    };

    [Fact]
    public void Html_export_holds_the_masked_snapshot_and_the_change_and_a_tampered_report_is_flagged()
    {
        var html = AtlasReport.Render(Current, AtlasDiff.Compare(Baseline, Current), Baseline.TakenAt, unmask: false);

        // Verify recovers the embedded snapshot and reports whether the HTML still matches what
        // Render produced.
        var (snapshot, authentic) = AtlasReport.Verify(html);
        Assert.True(authentic);
        Assert.Equal(2, snapshot!.Disks.Count);
        Assert.DoesNotContain("SN-9999-5678", html);
        // The MAC change is named, its old and new values are not.
        Assert.Contains("MAC address changed", html);
        Assert.DoesNotContain("AABB01", html);
        Assert.DoesNotContain("AABB02", html);
        Assert.Contains("SATA B", html);
        // Changing visible text after rendering must make Verify report the report as not
        // authentic.
        Assert.False(AtlasReport.Verify(html.Replace("SATA B", "SATA C")).Authentic);
    }

    [Fact]
    public void Json_export_reads_back_as_a_snapshot_with_serials_masked()
    {
        var path = Path.Combine(Path.GetTempPath(), $"privilix-atlas-{Guid.NewGuid():N}.json");
        try
        {
            // Masking is applied before serialisation, so the file on disk never holds the raw
            // serial.
            File.WriteAllText(path, JsonSerializer.Serialize(AtlasReport.Masked(Current), AtlasStore.Json));

            var read = AtlasStore.Load(path);
            Assert.NotNull(read);
            Assert.Equal("HOST", read.MachineName);
            // The masked value is compared through AtlasText.Mask itself, so the test does not
            // depend on the exact masking format.
            Assert.Equal(AtlasText.Mask("SN-9999-5678"), read.Disks[1].SerialNumber);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
