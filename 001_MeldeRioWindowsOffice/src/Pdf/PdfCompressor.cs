using System.IO.Compression;
using System.Security.Cryptography;
using MeldeRio.Windows.Office.Jobs;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using static MeldeRio.Windows.Office.Pdf.PdfImageCompression;
using static MeldeRio.Windows.Office.Pdf.PdfStructure;

namespace MeldeRio.Windows.Office.Pdf;

/// <summary>
/// Recompresses a PDF's image streams at a chosen <see cref="PdfCompressionLevel"/>,
/// leaving page content, vector artwork, text, links and outlines as they are. The
/// output is read back after it is written. Digital signatures are cleared rather
/// than left invalid behind rewritten bytes.
/// </summary>
public static class PdfCompressor
{
    /// <summary>
    /// Gets a value indicating whether <paramref name="input"/> holds a digital signature.
    /// </summary>
    /// <param name="input">
    /// The <c>.pdf</c> to read.
    /// </param>
    /// <param name="password">
    /// The user password, or <see langword="null"/> for an unencrypted file.
    /// </param>
    /// <returns>
    /// <see langword="true"/> when the AcroForm or any field has a signature value or
    /// appearance; otherwise <see langword="false"/>.
    /// </returns>
    public static bool HasDigitalSignatures(string input, string? password = null)
    {
        using PdfFile source = PdfFile.Load(input, password);
        using PdfDocument document = source.Open(PdfDocumentOpenMode.Modify);
        return PdfFile.Guard(input, () => HasSignatures(document));
    }

    /// <summary>
    /// Writes a <c>.pdf</c> with its image streams recompressed as JPEG, unless the
    /// result is no smaller than the input, in which case a byte copy is written. The
    /// output is read back page by page; on failure it is removed.
    /// </summary>
    /// <param name="input">
    /// The <c>.pdf</c> to compress.
    /// </param>
    /// <param name="output">
    /// The file to write, or <see langword="null"/> to derive one from
    /// <paramref name="input"/>.
    /// </param>
    /// <param name="level">
    /// The resampling to recompress image streams at.
    /// </param>
    /// <param name="password">
    /// The user password, or <see langword="null"/> for an unencrypted file.
    /// </param>
    /// <param name="progress">
    /// Receives the fraction <c>0.0</c>–<c>1.0</c> after each page.
    /// </param>
    /// <param name="ct">
    /// Cancels between pages and during the read-back.
    /// </param>
    /// <returns>
    /// The sizes and what the run did.
    /// </returns>
    /// <exception cref="OperationCanceledException">
    /// <paramref name="ct"/> was cancelled.
    /// </exception>
    /// <exception cref="OfficeException">
    /// The input is encrypted, damaged, or not a PDF; or the output failed its read-back.
    /// </exception>
    public static async Task<CompressResult> CompressAsync(
        string input,
        string? output = null,
        PdfCompressionLevel level = PdfCompressionLevel.Medium,
        string? password = null,
        Action<double>? progress = null,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        output = Path.GetFullPath(output ?? OutputPath.Next(
            Path.GetDirectoryName(Path.GetFullPath(input))!,
            Path.GetFileNameWithoutExtension(input),
            ".pdf"));
        var (result, pageCount) = await WriteAsync(input, output, level, password, progress, ct).ConfigureAwait(false);
        try
        {
            // The 64 MiB threshold is measured on the input size, so a collect runs only before
            // large read-backs.
            if (result.Before >= 64L * 1024 * 1024)
            {
                // Release the buffers of a large write before PDFium reopens the output.
                GC.Collect(2, GCCollectionMode.Forced, blocking: true);
            }

            using PdfiumDocument reopened = PdfiumDocument.Open(output, password);
            // If the page count differs from the count taken before writing, the output is
            // reported as damage to the input file.
            if (reopened.PageCount != pageCount)
            {
                throw new OfficeException(OfficeErrorKind.Damaged, input);
            }

            for (int page = 0; page < pageCount; page++)
            {
                ct.ThrowIfCancellationRequested();
                // Every 32 pages, but not at page 0, PDFium's cached page data is trimmed so
                // memory stays bounded on long documents.
                if (page > 0 && page % 32 == 0)
                {
                    reopened.TrimCache(password);
                }
                // The extracted text is discarded. Loading each page is the point, because that
                // throws on a page that cannot be parsed.
                reopened.GetText(page);
            }

            ct.ThrowIfCancellationRequested();
            return result;
        }
        catch
        {
            // Never leave an output that failed its read-back on disk.
            File.Delete(output);
            throw;
        }
    }

    private static async Task<(CompressResult Result, int PageCount)> WriteAsync(
        string input,
        string output,
        PdfCompressionLevel level,
        string? password,
        Action<double>? progress,
        CancellationToken ct)
    {
        // A level value outside the enum is rejected before the input is opened.
        if (!Enum.IsDefined(level))
        {
            throw new OfficeException(OfficeErrorKind.Unsupported, input);
        }

        ct.ThrowIfCancellationRequested();
        // Held open for the input's size and for the copy when recompression does not pay.
        using FileStream original = new(input, FileMode.Open, FileAccess.Read, FileShare.Read);
        using PdfFile source = PdfFile.Load(input, password);
        using PdfDocument document = source.Open(PdfDocumentOpenMode.Modify);
        int pageCount = document.PageCount;
        bool signatures = PdfFile.Guard(input, () => HasSignatures(document));
        long before = original.Length;
        // The output is later opened with CreateNew, so writing over the input would fail. This
        // check turns that case into an explicit Unsupported error.
        if (StringComparer.OrdinalIgnoreCase.Equals(source.Path, output))
        {
            throw new OfficeException(OfficeErrorKind.Unsupported, input, null,
                "Compression requires a new output file.");
        }

        progress?.Invoke(0);
        // At level Light no placements are collected, so the loop below does no image work and only
        // compaction and Flate settings change the file.
        Dictionary<PdfDictionary, Placement> placements = level == PdfCompressionLevel.Light
            ? []
            : PdfFile.Guard(input, () => Placements(document, ct));
        long sinceGc = 0;
        for (int page = 0; page < pageCount; page++)
        {
            ct.ThrowIfCancellationRequested();
            foreach (var (s, placement) in placements.Where(kv => kv.Value.Page == page))
            {
                sinceGc += await PdfImageCompression.CompressAsync(
                    document,
                    s,
                    placement.Width,
                    placement.Height,
                    level == PdfCompressionLevel.Medium ? 150 : 96,
                    level == PdfCompressionLevel.Medium ? 75 : 60,
                    ct).ConfigureAwait(false);
                // Counts bytes reported by each image recompression. For example, three 3 MiB
                // images reach 9 MiB and trigger one collect, after which the count restarts.
                if (sinceGc >= 8 * 1024 * 1024)
                {
                    // Each image decode
                    // allocates a multi-megabyte RGB (or CMYK/gray) plane, encoded into a
                    // multi-megabyte JPEG before the next one starts. A single blocking
                    // collect runs only when real memory has already accumulated rather
                    // than on every placement.
                    GC.Collect(2, GCCollectionMode.Forced, blocking: true);
                    sinceGc = 0;
                }
            }

            // Progress reaches exactly 1.0 after the last page. A document with no pages reports
            // only 0.
            progress?.Invoke((page + 1.0) / pageCount);
        }

        ct.ThrowIfCancellationRequested();
        PdfFile.Guard(input, () =>
        {
            if (signatures)
            {
                ClearSignatures(document);
            }

            CompactStreams(document, ct);
            return true;
        });
        document.Options.CompressContentStreams = true;
        document.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
        // Encryption is applied again after all edits, so the output is protected the way the
        // loaded source describes.
        source.Encrypt(document);
        using FileStream file = new(output, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
        try
        {
            await PdfFile.SaveAsync(document, file, input).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            // The size test runs on the written bytes, so an output of exactly the input's size
            // also counts as no gain and falls back to a byte copy of the input.
            bool kept = file.Length >= before;
            if (kept)
            {
                // Truncating in place keeps the handle that CreateNew opened, so no other process
                // can take the path between the save and the copy.
                file.Position = 0;
                file.SetLength(0);
                // This reads from the original stream that was opened before PdfFile.Load, so the
                // copy comes from that handle and not from a second open of the input path.
                await original.CopyToAsync(file, ct).ConfigureAwait(false);
            }

            await file.FlushAsync(ct).ConfigureAwait(false);
            long after = file.Length;
            // The handle is closed before returning because CompressAsync reopens the output with
            // PDFium straight away, and FileShare.None would block that.
            file.Dispose();
            return (new CompressResult(before, after, kept, signatures) { UsedLevel = level }, pageCount);
        }
        catch
        {
            file.Dispose();
            File.Delete(output);
            throw;
        }
    }

    /// <summary>
    /// Unsets each signature field's value and removes the form's signature flags
    /// and the catalog's permissions.
    /// </summary>
    /// <param name="document">
    /// The document.
    /// </param>
    private static void ClearSignatures(PdfDocument document)
    {
        HashSet<PdfDictionary> seen = [];
        PdfDictionary? form = document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
        Walk(form?.Elements.GetArray("/Fields"), "");
        if (form is not null)
        {
            form.Elements.Remove("/SigFlags");
        }

        document.Internals.Catalog.Elements.Remove("/Perms");

        void Walk(PdfArray? fields, string inheritedType)
        {
            if (fields is null)
            {
                return;
            }

            foreach (PdfItem item in fields)
            {
                // The seen set stops a field reached twice, or a Kids cycle, from being walked
                // again.
                if (Resolve(item) is not PdfDictionary field || !seen.Add(field))
                {
                    continue;
                }

                string type = field.Elements.GetName("/FT");
                // A field with no /FT takes its type from its parent, so widget kids of a
                // signature field are cleared as well.
                if (type.Length == 0)
                {
                    type = inheritedType;
                }

                if (type == "/Sig")
                {
                    field.Elements.Remove("/V");
                }

                Walk(field.Elements.GetArray("/Kids"), type);
            }
        }
    }

    /// <summary>
    /// Flate-compresses streams that have no filter, and merges duplicate streams by
    /// pointing every reference at one shared copy.
    /// </summary>
    /// <param name="document">
    /// The document.
    /// </param>
    /// <param name="ct">
    /// Cancels between streams.
    /// </param>
    private static void CompactStreams(PdfDocument document, CancellationToken ct)
    {
        long sinceGc = 0;
        Dictionary<string, List<PdfDictionary>> byHash = [];
        Dictionary<PdfObjectID, PdfReference> replacements = [];
        foreach (PdfDictionary dictionary in document.Internals.GetAllObjects().OfType<PdfDictionary>())
        {
            ct.ThrowIfCancellationRequested();
            // Streams with /F keep their data in another file, so they are neither re-encoded nor
            // merged.
            if (dictionary.Stream is not { } stream || dictionary.Elements.ContainsKey("/F"))
            {
                // External streams carry their payload outside the PDF; hashing or
                // re-encoding them would silently change what the file references.
                continue;
            }

            if (!dictionary.Elements.ContainsKey("/Filter"))
            {
                // Account for the input and output buffers, both of which are already
                // reachable and therefore not something a mid-copy collection can free.
                sinceGc += stream.Length;
                byte[] flated = Flate(stream.Value);
                // Flate output is kept only when strictly smaller, so an incompressible stream
                // stays unfiltered.
                if (flated.Length < stream.Length)
                {
                    stream.Value = flated;
                    dictionary.Elements.SetName("/Filter", "/FlateDecode");
                }

                if (sinceGc >= 16 * 1024 * 1024)
                {
                    GC.Collect(2, GCCollectionMode.Forced, blocking: true);
                    sinceGc = 0;
                }
            }

            // Only indirect objects can be referenced, so only they can stand in for or be
            // replaced by a duplicate.
            if (dictionary.Reference is null)
            {
                // A direct dictionary is not referenced from elsewhere, so it is never
                // folded away.
                continue;
            }

            // The hash only picks a bucket. The full byte and dictionary comparison below decides
            // equality, so a hash collision never merges different streams.
            string hash = Convert.ToHexString(SHA256.HashData(stream.Value));
            if (!byHash.TryGetValue(hash, out var others))
            {
                byHash[hash] = others = [];
            }

            // This runs after the Flate step, so both streams are compared in their final
            // encoding.
            PdfDictionary? duplicate = others.FirstOrDefault(other =>
                SameDictionary(dictionary, other)
                    && stream.Value.AsSpan().SequenceEqual(other.Stream!.Value));
            if (duplicate is null)
            {
                others.Add(dictionary);
            }
            else
            {
                // The first stream seen with given content is the one kept, and later copies map
                // to it by object ID.
                replacements[dictionary.Internals.ObjectID] = duplicate.Reference!;
            }
        }

        // Point every reference to a folded-away duplicate at the kept copy.
        HashSet<PdfObject> seen = [];
        foreach (PdfObject obj in document.Internals.GetAllObjects())
        {
            Replace(obj);
        }

        void Replace(PdfItem item)
        {
            if (item is not PdfObject obj || !seen.Add(obj))
            {
                return;
            }

            if (obj is PdfDictionary dict)
            {
                // The keys are copied to an array because the loop assigns into the dictionary
                // while iterating.
                foreach (string key in dict.Elements.Keys.ToArray())
                {
                    PdfItem value = dict.Elements[key];
                    // A replaced reference is not followed, since its target is dropped in favour
                    // of the kept copy.
                    if (value is PdfReference r && replacements.TryGetValue(r.ObjectID, out var target))
                    {
                        dict.Elements[key] = target;
                    }
                    else
                    {
                        Replace(value);
                    }
                }
            }
            else if (obj is PdfArray array)
            {
                for (int i = 0; i < array.Elements.Count; i++)
                {
                    PdfItem value = array.Elements[i];
                    if (value is PdfReference r && replacements.TryGetValue(r.ObjectID, out var target))
                    {
                        array.Elements[i] = target;
                    }
                    else
                    {
                        Replace(value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// /Length is ignored because equal stream bytes already imply equal lengths.
    /// </summary>
    private static bool SameDictionary(PdfDictionary a, PdfDictionary b)
    {
        return a.Elements.Keys.Where(k => k != "/Length")
            .Order()
            .SequenceEqual(b.Elements.Keys.Where(k => k != "/Length").Order())
            && a.Elements.Keys.Where(k => k != "/Length").All(k => Same(a.Elements[k], b.Elements[k]));
    }

    private static bool Same(PdfItem? a, PdfItem? b)
    {
        return a switch
        {
            null => b is null,
            _ when b is null => false,
            PdfReference left when b is PdfReference right => left.ObjectID == right.ObjectID,
            PdfArray left when b is PdfArray right =>
                left.Elements.Count == right.Elements.Count
                    && left.Elements.Zip(right.Elements).All(p => Same(p.First, p.Second)),
            PdfDictionary left when b is PdfDictionary right =>
                left.Stream is null && right.Stream is null && SameDictionary(left, right),
            _ => a.GetType() == b.GetType() && a.ToString() == b.ToString(),
        };
    }

    /// <summary>
    /// <see cref="ZLibStream"/> at <see cref="CompressionLevel.SmallestSize"/>.
    /// </summary>
    /// <param name="bytes">
    /// The buffer.
    /// </param>
    /// <returns>
    /// The compressed buffer.
    /// </returns>
    internal static byte[] Flate(byte[] bytes)
    {
        using MemoryStream ms = new();
        // The ZLibStream must be disposed before ToArray so the final block and checksum are
        // written into ms.
        using (ZLibStream z = new(ms, CompressionLevel.SmallestSize, leaveOpen: true))
        {
            z.Write(bytes);
        }

        return ms.ToArray();
    }
}
