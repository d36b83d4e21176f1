namespace Privilix.Core.Usb;

/// <param name="Root">Volume root the probe is pointed at.</param>
/// <param name="Thorough">Whether a thorough probe is requested.</param>
public sealed record CapacityProbeRequest(string Root, bool Thorough);
