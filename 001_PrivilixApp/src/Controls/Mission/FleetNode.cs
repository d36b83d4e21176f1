/*
 * Immutable value holding a name, kind, CPU percent and memory bytes.
 */
namespace Privilix.App.Controls.Mission;

public readonly record struct FleetNode(string Name, int Kind, double CpuPercent, long MemoryBytes);
