/*
 * Checks an update package's Authenticode signature with WinVerifyTrust, then requires the signing
 * certificate to name the given publisher. Verify refuses at once off Windows. It calls the
 * private WinVerifyTrust wrapper, which builds the native file and trust structures in unmanaged
 * memory, runs a verify action and then a close action, and frees that memory. Only after a zero
 * status does Verify read the signer from the file and compare names, so every refusal comes back
 * as a reason string.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Privilix.Licensing;

/// <summary>
/// The second gate on an update package: its Authenticode signature must be valid (WinVerifyTrust)
/// and made by the required publisher. Off Windows nothing can vouch for it, so it is refused.
/// </summary>
public static class Authenticode
{
    private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    /// <summary>Checks the file's signature and signer; the reason says why it was refused.</summary>
    public static (bool Valid, string? Reason) Verify(string path, string publisher)
    {
        if (!OperatingSystem.IsWindows())
            return (false, "The package's code signature can only be checked on Windows.");
        // Any nonzero status is a refusal. The X8 format prints the status's 32 bits, so a
        // negative status also shows as eight hex digits.
        var status = WinVerifyTrust(path);
        if (status != 0)
            return (false, $"The package's code signature is not valid (0x{status:X8}).");
        try
        {
#pragma warning disable SYSLIB0057 // no loader reads the signer of a signed file
            // This line is reached only after WinVerifyTrust returned zero, so the certificate
            // read here belongs to a signature that has already validated.
            using var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
#pragma warning restore SYSLIB0057
            var signer = certificate.GetNameInfo(X509NameType.SimpleName, false);
            // The publisher may be given as the bare simple name or as the full subject, both
            // compared case-insensitively. For example, "Example Ltd" matches a subject of
            // "CN=Example Ltd, O=Example Ltd".
            return string.Equals(signer, publisher, StringComparison.OrdinalIgnoreCase)
                || string.Equals(certificate.Subject, publisher, StringComparison.OrdinalIgnoreCase)
                ? (true, null)
                : (false, $"The package is signed by {signer}, not by {publisher}.");
        }
        catch (System.Security.Cryptography.CryptographicException ex)
        {
            return (false, "The package's signer could not be read (" + ex.Message + ").");
        }
    }

    private static int WinVerifyTrust(string path)
    {
        var filePath = Marshal.StringToHGlobalUni(path);
        var fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<FileInfo>());
        try
        {
            // Size is filled in so the native side can tell which layout it was given. The last
            // argument is false because the block is freshly allocated and holds nothing to
            // release.
            Marshal.StructureToPtr(new FileInfo { Size = (uint)Marshal.SizeOf<FileInfo>(), FilePath = filePath }, fileInfo, false);
            var data = new TrustData
            {
                Size = (uint)Marshal.SizeOf<TrustData>(),
                UiChoice = 2,            // WTD_UI_NONE
                RevocationChecks = 1,    // WTD_REVOKE_WHOLECHAIN
                UnionChoice = 1,         // WTD_CHOICE_FILE
                File = fileInfo,
                StateAction = 1,         // WTD_STATEACTION_VERIFY
                ProvFlags = 0x80,        // WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT
            };
            var action = GenericVerifyV2;
            // A window handle of -1 asks for a check with no interactive user.
            var result = WinVerifyTrust(new IntPtr(-1), ref action, ref data);
            // The close action releases the state that the verify action left in StateData. Its
            // own result is ignored, and the verify result is returned.
            data.StateAction = 2;        // WTD_STATEACTION_CLOSE
            WinVerifyTrust(new IntPtr(-1), ref action, ref data);
            return result;
        }
        finally
        {
            // This runs even if a call above throws, so neither unmanaged block leaks.
            Marshal.FreeHGlobal(fileInfo);
            Marshal.FreeHGlobal(filePath);
        }
    }

    [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
    private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid action, ref TrustData data);

    /// <summary>
    /// The field order and sequential layout must match the native structure, because Size is taken
    /// from this managed definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct FileInfo
    {
        public uint Size;
        public IntPtr FilePath;
        public IntPtr File;
        public IntPtr KnownSubject;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct TrustData
    {
        public uint Size;
        public IntPtr PolicyCallbackData;
        public IntPtr SipClientData;
        public uint UiChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public IntPtr File;
        public uint StateAction;
        public IntPtr StateData;
        public IntPtr UrlReference;
        public uint ProvFlags;
        public uint UiContext;
        public IntPtr SignatureSettings;
    }
}
