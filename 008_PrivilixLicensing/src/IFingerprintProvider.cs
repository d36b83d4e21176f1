namespace Privilix.Licensing;

/// <summary>Collects the identifiers that make up this machine's fingerprint.</summary>
public interface IFingerprintProvider
{
    /// <summary>
    /// Called for the licence fingerprint; implementations return an empty piece rather than
    /// throwing when an identifier cannot be read.
    /// </summary>
    DeviceFingerprint Collect();
}
