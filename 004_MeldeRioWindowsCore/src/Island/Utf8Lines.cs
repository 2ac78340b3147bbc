using System.Text;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Shared UTF-8 encoder for local adapter files - explicit no-BOM, and throwing on
/// invalid bytes.
/// </summary>
internal static class Utf8Lines
{
    /// <summary>
    /// The first argument disables the BOM; the second makes encoding and decoding throw on invalid
    /// data instead of substituting characters.
    /// </summary>
    public static readonly UTF8Encoding Encoding = new(false, true);
}
