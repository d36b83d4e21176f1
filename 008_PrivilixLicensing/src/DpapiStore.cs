using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;

namespace Privilix.Licensing;

/// <summary>
/// Persists the <see cref="LicenseRecord"/> encrypted with Windows DPAPI
/// (<see cref="DataProtectionScope.LocalMachine"/> — one machine, regardless of
/// service user or the updater's elevation). The file in
/// <c>%ProgramData%\Privilix</c> is the primary copy; a registry blob under
/// HKLM is the independent mirror. Used by both the service and the test/admin
/// UI, which is why the scope is LocalMachine rather than CurrentUser.
/// </summary>
/// <remarks>
/// DPAPI alone does not protect against an administrator.
/// </remarks>
public sealed class DpapiStore : ISecureStore
{
    // Machine scope deliberately gives up "applications on the same user profile
    // cannot read it": the service runs as LocalSystem while the test/admin
    // UI runs inside a human's session, two different "current users", and the
    // files they wrote would be undecryptable in crossed directions.
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Privilix.Licensing.v1");
    private const string RegistryPath = @"SOFTWARE\Privilix\Licensing";
    private readonly string _path;

    /// <param name="folder">
    /// State folder; default is the common-data folder so the service and
    /// other accounts on the machine see the same state.
    /// </param>
    public DpapiStore(string? folder = null)
    {
        var path = folder ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privilix");
        Directory.CreateDirectory(path);
        _path = Path.Combine(path, "license.dat");
    }

    /// <summary>Reads the state; when neither copy exists (first run / fresh install) a new record with a fresh install id is returned.</summary>
    public LicenseRecord? Load()
    {
        var fromFile = ReadFile();
        var fromRegistry = ReadRegistry();
        // The file copy wins whenever it decodes. The two copies are never compared, so a registry
        // blob that differs from the file is ignored and is not rewritten here.
        var record = fromFile ?? fromRegistry;
        if (record is null)
        {
            // This fresh record is not persisted. Until a caller saves it, each Load with nothing
            // stored returns a different install id.
            return new LicenseRecord { InstallId = NewInstallId(), LastSeen = DateTimeOffset.UtcNow };
        }
        // Self-heal: whichever copy survived an interruption or deletion is
        // written back to the other one.
        if (fromFile is null || fromRegistry is null)
        {
            // Save rewrites both copies from the survivor. An undecryptable or malformed copy
            // reads as null, so it gets overwritten too.
            Save(record);
        }
        return record;
    }

    /// <summary>Encrypts and writes to both copies, then opens the file to
    /// Users — see <see cref="ShareWithUsers"/>.</summary>
    public void Save(LicenseRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        var plain = JsonSerializer.SerializeToUtf8Bytes(record);
        var blob = ProtectedData.Protect(plain, Entropy, DataProtectionScope.LocalMachine);
        // The file is written before the registry. If this write throws, the exception propagates
        // and the registry keeps its previous blob.
        File.WriteAllBytes(_path, blob);
        ShareWithUsers();
        try
        {
            using var key = Registry.LocalMachine.CreateSubKey(RegistryPath);
            key.SetValue("State", blob, RegistryValueKind.Binary);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or System.Security.SecurityException)
        {
            // Registry is a mirror; the file copy is authoritative.
        }
    }

    /// <summary>
    /// Gives BUILTIN\Users Modify on the file so the unelevated test/admin UI
    /// can also write it. The well-known SID is used so the ACL is
    /// locale-independent. Best effort: failures to change the ACL are ignored.
    /// </summary>
    private void ShareWithUsers()
    {
        try
        {
            var info = new FileInfo(_path);
            var acl = info.GetAccessControl();
            var rule = new System.Security.AccessControl.FileSystemAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null),
                System.Security.AccessControl.FileSystemRights.Modify,
                System.Security.AccessControl.AccessControlType.Allow);
            // Modify is merged into the ACL, and SetAccessControl is called only when the ACL
            // actually changed.
            acl.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, rule, out var modified);
            if (modified)
            {
                info.SetAccessControl(acl);
            }
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or InvalidOperationException or System.Security.SecurityException)
        {
            // Sharing is convenience, not integrity.
        }
    }

    /// <summary>Generates a cryptographically random 128-bit install identifier.</summary>
    public static string NewInstallId()
    {
        Span<byte> bytes = stackalloc byte[16];
        RandomNumberGenerator.Fill(bytes);
        // 16 random bytes become 32 lowercase hex characters.
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    private LicenseRecord? ReadFile()
    {
        try
        {
            return File.Exists(_path) ? Decode(File.ReadAllBytes(_path)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or JsonException)
        {
            // A tampered, foreign or unreadable copy counts as absent, so Load falls back to the
            // other copy.
            return null;
        }
    }

    private static LicenseRecord? ReadRegistry()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(RegistryPath);
            // A value of any other registry kind is treated as absent rather than as an error.
            if (key?.GetValue("State") is byte[] blob)
            {
                return Decode(blob);
            }
            return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException or CryptographicException or JsonException)
        {
            return null;
        }
    }

    private static LicenseRecord? Decode(byte[] blob)
    {
        // Entropy and scope must match Protect. Changing the entropy string makes every stored
        // copy undecryptable, and Load then issues a new install id.
        var plain = ProtectedData.Unprotect(blob, Entropy, DataProtectionScope.LocalMachine);
        // A stored JSON null deserializes to null and is handled like a missing copy.
        return JsonSerializer.Deserialize<LicenseRecord>(plain);
    }
}
