/*
 * Records holding a benchmark root with a write flag, and a report's path and title.
 */
namespace Privilix.Core.Usb;

public sealed record BenchmarkRequest(string Root, bool IncludeWrites);

public sealed record UsbLabReport(string Path, string Title);
