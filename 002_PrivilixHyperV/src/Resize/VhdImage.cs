using System.Globalization;
using System.Management;
using System.Xml.Linq;
using Privilix.Core.Models;
using Privilix.HyperV.Vhd;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging.Abstractions;

namespace Privilix.HyperV.Resize;

/// <summary>
/// Reads and resizes one VHD/VHDX file through Hyper-V's image management service
/// (<c>Msvm_ImageManagementService</c>): its settings and state, and ResizeVirtualHardDisk.
/// </summary>
internal sealed class VhdImage(ManagementScope scope)
{
    private readonly VmImporter _wmi = new(scope, NullLogger.Instance);

    /// <summary>What Hyper-V reports about the file at <paramref name="path"/>.</summary>
    public VhdFacts Read(string path)
    {
        using var service = Service();
        var settings = Embedded(service, "GetVirtualHardDiskSettingData", path, "SettingData");
        var state = Embedded(service, "GetVirtualHardDiskState", path, "State");

        // Format: 2 VHD, 3 VHDX, 4 VHDSet. Type: 2 fixed, 3 dynamic, 4 differencing.
        var format = Number(settings, "Format") switch { 2 => VhdFormat.Vhd, 3 => VhdFormat.Vhdx, 4 => VhdFormat.Vhds, _ => VirtualHardDisk.FormatFromPath(path) };
        var type = Number(settings, "Type") switch { 2 => VhdType.Fixed, 3 => VhdType.Dynamic, 4 => VhdType.Differencing, _ => VhdType.Unknown };
        var parent = Text(settings, "ParentPath");
        return new VhdFacts(
            format,
            type,
            Number(settings, "MaxInternalSize"),
            Number(state, "FileSize"),
            Number(state, "MinInternalSize"),
            string.Equals(Text(state, "InUse"), "true", StringComparison.OrdinalIgnoreCase),
            (int)Number(settings, "LogicalSectorSize"),
            string.IsNullOrWhiteSpace(parent) ? null : parent);
    }

    /// <summary>Sets the virtual size of the disk, waiting for the Hyper-V job and reporting its percentage.</summary>
    public void Resize(string path, long bytes, IProgress<int>? progress)
    {
        using var service = Service();
        using var parameters = service.GetMethodParameters("ResizeVirtualHardDisk");
        parameters["Path"] = path;
        parameters["MaxInternalSize"] = (ulong)bytes;
        using var result = service.InvokeMethod("ResizeVirtualHardDisk", parameters, null);
        _wmi.WaitForJob(result, "Resize virtual disk", CancellationToken.None, progress);
    }

    private ManagementObject Service() =>
        _wmi.QueryFirst("SELECT * FROM Msvm_ImageManagementService")
        ?? throw new InvalidOperationException("Msvm_ImageManagementService is not available.");

    /// <summary>Calls a method that returns an embedded instance, as its CIM-DTD 2.0 text parsed into PROPERTY elements.</summary>
    private XElement[] Embedded(ManagementObject service, string method, string path, string output)
    {
        using var parameters = service.GetMethodParameters(method);
        parameters["Path"] = path;
        using var result = service.InvokeMethod(method, parameters, null);
        _wmi.WaitForJob(result, method, CancellationToken.None);
        var text = result?[output] as string;
        if (string.IsNullOrEmpty(text))
        {
            throw new InvalidOperationException($"Hyper-V returned no {output} for {path}.");
        }

        return XDocument.Parse(text).Descendants("PROPERTY").ToArray();
    }

    private static string Text(XElement[] properties, string name) =>
        properties.FirstOrDefault(p => (string?)p.Attribute("NAME") == name)?.Element("VALUE")?.Value ?? string.Empty;

    private static long Number(XElement[] properties, string name) =>
        long.TryParse(Text(properties, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
}
