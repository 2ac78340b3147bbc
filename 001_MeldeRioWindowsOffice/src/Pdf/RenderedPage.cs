namespace MeldeRio.Windows.Office.Pdf;

/// <summary>
/// A rendered page: BGRA pixels, 8 bits each, rows Stride bytes apart. The array is the caller's
/// own.
/// </summary>
public sealed record RenderedPage(int Width, int Height, int Stride, byte[] Bgra);
