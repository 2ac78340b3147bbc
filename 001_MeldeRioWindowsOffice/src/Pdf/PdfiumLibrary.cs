/*
 * Opens PDFium once, using a shared lock to guard the initialization flag. Rendering and text
 * extraction each open the file, run one reader, and dispose the document afterwards. Open or read
 * failures are rethrown as InvalidDataException.
 */
using System;
using System.IO;
using PDFiumCore;

namespace MeldeRio.Windows.Office.Pdf;

internal static class PdfiumLibrary
{
	internal static readonly object Gate = new();
	private static bool _initialized;

	internal static void EnsureInitialized()
	{
		lock (Gate)
		{
			if (_initialized)
			{
				return;
			}

			fpdfview.FPDF_InitLibrary();
			_initialized = true;
		}
	}

	internal static (int Width, int Height, byte[] Bgra) RenderPage(string path, int pageIndex, int dpi)
	{
		// A zero or negative dpi throws before the file is opened.
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(dpi);
		return WithDocument(path, document =>
		{
			var rendered = document.Render(pageIndex, dpi, true);
			return (rendered.Width, rendered.Height, rendered.Bgra);
		});
	}

	internal static string GetPageText(string path, int pageIndex) =>
		WithDocument(path, document => document.GetText(pageIndex));

	private static T WithDocument<T>(string path, Func<PdfiumDocument, T> read)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(path);
		try
		{
			using var document = PdfiumDocument.Open(path);
			return read(document);
		}
		catch (Exception exception) when (exception is Jobs.OfficeException or IOException)
		{
			throw new InvalidDataException("PDFium could not open or read document.", exception);
		}
	}
}
