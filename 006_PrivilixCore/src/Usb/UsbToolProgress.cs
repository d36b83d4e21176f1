namespace Privilix.Core.Usb;

/// <summary>One step of a long disk operation.</summary>
public sealed record UsbToolProgress(
    UsbToolStage Stage,
    double Fraction,
    long BytesDone,
    long BytesTotal,
    double BytesPerSecond,
    string Message,
    int Pass = 0,
    int PassCount = 0,
    TimeSpan? Remaining = null);
