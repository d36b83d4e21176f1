namespace Privilix.HyperV.Wmi;

/// <summary>The JobState values of an Msvm_ConcreteJob that <see cref="VmImporter.WaitForJob"/> tells apart.</summary>
internal static class MsvmConcreteJob
{
    public const ushort New = 2;
    public const ushort Starting = 3;
    public const ushort Running = 4;
    public const ushort Suspended = 5;
    public const ushort ShuttingDown = 6;
    public const ushort Completed = 7;
    public const ushort Terminated = 8;
    public const ushort Killed = 9;
    public const ushort Exception = 10;
}
