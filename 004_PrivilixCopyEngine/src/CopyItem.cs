namespace Privilix.CopyEngine;

/// <summary>One file copy specification: copy <paramref name="Source"/> to <paramref name="Destination"/>.</summary>
public sealed record CopyItem(string Source, string Destination);
