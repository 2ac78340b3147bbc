// Stand-in for the PDFiumCore NuGet binding, which is not served: P/Invoke declarations for the
// fpdf_save.h function this project calls, bound to the native "pdfium" library of the
// bblanchon.PDFium packages.
using System.Runtime.InteropServices;

// The class names follow the PDFium headers, as PDFiumCore has them.
#pragma warning disable CS8981

namespace PDFiumCore;

/// <summary>FPDF_FILEWRITE: the writer PDFium pushes a saved document through. Version is 1.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct FPDF_FILEWRITE
{
	public int version;
	public delegate* unmanaged[Cdecl]<FPDF_FILEWRITE*, void*, CULong, int> WriteBlock;
}

public static unsafe class fpdf_save
{
	public const uint FPDF_INCREMENTAL = 1, FPDF_NO_INCREMENTAL = 2, FPDF_REMOVE_SECURITY = 3;

	[DllImport("pdfium")] public static extern int FPDF_SaveAsCopy(IntPtr document, FPDF_FILEWRITE* fileWrite, uint flags);
}
