/*
 * Renders PDF pages into frozen WPF bitmaps behind a pixel-budgeted LRU cache, and lays the pages
 * out as one centered column for scrolling and zoom. Key caps the dpi so each render stays under
 * MaxRenderPixels. GetAsync runs one render at a time, moves hits to the back of the recency list
 * and evicts from the front. PdfPageLayout maps scroll offsets to pages and converts positions to
 * PdfAnchor page fractions and back.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Office;

/// <summary>An LRU page cache bounded by decoded pixels: one render at a time, the least recently used evicted first.</summary>
internal sealed class PdfPageCache
{
    internal const long MaxRenderPixels = 12_000_000;
    private readonly Func<int, double, CancellationToken, MeldeRio.Windows.Office.Pdf.RenderedPage> renderer;
    private readonly SemaphoreSlim worker = new(1);
    private readonly Dictionary<PdfRenderKey, (BitmapSource Image, LinkedListNode<PdfRenderKey> Use)> items = new();
    private readonly LinkedList<PdfRenderKey> lru = new();
    private readonly long budget;
    internal long Pixels { get; private set; }
    internal int Count => items.Count;

    public PdfPageCache(Func<int, double, CancellationToken, MeldeRio.Windows.Office.Pdf.RenderedPage> render, long pixelBudget = 16_000_000)
    {
        renderer = render;
        budget = pixelBudget;
    }

    internal static PdfRenderKey Key(int page, MeldeRio.Windows.Office.Pdf.SizeF size, double dpi)
    {
        // Sizes are in points, so pixels grow as (dpi/72) squared and this solves for the dpi that
        // gives exactly MaxRenderPixels; a 612x792 page allows 72*sqrt(12e6/484704), about 358.25
        // dpi.
        var maximum = 72 * Math.Sqrt(MaxRenderPixels / ((double)size.Width * size.Height));
        var effective = Math.Min(dpi, maximum);
        // Flooring to one decimal lets nearby zooms share a key without exceeding the cap, so
        // 358.25 becomes 358.2; values under 0.1 are kept because flooring would give zero.
        return new PdfRenderKey(page, effective < 0.1 ? effective : Math.Floor(effective * 10) / 10);
    }

    internal async Task<BitmapSource> GetAsync(PdfRenderKey key, CancellationToken token)
    {
        // The single-slot semaphore guards the dictionary and list, so no other locking is needed
        // and at most one page renders at once.
        await worker.WaitAsync(token).ConfigureAwait(false);
        try
        {
            token.ThrowIfCancellationRequested();
        if (items.TryGetValue(key, out var cached))
        {
            // Re-appending the node marks the entry most recently used, since eviction takes from
            // the front.
            lru.Remove(cached.Use);
            lru.AddLast(cached.Use);
            return cached.Image;
        }
        var image = await Task.Run(() =>
        {
            token.ThrowIfCancellationRequested();
            var rendered = renderer(key.Page, key.Dpi, token);
            token.ThrowIfCancellationRequested();
            for (var i = 0; i < rendered.Bgra.Length; i += 4)
            {
                // Pure white pixels get zero alpha and show as transparent.
                if (rendered.Bgra[i] == 255 && rendered.Bgra[i + 1] == 255 && rendered.Bgra[i + 2] == 255) rendered.Bgra[i + 3] = 0;
            }
            var source = BitmapSource.Create(rendered.Width, rendered.Height, 96, 96, PixelFormats.Bgra32, null, rendered.Bgra, rendered.Stride);
            // Freezing lets the bitmap built on a pool thread be used from the UI thread.
            source.Freeze();
            return source;
        }, token).ConfigureAwait(false);
        token.ThrowIfCancellationRequested();
        var pixels = (long)image.PixelWidth * image.PixelHeight;
        // Evicts least recently used entries until the new image fits, stopping early if the list
        // empties.
        while (lru.First is { } stale && Pixels + pixels > budget)
        {
            var removed = items[stale.Value].Image;
            Pixels -= (long)removed.PixelWidth * removed.PixelHeight;
            items.Remove(stale.Value);
            lru.RemoveFirst();
        }
        // An image larger than the whole budget is returned uncached, after the loop has already
        // emptied the cache.
        if (pixels <= budget)
        {
            items.Add(key, (image, lru.AddLast(key)));
            Pixels += pixels;
        }
        return image;
        }
        finally { worker.Release(); }
    }
}

/// <summary>The continuous reader geometry: one column of zoom-scaled pages separated by a fixed gap.</summary>
internal sealed class PdfPageLayout
{
    internal const double Gap = 24;
    private readonly Rect[] _pages;
    internal double Width { get; }
    internal double Height { get; }
    internal int Count => _pages.Length;
    internal Rect this[int page] => _pages[page];

    internal PdfPageLayout(IReadOnlyList<MeldeRio.Windows.Office.Pdf.SizeF> sizes, double zoom, double viewportWidth, double top = 24)
    {
        if (!double.IsFinite(zoom) || zoom <= 0) throw new ArgumentOutOfRangeException(nameof(zoom));
        // Converts points (72 per inch) to device-independent units (96 per inch).
        var scale = zoom * 96 / 72;
        // The content is at least as wide as the viewport, otherwise the widest page plus a gap on
        // each side, and each page is centered in it.
        Width = Math.Max(viewportWidth, sizes.Count == 0 ? 0 : sizes.Max(s => s.Width) * scale + Gap * 2);
        _pages = new Rect[sizes.Count];
        var y = top;
        for (var i = 0; i < sizes.Count; i++)
        {
            var width = sizes[i].Width * scale;
            var height = sizes[i].Height * scale;
            _pages[i] = new Rect((Width - width) / 2, y, width, height);
            y += height + Gap;
        }
        Height = y;
    }

    internal int PageAt(double offset)
    {
        var low = 0;
        var high = Count - 1;
        while (low < high)
        {
            var middle = (low + high) / 2;
            // Each page owns offsets down to the middle of the gap below it.
            if (_pages[middle].Bottom + Gap / 2 < offset) low = middle + 1;
            else high = middle;
        }
        return low;
    }

    internal (int First, int Last) VisibleRange(double offset, double viewport, int ahead = 1)
    {
        // An empty range (0, -1) makes a First..Last loop run zero times.
        if (Count == 0) return (0, -1);
        var first = PageAt(offset);
        return (first, Math.Min(Count - 1, PageAt(offset + Math.Max(0, viewport)) + ahead));
    }

    internal PdfAnchor AnchorAt(Point documentPoint)
    {
        var page = PageAt(documentPoint.Y);
        var rectangle = _pages[page];
        // Fractions are relative to the page rectangle and fall outside 0..1 for points in the
        // margins.
        return new PdfAnchor(page, (documentPoint.X - rectangle.X) / rectangle.Width, (documentPoint.Y - rectangle.Y) / rectangle.Height);
    }

    internal Point OffsetFor(PdfAnchor anchor, Point pointer)
    {
        var page = _pages[anchor.Page];
        // Clamped at zero because scroll offsets cannot be negative.
        return new Point(Math.Max(0, page.X + page.Width * anchor.X - pointer.X),
                         Math.Max(0, page.Y + page.Height * anchor.Y - pointer.Y));
    }
}

/// <summary>A stable zoom anchor in page fractions rather than document pixels.</summary>
internal readonly record struct PdfAnchor(int Page, double X, double Y);
