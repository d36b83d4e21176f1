namespace Privilix.Licensing;

/// <summary>
/// In-memory store for tests.
/// Not persisted; two instances share nothing.
/// </summary>
public sealed class MemoryStore : ISecureStore
{
    /// <summary>
    /// Seeded like a first DpapiStore load, so Load never returns null, even before any Save.
    /// </summary>
    private LicenseRecord _record = new() { InstallId = DpapiStore.NewInstallId(), LastSeen = DateTimeOffset.UtcNow };

    /// <summary>Returns a copy of the held record.</summary>
    public LicenseRecord? Load() => _record with { };

    /// <summary>Stores a copy of <paramref name="record"/> in memory.</summary>
    public void Save(LicenseRecord record) => _record = record with { };
}
