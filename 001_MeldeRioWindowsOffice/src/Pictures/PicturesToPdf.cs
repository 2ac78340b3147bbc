/*
 * Builds a PDF with one page per input picture, in input order. For each path, LoadAsync opens a
 * WinRT decoder and converts the pixel size to points using ResolutionAsync. It reads the stored
 * EXIF orientation through OrientationAsync and yields an XImage, taken from the file or from an
 * in-memory PNG. ConvertAsync then sizes the page and fits the picture inside the margins. It
 * draws the picture through a transform that centres it, applies the requested rotation and undoes
 * the stored orientation, and saves once all pages are drawn.
 */
using MeldeRio.Windows.Office.Jobs;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Buffers.Binary;
using System.IO;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using ImagingBitmapDecoder = Windows.Graphics.Imaging.BitmapDecoder;
using ImagingBitmapPropertySet = Windows.Graphics.Imaging.BitmapPropertySet;

namespace MeldeRio.Windows.Office.Pictures;

/// <summary>Converts pictures to a PDF.</summary>
public static class PicturesToPdf
{
    /// <summary>Creates a PDF from the supplied ordered images.</summary>
    public static async Task ConvertAsync(
        IReadOnlyList<string> inputs,
        string output,
        PicturesToPdfOptions? options = null,
        Action<double>? progress = null,
        CancellationToken token = default)
    {
        options ??= new PicturesToPdfOptions();
        // Enum.IsDefined rejects values cast from integers outside the declared members.
        if (inputs.Count == 0
            || !Enum.IsDefined(options.PageSize)
            || !Enum.IsDefined(options.Orientation)
            || !Enum.IsDefined(options.Margin))
        {
            throw new OfficeException(OfficeErrorKind.Unsupported, null, null, null);
        }

        IReadOnlyList<int>? rotations = options.Rotations;
        // Rotations, when given, need one entry per input, each 0, 90, 180 or 270.
        if (rotations is not null
            && (rotations.Count != inputs.Count || rotations.Any(r => r is not (0 or 90 or 180 or 270))))
        {
            throw new OfficeException(OfficeErrorKind.Unsupported, null, null, null);
        }

        using PdfDocument document = new();
        // For three inputs, progress reports 0, then 1/3, 2/3 and 1.
        progress?.Invoke(0);
        for (int index = 0; index < inputs.Count; index++)
        {
            token.ThrowIfCancellationRequested();
            using Picture picture = await LoadAsync(inputs[index], token).ConfigureAwait(false);
            int rotation = rotations?[index] ?? 0;
            // A quarter turn swaps the picture's extent, so a 400 by 300 point picture rotated 90
            // is laid out as 300 by 400. Stored orientations 5 to 8 also swap the extent.
            bool transposed = picture.Orientation is >= 5 and <= 8;
            // The two swaps cancel, so orientation 6 rotated 90 keeps the stored width across.
            double width = (rotation is 90 or 270) != transposed ? picture.Height : picture.Width;
            double height = (rotation is 90 or 270) != transposed ? picture.Width : picture.Height;
            PdfPage page = document.AddPage();
            double pageWidth = width;
            double pageHeight = height;
            double margin = 0;
            // FitPicture sizes the page to the laid-out picture with no margin, so the scale comes
            // out as 1.
            if (options.PageSize != PicturePageSize.FitPicture)
            {
                // Auto picks landscape only when the picture is strictly wider than tall, so a
                // square picture gets portrait.
                bool landscape = options.Orientation == PictureOrientation.Landscape
                    || (options.Orientation == PictureOrientation.Auto && pageWidth > pageHeight);
                (pageWidth, pageHeight) = options.PageSize == PicturePageSize.Letter ? (612, 792) : (595.2755905511812, 841.8897637795276);
                if (landscape)
                {
                    (pageWidth, pageHeight) = (pageHeight, pageWidth);
                }

                // Small and Large margins are 1 cm and 2 cm, about 28.35 and 56.69 points.
                margin = options.Margin switch
                {
                    PictureMargin.Small => 1.0 * 72 / 2.54,
                    PictureMargin.Large => 2.0 * 72 / 2.54,
                    _ => 0
                };
            }

            page.Width = XUnit.FromPoint(pageWidth);
            page.Height = XUnit.FromPoint(pageHeight);
            // The scale keeps the aspect ratio: a 400 by 300 point picture on landscape A4 with
            // small margins gives min(785.2 / 400, 538.6 / 300), about 1.795.
            double scale = Math.Min((pageWidth - 2 * margin) / width, (pageHeight - 2 * margin) / height);
            // These sizes follow the stored pixel grid, because the transform below turns the
            // stored image itself.
            double drawWidth = (transposed ? picture.Height : picture.Width) * scale;
            double drawHeight = (transposed ? picture.Width : picture.Height) * scale;
            using XGraphics graphics = XGraphics.FromPdfPage(page);
            // Moving the origin to the page centre first makes the rotation pivot there.
            graphics.TranslateTransform(pageWidth / 2, pageHeight / 2);
            graphics.RotateTransform(rotation);
            (int xx, int xy, int yx, int yy, int dx, int dy) = picture.Orientation switch
            {
                2 => (-1, 0, 0, 1, 1, 0),
                3 => (-1, 0, 0, -1, 1, 1),
                4 => (1, 0, 0, -1, 0, 1),
                5 => (0, 1, 1, 0, 0, 0),
                6 => (0, 1, -1, 0, 1, 0),
                7 => (0, -1, -1, 0, 1, 1),
                8 => (0, -1, 1, 0, 0, 1),
                _ => (1, 0, 0, 1, 0, 0)
            };
            // The image is drawn into the unit square, so this matrix scales it, mirrors or
            // transposes it for the stored orientation and centres it on the origin; for
            // orientation 2, the x factor -drawWidth with offset drawWidth / 2 mirrors it left to
            // right.
            graphics.MultiplyTransform(new XMatrix(
                xx * drawWidth,
                xy * drawHeight,
                yx * drawWidth,
                yy * drawHeight,
                -drawWidth / 2 + dx * drawWidth,
                -drawHeight / 2 + dy * drawHeight));
            graphics.DrawImage(picture.Image, 0, 0, 1, 1);
            progress?.Invoke((index + 1.0) / inputs.Count);
        }

        // A cancel that arrives during saving still throws here, even though the file has been
        // written.
        token.ThrowIfCancellationRequested();
        document.Save(output);
        token.ThrowIfCancellationRequested();
    }

    private static async Task<Picture> LoadAsync(string path, CancellationToken token)
    {
        string extension = Path.GetExtension(path).ToLowerInvariant();
        ImagingBitmapDecoder decoder;
        FileStream file;
        try
        {
            file = File.OpenRead(path);
            try
            {
                IRandomAccessStream stream = file.AsRandomAccessStream();
                // The stream stays open while the decoder is in use; other reads reopen the file.
                decoder = await ImagingBitmapDecoder.CreateAsync(stream).AsTask(token).ConfigureAwait(false);
            }
            catch
            {
                // The file is disposed when the decoder cannot be created, because the using
                // statement below takes ownership only on success.
                file.Dispose();
                throw;
            }
        }
        catch (Exception exception) when (exception.HResult == unchecked((int)0x80004005))
        {
            // Each handler passes the exception to its OfficeErrors member and rethrows it;
            // FileNotFound and PathTooLong precede the IOException handlers because they derive
            // from IOException.
            OfficeErrors.Corrupt(exception);
            throw;
        }
        catch (UnauthorizedAccessException exception)
        {
            OfficeErrors.AccessDenied(exception);
            throw;
        }
        catch (FileNotFoundException exception)
        {
            OfficeErrors.NotFound(exception);
            throw;
        }
        catch (PathTooLongException exception)
        {
            OfficeErrors.PathTooLong(exception);
            throw;
        }
        catch (IOException exception) when (OfficeErrors.IsDiskFull(exception))
        {
            OfficeErrors.DiskFull(exception);
            throw;
        }
        catch (IOException exception)
        {
            OfficeErrors.Corrupt(exception);
            throw;
        }

        using FileStream openFile = file;
        (double dpiX, double dpiY) = await ResolutionAsync(decoder, path, extension, token).ConfigureAwait(false);
        int orientation = await OrientationAsync(decoder, token).ConfigureAwait(false);
        // The size is in points, so 1200 pixels at 300 dpi gives 288 points.
        double width = decoder.PixelWidth * 72 / dpiX;
        double height = decoder.PixelHeight * 72 / dpiY;
        XImage image;
        MemoryStream? encoded = null;
        // JPEG and PNG files go to PDFsharp directly; other formats are decoded and re-encoded as
        // PNG.
        if (extension is ".jpg" or ".jpeg" or ".png")
        {
            image = XImage.FromFile(path);
        }
        else
        {
            BitmapFrame frame = await decoder.GetFrameAsync(0);
            // EXIF orientation is ignored because ConvertAsync applies it through its transform;
            // applying it here as well would turn the picture twice.
            PixelDataProvider pixels = await frame.GetPixelDataAsync(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Premultiplied,
                new BitmapTransform(),
                ExifOrientationMode.IgnoreExifOrientation,
                ColorManagementMode.DoNotColorManage).AsTask(token).ConfigureAwait(false);
            encoded = new MemoryStream();
            BitmapEncoder converter = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, encoded.AsRandomAccessStream()).AsTask(token).ConfigureAwait(false);
            converter.SetPixelData(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Premultiplied,
                decoder.PixelWidth,
                decoder.PixelHeight,
                dpiX,
                dpiY,
                pixels.DetachPixelData());
            await converter.FlushAsync().AsTask(token).ConfigureAwait(false);
            encoded.Position = 0;
            // The Picture keeps this stream and disposes it together with the image.
            image = XImage.FromStream(encoded);
        }

        return new(image, encoded, orientation, width, height);
    }

    private static async Task<(double X, double Y)> ResolutionAsync(
        ImagingBitmapDecoder decoder, string path, string extension, CancellationToken token)
    {
        if (extension == ".gif")
        {
            return (72, 72);
        }

        if (extension is ".png" or ".bmp")
        {
            using FileStream file = File.OpenRead(path);
            byte[] buffer = new byte[9];
            if (extension == ".bmp")
            {
                // Offset 14 holds the BMP info header size; a header shorter than 40 bytes has no
                // resolution fields.
                file.Position = 14;
                file.ReadExactly(buffer.AsSpan(0, 4));
                if (BinaryPrimitives.ReadUInt32LittleEndian(buffer) < 40)
                {
                    return (72, 72);
                }

                // Offsets 38 and 42 hold pixels per metre, and multiplying by 0.0254 gives dpi, so
                // 11811 becomes about 300.
                file.Position = 38;
                file.ReadExactly(buffer.AsSpan(0, 8));
                return (
                    ValidDpi(BinaryPrimitives.ReadInt32LittleEndian(buffer) * 0.0254),
                    ValidDpi(BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(4)) * 0.0254));
            }

            // Skips the 8-byte PNG signature, then reads each chunk's big-endian length and type
            // and skips its data plus the 4-byte CRC.
            file.Position = 8;
            while (file.Position < file.Length)
            {
                token.ThrowIfCancellationRequested();
                file.ReadExactly(buffer.AsSpan(0, 8));
                uint length = BinaryPrimitives.ReadUInt32BigEndian(buffer);
                if (buffer.AsSpan(4, 4).SequenceEqual("pHYs"u8) && length == 9)
                {
                    file.ReadExactly(buffer);
                    // Unit byte 1 means per metre; any other unit gives only an aspect ratio, so
                    // 72 dpi is used.
                    return buffer[8] == 1
                        ? (
                            ValidDpi(BinaryPrimitives.ReadUInt32BigEndian(buffer) * 0.0254),
                            ValidDpi(BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(4)) * 0.0254))
                        : (72, 72);
                }

                // Stops at image data, since pHYs must come before it.
                if (buffer.AsSpan(4, 4).SequenceEqual("IDAT"u8))
                {
                    break;
                }

                file.Seek(length + 4, SeekOrigin.Current);
            }

            return (72, 72);
        }

        try
        {
            ImagingBitmapPropertySet properties = await decoder.BitmapProperties
                .GetPropertiesAsync(["System.Image.HorizontalResolution", "System.Image.VerticalResolution", "/app0/{ushort=1}", "/ifd/{ushort=282}", "/ifd/{ushort=283}"])
                .AsTask(token).ConfigureAwait(false);
            // Any key other than the JFIF unit key is a resolution tag, and its presence lets the
            // decoder's dpi be used.
            bool hasResolution = properties.Keys.Any(key => key != "/app0/{ushort=1}");
            // Otherwise the JFIF unit must be 1 (per inch) or 2 (per centimetre), because unit 0
            // gives only an aspect ratio.
            if (hasResolution
                || (properties.TryGetValue("/app0/{ushort=1}", out BitmapTypedValue? value)
                    && Convert.ToInt32(value.Value) is 1 or 2))
            {
                return (ValidDpi(decoder.DpiX), ValidDpi(decoder.DpiY));
            }

            return (72, 72);
        }
        catch (Exception exception) when (exception.HResult == unchecked((int)0x88982F81))
        {
            return (72, 72);
        }
    }

    /// <summary>
    /// Zero, negative, infinite or NaN values, such as a BMP storing 0 pixels per metre, fall back
    /// to 72.
    /// </summary>
    private static double ValidDpi(double dpi) =>
        double.IsFinite(dpi) && dpi > 0 ? dpi : 72;

    private static async Task<int> OrientationAsync(ImagingBitmapDecoder decoder, CancellationToken token)
    {
        try
        {
            ImagingBitmapPropertySet properties = await decoder.BitmapProperties
                .GetPropertiesAsync(["System.Photo.Orientation"]).AsTask(token).ConfigureAwait(false);
            // A missing tag means orientation 1, which is drawn untransformed, as are values
            // outside 2 to 8.
            return properties.TryGetValue("System.Photo.Orientation", out BitmapTypedValue? value)
                ? Convert.ToInt32(value.Value)
                : 1;
        }
        catch (Exception exception) when (exception.HResult == unchecked((int)0x88982F81))
        {
            return 1;
        }
    }

    private sealed record Picture(XImage Image, Stream? Encoded, int Orientation, double Width, double Height) : IDisposable
    {
        public void Dispose()
        {
            Image.Dispose();
            Encoded?.Dispose();
        }
    }
}
