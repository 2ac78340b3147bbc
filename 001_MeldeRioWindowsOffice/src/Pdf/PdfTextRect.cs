/*
 * Value records for PDF text geometry: a rectangle, plus search hits and selections that each
 * carry a list of rectangles.
 */
using System.Collections.Generic;

namespace MeldeRio.Windows.Office.Pdf;

public readonly record struct PdfTextRect(double X, double Y, double Width, double Height);

public sealed record PdfSearchHit(int Page, int Start, int Count, IReadOnlyList<PdfTextRect> Rects);

public sealed record PdfTextSelection(int Start, int Count, string Text, IReadOnlyList<PdfTextRect> Rects);
