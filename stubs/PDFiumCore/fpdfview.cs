// Stand-in for the PDFiumCore NuGet binding, which is not served: P/Invoke declarations for the
// fpdfview.h functions this project calls, bound to the native "pdfium" library that the
// bblanchon.PDFium.Linux / .Win32 packages ship. Only the called functions are declared.
using System.Runtime.InteropServices;

// The class names follow the PDFium headers, as PDFiumCore has them.
#pragma warning disable CS8981

namespace PDFiumCore;

/// <summary>FPDF_FILEACCESS: the reader PDFium pulls the document's bytes through.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct FPDF_FILEACCESS
{
	public CULong m_FileLen;
	public delegate* unmanaged[Cdecl]<IntPtr, CULong, byte*, CULong, int> m_GetBlock;
	public IntPtr m_Param;
}

/// <summary>FS_SIZEF: a page size in points.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct FS_SIZEF
{
	public float width;
	public float height;
}

public static unsafe class fpdfview
{
	private const string Library = "pdfium";

	public const int FPDF_ERR_SUCCESS = 0, FPDF_ERR_UNKNOWN = 1, FPDF_ERR_FILE = 2, FPDF_ERR_FORMAT = 3,
		FPDF_ERR_PASSWORD = 4, FPDF_ERR_SECURITY = 5, FPDF_ERR_PAGE = 6;
	public const int FPDF_ANNOT = 0x01;
	public const int FPDFBitmap_BGRA = 4;

	[DllImport(Library)] public static extern void FPDF_InitLibrary();
	[DllImport(Library)] public static extern IntPtr FPDF_LoadCustomDocument(FPDF_FILEACCESS* access, [MarshalAs(UnmanagedType.LPUTF8Str)] string? password);
	[DllImport(Library)] public static extern void FPDF_CloseDocument(IntPtr document);
	[DllImport(Library)] public static extern CULong FPDF_GetLastError();
	[DllImport(Library)] public static extern int FPDF_GetPageCount(IntPtr document);
	[DllImport(Library)] public static extern int FPDF_GetSecurityHandlerRevision(IntPtr document);
	[DllImport(Library)] public static extern int FPDF_GetPageSizeByIndexF(IntPtr document, int index, FS_SIZEF* size);
	[DllImport(Library)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
	[DllImport(Library)] public static extern void FPDF_ClosePage(IntPtr page);
	[DllImport(Library)] public static extern float FPDF_GetPageWidthF(IntPtr page);
	[DllImport(Library)] public static extern float FPDF_GetPageHeightF(IntPtr page);
	[DllImport(Library)] public static extern int FPDF_PageToDevice(IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, double pageX, double pageY, int* deviceX, int* deviceY);
	[DllImport(Library)] public static extern int FPDF_DeviceToPage(IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int deviceX, int deviceY, double* pageX, double* pageY);
	[DllImport(Library)] public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, void* firstScan, int stride);
	[DllImport(Library)] public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
	[DllImport(Library)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
	[DllImport(Library)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
}
