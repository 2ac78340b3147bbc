// Stand-in for the PDFiumCore NuGet binding, which is not served: P/Invoke declarations for the
// fpdf_annot.h functions this project calls, bound to the native "pdfium" library of the
// bblanchon.PDFium packages.
using System.Runtime.InteropServices;

// The class names follow the PDFium headers, as PDFiumCore has them.
#pragma warning disable CS8981

namespace PDFiumCore;

public static unsafe class fpdf_annot
{
	private const string Library = "pdfium";

	public const int FPDF_ANNOT_FLAG_HIDDEN = 0x02;

	[DllImport(Library)] public static extern int FPDFPage_GetAnnotCount(IntPtr page);
	[DllImport(Library)] public static extern IntPtr FPDFPage_GetAnnot(IntPtr page, int index);
	[DllImport(Library)] public static extern void FPDFPage_CloseAnnot(IntPtr annotation);
	[DllImport(Library)] public static extern CULong FPDFAnnot_GetStringValue(IntPtr annotation, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, ushort* buffer, CULong length);
	[DllImport(Library)] public static extern int FPDFAnnot_GetFlags(IntPtr annotation);
	[DllImport(Library)] public static extern int FPDFAnnot_SetFlags(IntPtr annotation, int flags);
}
