/*
 * Finds where each image XObject is drawn in page content and at what size, then rewrites single
 * images as smaller JPEGs. Placements walks each page's content operators and tracks the linear
 * part of the transformation matrix through q, Q, cm and nested forms. For each image it records
 * the largest drawn width and height. Images reachable from appearance streams, patterns, glyph
 * procedures, soft masks or recursive forms are dropped from the result. CompressAsync takes one
 * image and its drawn size, decodes it at a reduced size through PixelsAsync, and replaces the
 * stream only when the JPEG is smaller.
 */
using MeldeRio.Windows.Office.Pictures;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using Windows.Foundation;
using Windows.Graphics.Imaging;

namespace MeldeRio.Windows.Office.Pdf;

// Inventories rendered image XObjects, including nested form usages, so the caller
// can recompress every drawn image while skipping those drawn elsewhere or unsafely.
internal static class PdfImageCompression
{
    /// <summary>
    /// Page is the first page index where the image was found. Width and Height are drawn extents
    /// in user units, scaled by any /UserUnit.
    /// </summary>
    internal sealed record Placement(int Page, double Width, double Height);
    /// <summary>
    /// Holds only the 2×2 linear part of a PDF matrix, because translation does not change the
    /// drawn size.
    /// </summary>
    private readonly record struct Matrix(double A, double B, double C, double D)
    {
        internal static Matrix Identity => new(1, 0, 0, 1);
        /// <summary>
        /// x.Times(m) equals the PDF product m × x, so m's transformation applies before x. This
        /// matches how cm prepends to the current matrix.
        /// </summary>
        internal Matrix Times(Matrix m) => new(A * m.A + C * m.B, B * m.A + D * m.B, A * m.C + C * m.D, B * m.C + D * m.D);
    }
    internal static Dictionary<PdfDictionary, Placement> Placements(PdfDocument document, CancellationToken ct)
    {
        // visited stops Mark from recursing forever through shared or cyclic objects. blocked
        // collects images that must not be recompressed.
        var result = new Dictionary<PdfDictionary, Placement>(); var blocked = new HashSet<PdfDictionary>(); var visited = new HashSet<PdfObject>();
        // Appearance streams, patterns, glyph procedures and soft masks can draw images
        // outside the page content; an image anywhere in this direct graph is skipped.
        foreach (var annotation in document.Internals.GetAllObjects().OfType<PdfDictionary>())
            foreach (var key in new[] { "/AP", "/Pattern", "/CharProcs", "/SMask" })
            {
                PdfItem? item = annotation.Elements[key]; if (item is not null) Mark(item);
            }
        // An unbalanced Q pops an empty stack and throws InvalidOperationException, and a
        // non-numeric cm operand throws ContentReaderException. Either one empties the whole
        // result rather than leaving a partial inventory.
        try
        {
            for (int p = 0; p < document.PageCount; p++)
            {
                ct.ThrowIfCancellationRequested(); var page = document.Pages[p];
                // A page with /UserUnit 2 starts from matrix (2, 0, 0, 2), so every placement on
                // it is twice as large.
                double factor = page.Elements.ContainsKey("/UserUnit") ? page.Elements.GetReal("/UserUnit") : 1; var matrix = new Matrix(factor, 0, 0, factor);
                Walk(ContentReader.ReadContent(page), Resources(page), matrix, p, new());
            }
        }
        catch (Exception ex) when (ex is ContentReaderException or NotSupportedException or InvalidOperationException) { result.Clear(); }
        // Blocked images are removed after the walk, so an image drawn both on a page and inside
        // an appearance stream is still excluded.
        foreach (var image in blocked) result.Remove(image);
        return result;

        void Mark(PdfItem item)
        {
            PdfObject? obj = PdfStructure.Resolve(item) as PdfObject; if (obj is null || !visited.Add(obj)) return;
            if (obj is PdfDictionary d)
            {
                if (d.Elements.GetName("/Subtype") == "/Image") blocked.Add(d);
                // /P and /Parent are not followed, so an annotation does not pull in its page and,
                // through it, the whole page tree.
                foreach (string key in d.Elements.Keys.Where(k => k is not ("/P" or "/Parent"))) Mark(d.Elements[key]!);
            }
            else if (obj is PdfArray a) foreach (PdfItem i in a.Elements) Mark(i);
        }

        void Walk(CSequence content, PdfDictionary? resources, Matrix matrix, int page, HashSet<PdfDictionary> forms)
        {
            // Each content stream gets its own save stack, so q and Q only balance within the
            // stream or form being walked.
            var stack = new Stack<Matrix>();
            foreach (COperator op in content.OfType<COperator>())
            {
                ct.ThrowIfCancellationRequested();
                switch (op.Name)
                {
                    case "q": stack.Push(matrix); break;
                    case "Q": matrix = stack.Pop(); break;
                    case "cm": matrix = matrix.Times(new(Number(op.Operands[0]), Number(op.Operands[1]), Number(op.Operands[2]), Number(op.Operands[3]))); break;
                    case "Do":
                        string name = ((CName)op.Operands[0]).Name;
                        PdfDictionary? x = resources?.Elements.GetDictionary("/XObject")?.Elements.GetDictionary(name);
                        if (x?.Elements.GetName("/Subtype") == "/Image")
                        {
                            // An image fills the unit square, so the lengths of the matrix's two
                            // column vectors give its drawn width and height. After cm 100 0 0 50
                            // they are 100 and 50.
                            double impliedX = Math.Sqrt(matrix.A * matrix.A + matrix.B * matrix.B), impliedY = Math.Sqrt(matrix.C * matrix.C + matrix.D * matrix.D);
                            // Infinite or NaN scales block the image outright.
                            if (!double.IsFinite(impliedX + impliedY)) blocked.Add(x);
                            else if (result.TryGetValue(x, out Placement? existing)) result[x] = existing with { Width = Math.Max(impliedX, existing.Width), Height = Math.Max(impliedY, existing.Height) };
                            else result[x] = new(page, impliedX, impliedY);
                        }
                        // Forms are walked with their own matrix and resources.
                        else if (x?.Elements.GetName("/Subtype") == "/Form" && x.Stream is not null)
                        {
                            // Marking the repeated form blocks every image it can reach. break
                            // then leaves the switch without walking the form again.
                            if (!forms.Add(x)) { Mark(x); break; }  // recursive forms are undefined renderer behaviour
                            // Only the first four /Matrix entries are read, because the
                            // translation pair does not affect size.
                            PdfArray? m = x.Elements.GetArray("/Matrix"); var inner = m is null ? Matrix.Identity : new(m.Elements.GetReal(0), m.Elements.GetReal(1), m.Elements.GetReal(2), m.Elements.GetReal(3));
                            // A form without /Resources falls back to the resources of the stream
                            // that drew it.
                            Walk(ContentReader.ReadContent(x.Stream.UnfilteredValue), x.Elements.GetDictionary("/Resources") ?? resources, matrix.Times(inner), page, forms);
                            // forms holds only the current nesting chain, so the same form drawn
                            // twice in sequence is walked both times.
                            forms.Remove(x);
                        }
                        break;
                }
            }
        }
    }
    private static double Number(CObject value) => value switch { CInteger i => i.Value, CReal r => r.Value, _ => throw new ContentReaderException("Invalid transformation matrix.") };
    private static PdfDictionary? Resources(PdfDictionary page)
    {
        // Resources may be inherited, so the page and then each /Parent is checked in turn. seen
        // ends the loop on a cyclic parent chain.
        var seen = new HashSet<PdfDictionary>(); for (PdfDictionary? d = page; d is not null && seen.Add(d); d = d.Elements.GetDictionary("/Parent")) { PdfDictionary? r = d.Elements.GetDictionary("/Resources"); if (r is not null) return r; }
        return null;
    }
    internal static async Task<long> CompressAsync(PdfDocument document, PdfDictionary image, double drawnWidth, double drawnHeight, int dpi, int quality, CancellationToken ct)
    {
        int width = image.Elements.GetInteger("/Width"), height = image.Elements.GetInteger("/Height");
        // Never upsample: choose the drawn extent only when it limits the original extent.
        double boundX = Math.Min(width, Math.Max(1, Math.Ceiling(drawnWidth * dpi / 72))), boundY = Math.Min(height, Math.Max(1, Math.Ceiling(drawnHeight * dpi / 72)));
        // Take a 2000×1000 image drawn 72×72 points at 250 dpi. Both bounds are 250, so coverage
        // is min(0.125, 0.25) = 0.125 and the target is 250×125, which keeps the aspect ratio. If
        // the drawn size is larger than the image, coverage is clamped to 1.
        double coverage = Math.Min(boundX / width, boundY / height);
        int targetX = Math.Max(1, (int)Math.Ceiling(width * coverage)), targetY = Math.Max(1, (int)Math.Ceiling(height * coverage));
        using SoftwareBitmap? decoded = await PixelsAsync(image, targetX, targetY, ct).ConfigureAwait(false);
        // PixelsAsync returns null for filters or sample layouts it cannot read, and 0 means no
        // bytes were saved.
        if (decoded is null) return 0;
        using MemoryStream encoded = new();
        var options = new[] { new KeyValuePair<string, BitmapTypedValue>("ImageQuality", new BitmapTypedValue(quality / 100f, PropertyType.Single)) };
        BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, encoded.AsRandomAccessStream(), options).AsTask(ct).ConfigureAwait(false);
        encoder.SetSoftwareBitmap(decoded);
        await encoder.FlushAsync().AsTask(ct).ConfigureAwait(false);
        byte[] data = encoded.ToArray();
        long before = image.Stream.Length;
        // If the JPEG is not smaller, the image is left untouched and 0 is returned. Otherwise the
        // result is the number of bytes saved.
        if (data.Length >= before) return 0;

        // PdfSharp cannot resample. Store the final baseline JPEG in the same image
        // XObject: keep metadata/resources and replace the transport filters.
        image.Stream.Value = data;
        image.Elements.SetName("/Filter", "/DCTDecode");
        image.Elements.Remove("/DecodeParms");
        // The stored pixel size must match the resampled JPEG, not the original image.
        image.Elements.SetInteger("/Width", targetX); image.Elements.SetInteger("/Height", targetY);
        // The JPEG holds 8-bit colour, so the colour space and bit depth are overwritten whatever
        // the original declared.
        image.Elements.SetName("/ColorSpace", "/DeviceRGB");
        image.Elements.SetInteger("/BitsPerComponent", 8);
        image.Elements.Remove("/Decode");
        return before - data.Length;
    }
    private static async Task<SoftwareBitmap?> PixelsAsync(PdfDictionary image, int width, int height, CancellationToken ct)
    {
        byte[] source;
        // JPEG bytes are passed to the decoder as they are.
        if (image.Elements["/Filter"] is PdfName n && n.Value == "/DCTDecode")
        {
            // Parameterised DCT streams are left alone.
            if (image.Elements.ContainsKey("/DecodeParms")) return null;
            source = image.Stream.Value;
        }
        else if (image.Elements["/Filter"] is null or PdfName { Value: "/FlateDecode" })
        {
            // Raw 8-bit gray or RGB samples are wrapped in an encoded picture the decoder can read.
            int w = image.Elements.GetInteger("/Width"), h = image.Elements.GetInteger("/Height");
            int components = image.Elements.GetName("/ColorSpace") == "/DeviceGray" ? 1 : 3;
            byte[] data = image.Stream.UnfilteredValue;
            // This length check admits only one byte per sample. Other bit depths, or colour
            // spaces with a different component count, return null.
            if (data.Length != (long)w * h * components) return null;
            byte[] rgba = new byte[checked(w * h * 4)];
            // The Decode array maps each sample into its component range, so an inverting array
            // is applied here before the samples are stored.
            PdfArray? decode = image.Elements.GetArray("/Decode");
            byte S(int k)
            {
                if (decode is null) return data[k];
                // For a gray image with /Decode [1 0], sample 0 maps to 255 and sample 255 maps to
                // 0.
                int c = k % components; double lo = decode.Elements.GetReal(2 * c), hi = decode.Elements.GetReal(2 * c + 1);
                return (byte)Math.Clamp(Math.Round((lo + data[k] / 255.0 * (hi - lo)) * 255), 0, 255);
            }
            // Bytes are written in blue, green, red, alpha order, with alpha set to 255. A gray
            // sample fills all three colour slots.
            for (int i = 0; i < w * h; i++)
            { rgba[i * 4] = S(i * components + (components == 3 ? 2 : 0)); rgba[i * 4 + 1] = S(i * components + (components == 3 ? 1 : 0)); rgba[i * 4 + 2] = S(i * components); rgba[i * 4 + 3] = 255; }
            using MemoryStream png = new(); await PictureEncoding.EncodeAsync(png, rgba, w, h, 96, 96, false, false, ct, 0.9f).ConfigureAwait(false); source = png.ToArray();
        }
        else return null;
        using MemoryStream input = new(source, false);
        BitmapDecoder decoder = await BitmapDecoder.CreateAsync(input.AsRandomAccessStream()).AsTask(ct).ConfigureAwait(false);
        // If the decoded size differs from the declared /Width and /Height, the dictionary and the
        // stream disagree, so the image is skipped.
        if (decoder.PixelWidth != image.Elements.GetInteger("/Width") || decoder.PixelHeight != image.Elements.GetInteger("/Height")) return null;
        // The decoder scales straight to the target size with Fant interpolation, ignoring EXIF
        // orientation and colour profiles.
        return await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, new() { ScaledWidth = (uint)width, ScaledHeight = (uint)height, InterpolationMode = BitmapInterpolationMode.Fant }, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage).AsTask(ct).ConfigureAwait(false);
    }
}
