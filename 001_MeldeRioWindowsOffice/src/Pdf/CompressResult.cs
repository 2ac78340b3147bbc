namespace MeldeRio.Windows.Office.Pdf;

/// <summary>
/// The outcome of <see cref="PdfCompressor.CompressAsync"/>. Image streams are
/// recompressed as JPEG and the remaining streams are Flate-compressed, so text,
/// links and outlines survive.
/// </summary>
/// <param name="Before">
/// Size of the input in bytes.
/// </param>
/// <param name="After">
/// Size of the written output in bytes.
/// </param>
/// <param name="KeptOriginal">
/// <see langword="true"/> when recompression did not make the file smaller and
/// the output is the input byte for byte.
/// </param>
/// <param name="HadSignatures">
/// <see langword="true"/> when the input held digital signatures; the output has
/// them cleared.
/// </param>
public sealed record CompressResult(long Before, long After, bool KeptOriginal, bool HadSignatures)
{
    /// <summary>
    /// The level the image streams were recompressed at.
    /// </summary>
    /// <value>The level this run used.</value>
    public PdfCompressionLevel UsedLevel { get; init; }
}
