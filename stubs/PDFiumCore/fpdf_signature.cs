// Stand-in for the PDFiumCore NuGet binding, which is not served: P/Invoke declarations for the
// fpdf_signature.h functions this project calls, bound to the native "pdfium" library of the
// bblanchon.PDFium packages.
using System.Runtime.InteropServices;

// The class names follow the PDFium headers, as PDFiumCore has them.
#pragma warning disable CS8981

namespace PDFiumCore;

public static unsafe class fpdf_signature
{
	private const string Library = "pdfium";

	[DllImport(Library)] public static extern int FPDF_GetSignatureCount(IntPtr document);
	[DllImport(Library)] public static extern IntPtr FPDF_GetSignatureObject(IntPtr document, int index);
	[DllImport(Library)] public static extern CULong FPDFSignatureObj_GetContents(IntPtr signature, void* buffer, CULong length);
	[DllImport(Library)] public static extern int FPDFSignatureObj_GetByteRange(IntPtr signature, int* buffer, CULong length);
	[DllImport(Library)] public static extern CULong FPDFSignatureObj_GetSubFilter(IntPtr signature, byte* buffer, CULong length);
	[DllImport(Library)] public static extern CULong FPDFSignatureObj_GetReason(IntPtr signature, void* buffer, CULong length);
	[DllImport(Library)] public static extern CULong FPDFSignatureObj_GetTime(IntPtr signature, byte* buffer, CULong length);
}
