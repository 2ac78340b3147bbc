/*
 * Pure helpers for the page-organize view. They size thumbnails, choose which leave dialog to
 * show, build a file name for extracted pages, and map sizes, rectangles and points between a
 * page's source orientation and its rotated display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using pelbera;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.App.Office;

internal static class PdfOrganizeState
{
    internal static Size ThumbnailSize(SizeF size)
    {
        // Fits the page inside a 120×156 box and keeps its aspect ratio. For example, 612×792
        // gives scale min(0.196, 0.197) and a thumbnail of about 120×155.3.
        double scale = Math.Min(120.0 / size.Width, 156.0 / size.Height);
        return new(size.Width * scale, size.Height * scale);
    }

    internal static PdfLeaveDialog Dialog(bool dirty, bool signed, bool save = false)
    {
        if (!dirty) return PdfLeaveDialog.None;
        // A clean document needs no dialog. When leaving without saving, the dialog is Unsaved; a
        // save is a Replace, or ReplaceSigned if the file is signed.
        return !save ? PdfLeaveDialog.Unsaved : signed ? PdfLeaveDialog.ReplaceSigned : PdfLeaveDialog.Replace;
    }

    internal static string ExtractName(string path, IEnumerable<int> pages)
    {
        // Input pages are zero-based and the output is one-based. {4,0,1,2,1} sorts to 0,1,2,4,
        // which gives a three-page run from 1 to 3 and then a single "5".
        int[] sorted = pages.Distinct().Order().ToArray();
        List<string> ranges = [];
        for (int i = 0; i < sorted.Length; i++)
        {
            int start = sorted[i] + 1;
            while (i + 1 < sorted.Length && sorted[i + 1] == sorted[i] + 1) i++;
            int end = sorted[i] + 1;
            ranges.Add(start == end ? $"{start}" : $"{start}{pelbera.Resources.st.bB()}{end}");
        }
        return Path.GetFileNameWithoutExtension(path) + pelbera.Resources.st.ya() + string.Join(pelbera.Resources.st.bm(), ranges) + pelbera.Resources.st.yB();
    }

    internal static SizeF DisplaySize(PageSlot slot, IReadOnlyList<SizeF> sources)
    {
        // A slot without a source uses its own size; otherwise SourceIndex must be valid in
        // sources.
        SizeF source = slot.Source == null ? slot.Size : sources[slot.SourceIndex];
        return slot.Rotation is 90 or 270 ? new SizeF(source.Height, source.Width) : source;
    }

    /// <summary>
    /// Maps a rectangle from unrotated source coordinates into the rotated page. At 90 and 270
    /// degrees, width and height swap, and any angle other than these or 180 is left unchanged.
    /// </summary>
    internal static PdfTextRect Rotate(PdfTextRect rect, SizeF source, int rotation) => rotation switch
    {
        90 => new PdfTextRect(source.Height - rect.Y - rect.Height, rect.X, rect.Height, rect.Width),
        180 => new PdfTextRect(source.Width - rect.X - rect.Width, source.Height - rect.Y - rect.Height,
            rect.Width, rect.Height),
        270 => new PdfTextRect(rect.Y, source.Width - rect.X - rect.Width, rect.Height, rect.Width),
        _ => rect
    };

    /// <summary>
    /// The inverse of Rotate's mapping: it takes a point on the rotated display back to source
    /// coordinates.
    /// </summary>
    internal static Point SourcePoint(Point point, SizeF source, int rotation) => rotation switch
    {
        90 => new(point.Y, source.Height - point.X),
        180 => new(source.Width - point.X, source.Height - point.Y),
        270 => new(source.Width - point.Y, point.X),
        _ => point
    };
}
