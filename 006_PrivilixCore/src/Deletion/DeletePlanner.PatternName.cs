namespace Privilix.Core.Deletion;

public static partial class DeletePlanner
{
    /// <summary>The name an erase pass is shown under.</summary>
    public static string PatternName(ErasePattern pattern) => pattern switch
    {
        ErasePattern.Zeros => "zeros (0x00)",
        ErasePattern.Ones => "ones (0xFF)",
        _ => "random data",
    };
}
