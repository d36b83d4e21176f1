/*
 * Helpers for the Hyper-V WMI provider: building a connection scope, reading typed property values
 * without exceptions, and pulling keys out of object paths and instance IDs. The property readers
 * catch WMI lookup and conversion errors and return an empty value or a caller-chosen fallback, so
 * a missing property and a malformed one look the same to callers. IndexFirst builds
 * case-insensitive lookups from such keys.
 */
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

namespace Privilix.HyperV.Wmi;

/// <summary>WMI utilities for the Hyper-V provider.</summary>
internal static partial class WmiHelpers {
    /// <summary>
    /// Namespace of the Hyper-V provider; CreateScope writes the same namespace into its paths.
    /// </summary>
    public const string VirtualizationNamespace = @"root\virtualization\v2";

    public static ManagementScope CreateScope(string? host = null) {
        // A null host means the local machine ("."); otherwise the path names the remote host's
        // namespace.
        var path = host is null
            ? @"\\.\root\virtualization\v2"
            : @"\\" + host + @"\root\virtualization\v2";

        // Privileges are enabled, the caller's identity is impersonated, and packet privacy
        // encrypts traffic; operations time out after 30 seconds.
        var options = new ConnectionOptions {
            EnablePrivileges = true,
            Impersonation = ImpersonationLevel.Impersonate,
            Authentication = AuthenticationLevel.PacketPrivacy,
            Timeout = TimeSpan.FromSeconds(30),
        };

        return new ManagementScope(path, options);
    }

    public static string GetString(this ManagementBaseObject obj, string property) {
        try {
            // The indexer throws ManagementException for an unknown property; that and a null
            // value both give an empty string.
            return obj[property]?.ToString() ?? string.Empty;
        } catch (ManagementException) {
            return string.Empty;
        }
    }

    public static string[] GetStringArray(this ManagementBaseObject obj, string property) {
        try {
            // A value that is not a string array also gives an empty array.
            return obj[property] as string[] ?? Array.Empty<string>();
        } catch (ManagementException) {
            return Array.Empty<string>();
        }
    }

    public static ushort GetUInt16(this ManagementBaseObject obj, string property, ushort fallback = 0) {
        try {
            // A boxed ushort is returned as is; other numbers are converted, so a uint 7 gives 7,
            // while 70000 throws OverflowException and returns fallback.
            return obj[property] switch {
                ushort value => value,
                null => fallback,
                var value => Convert.ToUInt16(value, CultureInfo.InvariantCulture),
            };
        } catch (Exception e) when (e is ManagementException or InvalidCastException or FormatException or OverflowException) {
            return fallback;
        }
    }

    public static ulong GetUInt64(this ManagementBaseObject obj, string property, ulong fallback = 0) {
        try {
            return obj[property] switch {
                ulong value => value,
                null => fallback,
                var value => Convert.ToUInt64(value, CultureInfo.InvariantCulture),
            };
        } catch (Exception e) when (e is ManagementException or InvalidCastException or FormatException or OverflowException) {
            return fallback;
        }
    }

    public static bool GetBool(this ManagementBaseObject obj, string property, bool fallback = false) {
        try {
            // No conversion is attempted: any value that is not a bool gives fallback.
            return obj[property] is bool value ? value : fallback;
        } catch (ManagementException) {
            return fallback;
        }
    }

    /// <summary>
    /// A missing or unparsable value gives Guid.Empty.
    /// </summary>
    public static Guid GetGuid(this ManagementBaseObject obj, string property) =>
        Guid.TryParse(GetString(obj, property), out var guid) ? guid : Guid.Empty;

    public static DateTimeOffset? GetDateTime(this ManagementBaseObject obj, string property) {
        var raw = GetString(obj, property);
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        return TryConvert(raw);

        static DateTimeOffset? TryConvert(string raw) {
            try {
                // The raw value is CIM datetime text; malformed text gives null, the same as an
                // empty property.
                return new DateTimeOffset(ManagementDateTimeConverter.ToDateTime(raw));
            } catch (Exception e) when (e is ArgumentException or FormatException) {
                return null;
            }
        }
    }

    /// <summary>
    /// Group 1 captures the text between the quotes; a backslash and the character after it are
    /// consumed as a pair, so an escaped quote does not end the match.
    /// </summary>
    [GeneratedRegex(@"InstanceID=""((?:[^""\\]|\\.)*)""", RegexOptions.CultureInvariant)]
    private static partial Regex InstanceIdRegex();

    /// <summary>
    /// Pulls the InstanceID out of a __PATH string, which may contain escaped backslashes.
    /// </summary>
    public static string? InstanceIdFromPath(string? path) {
        if (string.IsNullOrEmpty(path))
            return null;

        var match = InstanceIdRegex().Match(path);
        // Escaped backslashes are undone, so InstanceID="Microsoft:A\\B" yields Microsoft:A\B; no
        // match gives null.
        return match.Success ? match.Groups[1].Value.Replace(@"\\", @"\", StringComparison.Ordinal) : null;
    }

    /// <summary>Indexes WMI objects by a key, first winning (defensive against duplicates).</summary>
    public static Dictionary<string, T> IndexFirst<T>(IEnumerable<T> items, Func<T, string> key) {
        // Keys that differ only in case map to one entry.
        var dictionary = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in items) {
            var k = key(item);
            // Empty keys are dropped and later duplicates are ignored, so the first item per key
            // wins.
            if (!string.IsNullOrEmpty(k) && !dictionary.ContainsKey(k))
                dictionary[k] = item;
        }

        return dictionary;
    }

    /// <summary>The part of an instance ID shared by a VM and its own objects (the VM's GUID).</summary>
    public static string OwnerKey(string instanceId) {
        var separator = instanceId.IndexOf('\\', StringComparison.Ordinal);
        // "X\Y\Z" gives "X"; an ID without a backslash is returned whole.
        return separator < 0 ? instanceId : instanceId[..separator];
    }
}
