using System.Security.Cryptography;
using System.Text;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// The keys that collapse repeated copies of the same content into one history entry.
/// </summary>
internal static class ClipboardDeduplicator
{
    /// <summary>Prefix of a restored bundle's key; the bundle id follows, so saved bundles never
    /// collapse with each other or with a new copy.</summary>
    public const string BundleKeyPrefix = "bundle:";

    /// <summary>Text keyed as written, apart from its line endings.</summary>
    public static string Hash(string text) =>
        Key("text:", Encoding.UTF8.GetBytes(text.Replace("\r\n", "\n")));

    /// <summary>A file list keyed in order, ignoring case as Windows paths do.</summary>
    public static string Hash(IReadOnlyList<string> files) =>
        Key("files:", Encoding.UTF8.GetBytes(string.Join('\n', files).ToUpperInvariant()));

    /// <summary>A picture keyed by its PNG bytes.</summary>
    public static string Hash(byte[] png) => Key("image:", png);

    private static string Key(string kind, byte[] payload) =>
        kind + Convert.ToHexString(SHA256.HashData(payload));
}
