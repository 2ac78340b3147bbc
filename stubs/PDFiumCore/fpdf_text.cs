// Stand-in for the PDFiumCore NuGet binding, which is not served: P/Invoke declarations for the
// fpdf_text.h functions this project calls, bound to the native "pdfium" library of the
// bblanchon.PDFium packages.
using System.Runtime.InteropServices;

// The class names follow the PDFium headers, as PDFiumCore has them.
#pragma warning disable CS8981

namespace PDFiumCore;

public static unsafe class fpdf_text
{
	private const string Library = "pdfium";

	[DllImport(Library)] public static extern IntPtr FPDFText_LoadPage(IntPtr page);
	[DllImport(Library)] public static extern void FPDFText_ClosePage(IntPtr textPage);
	[DllImport(Library)] public static extern int FPDFText_CountChars(IntPtr textPage);
	[DllImport(Library)] public static extern uint FPDFText_GetUnicode(IntPtr textPage, int index);
	[DllImport(Library)] public static extern int FPDFText_GetText(IntPtr textPage, int start, int count, ushort* result);
	[DllImport(Library)] public static extern int FPDFText_GetCharIndexAtPos(IntPtr textPage, double x, double y, double xTolerance, double yTolerance);
	[DllImport(Library)] public static extern int FPDFText_CountRects(IntPtr textPage, int start, int count);
	[DllImport(Library)] public static extern int FPDFText_GetRect(IntPtr textPage, int index, double* left, double* top, double* right, double* bottom);
	[DllImport(Library)] public static extern IntPtr FPDFText_FindStart(IntPtr textPage, [MarshalAs(UnmanagedType.LPWStr)] string findWhat, CULong flags, int startIndex);
	[DllImport(Library)] public static extern int FPDFText_FindNext(IntPtr handle);
	[DllImport(Library)] public static extern int FPDFText_GetSchResultIndex(IntPtr handle);
	[DllImport(Library)] public static extern int FPDFText_GetSchCount(IntPtr handle);
	[DllImport(Library)] public static extern void FPDFText_FindClose(IntPtr handle);
}
