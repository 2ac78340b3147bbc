using System;
using System.Security.Cryptography;
using System.Text;

namespace MeldeRio.Windows.Core.Storage;

/// <summary>DPAPI user-scope wrapping with a purpose-tagged entropy. Data is recoverable only by the
/// same Windows account on the same machine; replication to another machine fails integrity check.
/// Roaming profiles do NOT replicate per-machine-key protected data.</summary>
public static class DpapiProtector
{
    /// <summary>
    /// The span is copied into an array because ProtectedData takes arrays. Off Windows, where DPAPI
    /// is missing, the stand-in in stubs/Dpapi seals the data instead.
    /// </summary>
    public static byte[] Protect(ReadOnlySpan<byte> data, string purpose) => OperatingSystem.IsWindows()
        ? ProtectedData.Protect(data.ToArray(), Entropy(purpose), DataProtectionScope.CurrentUser)
        : DpapiStandIn.Protect(data.ToArray(), Entropy(purpose));

    public static byte[] Unprotect(byte[] blob, string purpose) => OperatingSystem.IsWindows()
        ? ProtectedData.Unprotect(blob, Entropy(purpose), DataProtectionScope.CurrentUser)
        : DpapiStandIn.Unprotect(blob, Entropy(purpose));

    /// <summary>
    /// Changing this prefix or the purpose string alters the entropy, so every previously protected
    /// blob then fails to unprotect.
    /// </summary>
    private static byte[] Entropy(string purpose) => Encoding.UTF8.GetBytes("MeldeRio.Companion.v1." + purpose);
}
