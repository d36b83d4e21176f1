using System.IO;

namespace Privilix.CopyEngine.Erase;

/// <summary>Thrown when a post-erase verification read does not match the expected pattern.</summary>
public sealed class EraseVerificationException : IOException
{
    /// <summary>Creates an exception for a verification mismatch.</summary>
    /// <param name="message">Human-readable description of the mismatch.</param>
    public EraseVerificationException(string message)
        : base(message)
    {
    }
}
