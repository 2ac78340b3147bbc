/*
 * Immutable description of one page: its source path, page index, rotation and size, plus
 * init-only origin, view box (defaults to Size) and mark lists.
 */
using MeldeRio.Windows.Office.Pdf.Annotations;

namespace MeldeRio.Windows.Office.Pdf;

public sealed record PageSlot(string? Source, int SourceIndex, int Rotation, SizeF Size)
{
    public int OriginalRotation { get; init; }
    public PointF Origin { get; init; }
    public SizeF ViewBox { get; init; } = Size;
    public IReadOnlyList<PdfMark> Marks { get; init; } = [];
    internal IReadOnlyList<PdfMark> OriginalMarks { get; init; } = [];
}
