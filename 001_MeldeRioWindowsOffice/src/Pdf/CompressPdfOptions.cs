namespace MeldeRio.Windows.Office.Pdf;

/// <summary>
/// The per-file settings for <see cref="PdfCompressor.CompressAsync"/>.
/// </summary>
public sealed record CompressPdfOptions
{
    /// <summary>
    /// Gets the resampling <see cref="PdfCompressor.CompressAsync"/> uses.
    /// </summary>
    /// <value>The level; <see cref="PdfCompressionLevel.Medium"/> by default.</value>
    public PdfCompressionLevel Level { get; init; } = PdfCompressionLevel.Medium;

    /// <summary>
    /// Gets the user password to open the input with.
    /// </summary>
    /// <value>
    /// The password, or <see langword="null"/> to assume an unencrypted input.
    /// </value>
    public string? Password { get; init; }

    /// <summary>
    /// Gets the user password for each input, keyed by full path.
    /// </summary>
    /// <value>
    /// The passwords, or <see langword="null"/> to use <see cref="Password"/>.
    /// </value>
    public IReadOnlyDictionary<string, string>? Passwords { get; init; }
}
