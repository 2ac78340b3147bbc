using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using MeldeRio.Windows.Office.Jobs;
using PDFiumCore;

namespace MeldeRio.Windows.Office.Pdf;

/// <summary>
/// One PDF opened in PDFium. Every native call runs under <see cref="PdfiumLibrary.Gate"/>, since
/// PDFium is not thread-safe. Points and rects handed in or out are in page view space: points of
/// the page as displayed, origin top-left, y pointing down.
/// </summary>
public sealed unsafe class PdfiumDocument : IDisposable
{
	// Page coordinates go through PDFium's integer device mapping at this many units per point.
	private const int Scale = 100;
	private readonly string _path;
	private readonly FileStream _file;
	/// <summary>
	/// A handle to _file. It goes into m_Param so GetBlock can find the stream, and it is freed in
	/// Dispose.
	/// </summary>
	private GCHandle _self;
	/// <summary>
	/// Allocated once and reused by every reload in TrimCache. PDFium reads through it until the
	/// document is closed.
	/// </summary>
	private FPDF_FILEACCESS* _access;
	private IntPtr _document;

	private PdfiumDocument(string path, FileStream file)
	{
		_path = path;
		_file = file;
	}

	/// <summary>
	/// Opens the file, keeping it open read-only until Dispose. A file that needs a password gives
	/// PasswordRequired, or WrongPassword when one was given; a damaged file gives Damaged. A missing
	/// or unreadable file throws its IOException.
	/// </summary>
	public static PdfiumDocument Open(string path, string? password = null)
	{
		path = Path.GetFullPath(path);
		// Others may still read, rename or delete the file while it is open here.
		var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
		var document = new PdfiumDocument(path, file);
		try
		{
			document.Load(password);
			return document;
		}
		catch
		{
			// A failed load frees the stream, the handle and the native struct at once.
			document.Dispose();
			throw;
		}
	}

	public int PageCount => Call(() => fpdfview.FPDF_GetPageCount(_document));

	/// <summary>
	/// A revision of -1 means the file has no security handler.
	/// </summary>
	public bool IsEncrypted => Call(() => fpdfview.FPDF_GetSecurityHandlerRevision(_document) != -1);

	public int SignatureCount => Call(() => fpdf_signature.FPDF_GetSignatureCount(_document));

	/// <summary>The page size in points, as displayed (after the page's own rotation).</summary>
	public SizeF PageSize(int page) => Call(() =>
	{
		FS_SIZEF size;
		if (fpdfview.FPDF_GetPageSizeByIndexF(_document, page, &size) == 0)
			throw new OfficeException(OfficeErrorKind.Damaged, _path);
		return new SizeF(size.width, size.height);
	});

	public string GetText(int page) => WithText(page, (_, text) =>
	{
		var count = fpdf_text.FPDFText_CountChars(text);
		return count <= 0 ? string.Empty : Text(text, 0, count);
	});

	/// <summary>Renders the page at dpi on white; pixels = points / 72 * dpi.</summary>
	public RenderedPage Render(int page, double dpi, bool renderAnnotations = true,
		CancellationToken token = default, IReadOnlySet<string>? hiddenMarks = null)
	{
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(dpi);
		token.ThrowIfCancellationRequested();
		return WithPage(page, handle =>
		{
			// Points to pixels at 72 points per inch. For example, a 612-point width at 150 dpi
			// gives 612 * 150 / 72 = 1275 px. The result is never less than 1 px.
			var width = Math.Max(1, (int)Math.Round(fpdfview.FPDF_GetPageWidthF(handle) * dpi / 72));
			var height = Math.Max(1, (int)Math.Round(fpdfview.FPDF_GetPageHeightF(handle) * dpi / 72));
			var stride = width * 4;
			// The product is taken as long, so stride * height cannot wrap around int.
			var pixels = new byte[(long)stride * height];
			// Marks are hidden only when annotations are drawn at all.
			var hidden = hiddenMarks is { Count: > 0 } && renderAnnotations ? Hide(handle, hiddenMarks) : [];
			try
			{
				token.ThrowIfCancellationRequested();
				fixed (byte* scan = pixels)
				{
					// The bitmap draws straight into the pinned pixels array, so it must be
					// destroyed before the fixed block ends.
					var bitmap = fpdfview.FPDFBitmap_CreateEx(width, height, fpdfview.FPDFBitmap_BGRA, scan, stride);
					if (bitmap == IntPtr.Zero) throw new OutOfMemoryException();
					try
					{
						// Fills opaque white first, so transparent page areas come out white.
						fpdfview.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
						fpdfview.FPDF_RenderPageBitmap(bitmap, handle, 0, 0, width, height, 0, renderAnnotations ? fpdfview.FPDF_ANNOT : 0);
					}
					finally { fpdfview.FPDFBitmap_Destroy(bitmap); }
				}
			}
			finally
			{
				// The hidden flag was set in memory only and goes back, so the next render shows
				// those marks again unless asked otherwise.
				foreach (var (index, flags) in hidden)
				{
					// The annotation is fetched again by index, because Hide closed its handles.
					var annotation = fpdf_annot.FPDFPage_GetAnnot(handle, index);
					if (annotation == IntPtr.Zero) continue;
					fpdf_annot.FPDFAnnot_SetFlags(annotation, flags);
					fpdf_annot.FPDFPage_CloseAnnot(annotation);
				}
			}
			// A cancel that arrives during the render still drops the result.
			token.ThrowIfCancellationRequested();
			return new RenderedPage(width, height, stride, pixels);
		});
	}

	/// <summary>
	/// A copy of the whole file without its encryption. A copy above maxBytes is refused with
	/// <see cref="PdfFile.SizeMessage"/>.
	/// </summary>
	public byte[] UnencryptedCopy(long maxBytes) => Call(() =>
	{
		var sink = new CopySink { Max = maxBytes };
		var handle = GCHandle.Alloc(sink);
		try
		{
			var writer = new CopyWriter
			{
				Write = new FPDF_FILEWRITE { version = 1, WriteBlock = &WriteBlock },
				Sink = GCHandle.ToIntPtr(handle),
			};
			var saved = fpdf_save.FPDF_SaveAsCopy(_document, &writer.Write, fpdf_save.FPDF_REMOVE_SECURITY) != 0;
			// TooLarge is checked first. A block refused by WriteBlock makes the save fail, and
			// that failure must read as the size refusal, not as Damaged.
			if (sink.TooLarge) throw new OfficeException(OfficeErrorKind.Unsupported, _path, null, PdfFile.SizeMessage);
			if (!saved) throw new OfficeException(OfficeErrorKind.Damaged, _path);
			return sink.Stream.ToArray();
		}
		finally { handle.Free(); }
	});

	/// <summary>Drops PDFium's page caches by closing the document and opening it again.</summary>
	public void TrimCache(string? password)
	{
		lock (PdfiumLibrary.Gate)
		{
			ObjectDisposedException.ThrowIf(_document == IntPtr.Zero, this);
			// Close and reload happen under one lock, so no other call sees the zero handle. If
			// Load throws, the handle stays zero and later calls throw ObjectDisposedException.
			fpdfview.FPDF_CloseDocument(_document);
			_document = IntPtr.Zero;
			Load(password);
		}
	}

	internal IEnumerable<PdfiumSignature> ReadSignatures() => Call(() =>
	{
		var signatures = new List<PdfiumSignature>();
		var count = fpdf_signature.FPDF_GetSignatureCount(_document);
		for (int index = 0; index < count; index++)
		{
			var signature = fpdf_signature.FPDF_GetSignatureObject(_document, index);
			if (signature == IntPtr.Zero) continue;
			// A first call with no buffer gives the size in bytes. A second call fills a buffer of
			// that size.
			var contents = new byte[(int)fpdf_signature.FPDFSignatureObj_GetContents(signature, null, default).Value];
			fixed (byte* buffer = contents) fpdf_signature.FPDFSignatureObj_GetContents(signature, buffer, new CULong((nuint)contents.Length));
			// A negative count from PDFium gives an empty range.
			var range = new int[Math.Max(0, fpdf_signature.FPDFSignatureObj_GetByteRange(signature, null, default))];
			fixed (int* buffer = range) fpdf_signature.FPDFSignatureObj_GetByteRange(signature, buffer, new CULong((nuint)range.Length));
			var subFilter = Ascii(length => fpdf_signature.FPDFSignatureObj_GetSubFilter(signature, null, length), (buffer, length) => fpdf_signature.FPDFSignatureObj_GetSubFilter(signature, (byte*)buffer, length));
			var time = Ascii(length => fpdf_signature.FPDFSignatureObj_GetTime(signature, null, length), (buffer, length) => fpdf_signature.FPDFSignatureObj_GetTime(signature, (byte*)buffer, length));
			var reasonBytes = new byte[(int)fpdf_signature.FPDFSignatureObj_GetReason(signature, null, default).Value];
			fixed (byte* buffer = reasonBytes) fpdf_signature.FPDFSignatureObj_GetReason(signature, buffer, new CULong((nuint)reasonBytes.Length));
			// The reason is UTF-16, with its closing NUL trimmed.
			var reason = Encoding.Unicode.GetString(reasonBytes).TrimEnd('\0');
			signatures.Add(new PdfiumSignature(range, contents, subFilter, reason, time));
		}
		return signatures;
	});

	/// <summary>Maps a rect in PDF user space (origin bottom-left) into page view space.</summary>
	public PdfTextRect? DisplayRect(int page, double left, double bottom, double right, double top) =>
		WithPage(page, handle => ToView(handle, left, top, right, bottom));

	/// <summary>Every case-insensitive match of query on the page, one hit per match.</summary>
	public IEnumerable<PdfSearchHit> Search(int page, string query, CancellationToken token = default)
	{
		var hits = new List<PdfSearchHit>();
		// An empty query finds nothing, and no search is started in PDFium.
		if (string.IsNullOrEmpty(query)) return hits;
		WithText(page, (handle, text) =>
		{
			var search = fpdf_text.FPDFText_FindStart(text, query, default, 0);
			if (search == IntPtr.Zero) return 0;
			try
			{
				while (fpdf_text.FPDFText_FindNext(search) != 0)
				{
					token.ThrowIfCancellationRequested();
					var start = fpdf_text.FPDFText_GetSchResultIndex(search);
					var count = fpdf_text.FPDFText_GetSchCount(search);
					hits.Add(new PdfSearchHit(page, start, count, Rects(handle, text, start, count)));
				}
			}
			finally { fpdf_text.FPDFText_FindClose(search); }
			return 0;
		});
		return hits;
	}

	/// <summary>The text and boxes of count characters from start; count may run past the end.</summary>
	public PdfTextSelection GetTextRange(int page, int start, int count) => WithText(page, (handle, text) => Range(handle, text, start, count));

	/// <summary>The word under the view point, or an empty selection where there is none.</summary>
	public PdfTextSelection SelectWord(int page, double x, double y) => WithText(page, (handle, text) =>
	{
		// A point within 4 points of a character still picks it.
		var index = CharAt(handle, text, x, y, 4);
		if (index < 0 || !IsWordChar(text, index)) return Range(handle, text, 0, 0);
		int first = index, last = index;
		var total = fpdf_text.FPDFText_CountChars(text);
		while (first > 0 && IsWordChar(text, first - 1)) first--;
		while (last + 1 < total && IsWordChar(text, last + 1)) last++;
		return Range(handle, text, first, last - first + 1);
	});

	/// <summary>The index of the character at the view point within tolerance points, or -1.</summary>
	public int CharIndexAtPoint(int page, double x, double y, double tolerance) =>
		WithText(page, (handle, text) => CharAt(handle, text, x, y, tolerance));

	public void Dispose()
	{
		lock (PdfiumLibrary.Gate)
		{
			// Dispose may run twice. The native document is closed before the stream it reads
			// from.
			if (_document != IntPtr.Zero) fpdfview.FPDF_CloseDocument(_document);
			_document = IntPtr.Zero;
			if (_access != null) NativeMemory.Free(_access);
			_access = null;
			if (_self.IsAllocated) _self.Free();
		}
		_file.Dispose();
	}

	private void Load(string? password)
	{
		PdfiumLibrary.EnsureInitialized();
		lock (PdfiumLibrary.Gate)
		{
			if (!_self.IsAllocated) _self = GCHandle.Alloc(_file);
			if (_access == null)
			{
				_access = (FPDF_FILEACCESS*)NativeMemory.AllocZeroed((nuint)sizeof(FPDF_FILEACCESS));
				// The length is read once, at first load. A file that grows later is not seen.
				_access->m_FileLen = new CULong((nuint)_file.Length);
				_access->m_GetBlock = &GetBlock;
				_access->m_Param = GCHandle.ToIntPtr(_self);
			}
			_document = fpdfview.FPDF_LoadCustomDocument(_access, password);
			if (_document != IntPtr.Zero) return;
			// A wrong or missing password is told apart only by whether one was given.
			throw (int)fpdfview.FPDF_GetLastError().Value switch
			{
				fpdfview.FPDF_ERR_PASSWORD => new OfficeException(string.IsNullOrEmpty(password) ? OfficeErrorKind.PasswordRequired : OfficeErrorKind.WrongPassword, _path),
				fpdfview.FPDF_ERR_SECURITY => new OfficeException(OfficeErrorKind.Unsupported, _path),
				fpdfview.FPDF_ERR_FILE => new IOException($"PDFium could not read {_path}."),
				_ => new OfficeException(OfficeErrorKind.Damaged, _path),
			};
		}
	}

	private T Call<T>(Func<T> read)
	{
		lock (PdfiumLibrary.Gate)
		{
			ObjectDisposedException.ThrowIf(_document == IntPtr.Zero, this);
			return read();
		}
	}

	private T WithPage<T>(int page, Func<IntPtr, T> read) => Call(() =>
	{
		var handle = fpdfview.FPDF_LoadPage(_document, page);
		if (handle == IntPtr.Zero)
		{
			// A negative page becomes a large uint and fails this check too. A valid index whose
			// page will not load is reported as Damaged.
			ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual((uint)page, (uint)fpdfview.FPDF_GetPageCount(_document), nameof(page));
			throw new OfficeException(OfficeErrorKind.Damaged, _path);
		}
		try { return read(handle); }
		finally { fpdfview.FPDF_ClosePage(handle); }
	});

	private T WithText<T>(int page, Func<IntPtr, IntPtr, T> read) => WithPage(page, handle =>
	{
		var text = fpdf_text.FPDFText_LoadPage(handle);
		if (text == IntPtr.Zero) throw new OfficeException(OfficeErrorKind.Damaged, _path);
		try { return read(handle, text); }
		finally { fpdf_text.FPDFText_ClosePage(text); }
	});

	private static List<(int Index, int Flags)> Hide(IntPtr page, IReadOnlySet<string> names)
	{
		var hidden = new List<(int, int)>();
		var count = fpdf_annot.FPDFPage_GetAnnotCount(page);
		// 256 UTF-16 units. A name that does not fit is skipped, and its mark stays visible.
		var buffer = new ushort[256];
		for (int index = 0; index < count; index++)
		{
			var annotation = fpdf_annot.FPDFPage_GetAnnot(page, index);
			if (annotation == IntPtr.Zero) continue;
			try
			{
				string name;
				fixed (ushort* chars = buffer)
				{
					// The length is in bytes and counts the closing NUL.
					var bytes = (int)fpdf_annot.FPDFAnnot_GetStringValue(annotation, "NM", chars, new CULong((nuint)(buffer.Length * 2))).Value;
					if (bytes < 2 || bytes > buffer.Length * 2) continue;
					// Bytes to characters without the NUL. For example, 10 bytes give 4
					// characters.
					name = new string((char*)chars, 0, bytes / 2 - 1);
				}
				if (!names.Contains(name)) continue;
				var flags = fpdf_annot.FPDFAnnot_GetFlags(annotation);
				fpdf_annot.FPDFAnnot_SetFlags(annotation, flags | fpdf_annot.FPDF_ANNOT_FLAG_HIDDEN);
				// The original flags are kept, so Render can put them back.
				hidden.Add((index, flags));
			}
			finally { fpdf_annot.FPDFPage_CloseAnnot(annotation); }
		}
		return hidden;
	}

	private static string Text(IntPtr text, int start, int count)
	{
		if (count <= 0) return string.Empty;
		// One more for the NUL that FPDFText_GetText writes and counts. For example, 5 characters
		// return 6.
		var buffer = new ushort[count + 1];
		fixed (ushort* chars = buffer)
		{
			var written = fpdf_text.FPDFText_GetText(text, start, count, chars);
			return written <= 1 ? string.Empty : new string((char*)chars, 0, written - 1);
		}
	}

	private static PdfTextSelection Range(IntPtr page, IntPtr text, int start, int count)
	{
		var total = fpdf_text.FPDFText_CountChars(text);
		start = Math.Clamp(start, 0, Math.Max(0, total));
		// The count is cut at the end of the page. With 10 characters, start 8 and count 5 give a
		// count of 2.
		count = (int)Math.Clamp((long)count, 0, total - start);
		return new PdfTextSelection(start, count, Text(text, start, count), count == 0 ? [] : Rects(page, text, start, count));
	}

	private static IReadOnlyList<PdfTextRect> Rects(IntPtr page, IntPtr text, int start, int count)
	{
		var rects = new List<PdfTextRect>();
		var total = fpdf_text.FPDFText_CountRects(text, start, count);
		for (int index = 0; index < total; index++)
		{
			double left, top, right, bottom;
			if (fpdf_text.FPDFText_GetRect(text, index, &left, &top, &right, &bottom) == 0) continue;
			if (ToView(page, left, top, right, bottom) is { } rect) rects.Add(rect);
		}
		return rects;
	}

	private static int CharAt(IntPtr page, IntPtr text, double x, double y, double tolerance)
	{
		var (width, height) = DeviceSize(page);
		double pageX, pageY;
		// Device space is the page at 100 units per point, so a view point is resolved to 0.01 pt.
		if (fpdfview.FPDF_DeviceToPage(page, 0, 0, width, height, 0, (int)Math.Round(x * Scale), (int)Math.Round(y * Scale), &pageX, &pageY) == 0) return -1;
		var index = fpdf_text.FPDFText_GetCharIndexAtPos(text, pageX, pageY, tolerance, tolerance);
		return index < 0 ? -1 : index;
	}

	/// <summary>
	/// Maps a rect in user space into view space through the same mapping PDFium renders with, so
	/// the page's crop box and own rotation are honoured.
	/// </summary>
	private static PdfTextRect? ToView(IntPtr page, double left, double top, double right, double bottom)
	{
		var (width, height) = DeviceSize(page);
		int x1, y1, x2, y2;
		if (fpdfview.FPDF_PageToDevice(page, 0, 0, width, height, 0, left, top, &x1, &y1) == 0 ||
			fpdfview.FPDF_PageToDevice(page, 0, 0, width, height, 0, right, bottom, &x2, &y2) == 0) return null;
		// Min and Abs keep the rect upright when the page's rotation swaps its corners.
		return new PdfTextRect(Math.Min(x1, x2) / (double)Scale, Math.Min(y1, y2) / (double)Scale,
			Math.Abs(x2 - x1) / (double)Scale, Math.Abs(y2 - y1) / (double)Scale);
	}

	/// <summary>
	/// For example, a 612 x 792 point page maps to 61200 x 79200 device units.
	/// </summary>
	private static (int Width, int Height) DeviceSize(IntPtr page) =>
		((int)Math.Round(fpdfview.FPDF_GetPageWidthF(page) * Scale), (int)Math.Round(fpdfview.FPDF_GetPageHeightF(page) * Scale));

	private static string Ascii(Func<CULong, CULong> measure, Func<IntPtr, CULong, CULong> read)
	{
		var bytes = new byte[(int)measure(default).Value];
		if (bytes.Length == 0) return string.Empty;
		fixed (byte* buffer = bytes) read((IntPtr)buffer, new CULong((nuint)bytes.Length));
		return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
	}

	[UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
	private static int GetBlock(IntPtr param, CULong position, byte* buffer, CULong size)
	{
		try
		{
			var file = (FileStream)GCHandle.FromIntPtr(param).Target!;
			// A block too large for int throws. The throw is caught below and reported to PDFium
			// as a failed read.
			var span = new Span<byte>(buffer, checked((int)size.Value));
			file.Position = checked((long)position.Value);
			// A short read throws, so a block past the end fails instead of coming back partly
			// filled.
			file.ReadExactly(span);
			return 1;
		}
		catch (Exception) { return 0; } // an exception must not cross into native code
	}

	[UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
	private static int WriteBlock(FPDF_FILEWRITE* self, void* data, CULong size)
	{
		var sink = (CopySink)GCHandle.FromIntPtr(((CopyWriter*)self)->Sink).Target!;
		// The block that would pass Max is refused. With Max 100, 90 bytes written and a 20-byte
		// block, the block is refused.
		if (sink.Stream.Length + (long)size.Value > sink.Max) { sink.TooLarge = true; return 0; }
		sink.Stream.Write(new ReadOnlySpan<byte>(data, checked((int)size.Value)));
		return 1;
	}

	/// <summary>PDFium hands WriteBlock the FPDF_FILEWRITE pointer; the sink follows it.</summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct CopyWriter
	{
		/// <summary>
		/// Write must stay the first field, so the FPDF_FILEWRITE pointer PDFium hands back is also
		/// the CopyWriter pointer.
		/// </summary>
		public FPDF_FILEWRITE Write;
		public IntPtr Sink;
	}

	private sealed class CopySink
	{
		public readonly MemoryStream Stream = new();
		public long Max;
		public bool TooLarge;
	}

	private static bool IsWordChar(IntPtr text, int index)
	{
		var code = fpdf_text.FPDFText_GetUnicode(text, index);
		// Code points outside the BMP count as word characters, up to 0x10FFFF.
		return code <= char.MaxValue ? char.IsLetterOrDigit((char)code) || code is '_' or '\'' : code <= 0x10FFFF;
	}
}
