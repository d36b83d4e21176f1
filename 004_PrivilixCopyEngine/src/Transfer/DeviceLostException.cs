namespace Privilix.CopyEngine;

/// <summary>The target drive went away or stopped responding during an operation.</summary>
public sealed class DeviceLostException : IOException
{
    /// <summary>
    /// Derives from IOException, so catch filters written for IOException also see it; the copier
    /// catches it before any general handler.
    /// </summary>
    public DeviceLostException(string message, Exception? inner = null) : base(message, inner)
    {
    }
}
