using Privilix.Core.Packaging;

namespace Privilix.Core.Usb;

/// <summary>What a device reports about itself beyond its partition map.</summary>
public sealed record UsbDeviceReport
{
    /// <summary>
    /// The drive this report was built for; it must be set at construction.
    /// </summary>
    public required UsbDrive Drive { get; init; }

    /// <summary>Physical disk number, -1 when the drive has none.</summary>
    public int DiskNumber { get; init; } = -1;

    /// <summary>Whole-device size in bytes; 0 when unknown.</summary>
    public long DiskBytes { get; init; }

    /// <summary>Logical sector size, typically 512.</summary>
    public int LogicalSectorBytes { get; init; } = 512;

    /// <summary>Physical sector size, typically 512 or 4096.</summary>
    public int PhysicalSectorBytes { get; init; } = 512;

    public string Model { get; init; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public string Firmware { get; set; } = string.Empty;

    /// <summary>SSD, HDD, SD card, USB flash, or Unknown.</summary>
    public string MediaType { get; set; } = "Unknown";

    /// <summary>
    /// Null when the partition scheme was not read.
    /// </summary>
    public PartitionScheme? Scheme { get; set; }
    public int PartitionCount { get; set; }

    /// <summary>Whether the device accepts TRIM.</summary>
    public bool SupportsTrim { get; set; }

    /// <summary>
    /// Null when the device gives no temperature.
    /// </summary>
    public int? TemperatureC { get; set; }

    /// <summary>Wear consumed, 0 to 100; null when the device does not report it.</summary>
    public int? WearPercent { get; set; }

    /// <summary>
    /// These counters are null when not reported, which differs from a reported zero.
    /// </summary>
    public long? PowerOnHours { get; set; }
    public long? ReadErrors { get; set; }
    public long? WriteErrors { get; set; }

    /// <summary>Provider's healthy/predict-failure/unhealthy reading.</summary>
    public string HealthStatus { get; set; } = "Not reported";

    /// <summary>Reasons a format or clone should stop.</summary>
    public IReadOnlyList<string> Notes { get; set; } = [];
}
