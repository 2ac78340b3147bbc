using System.Runtime.InteropServices;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>The user32/gdi32 calls the screen capture, the recorder's frame grabber and the overlays make.</summary>
internal static class NativeMethods
{
    /// <summary>DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2.</summary>
    public static readonly nint DpiAwarenessPerMonitorV2 = -4;
    /// <summary>HWND_TOPMOST.</summary>
    public static readonly nint HwndTopmost = -1;

    /// <summary>
    /// CaptureBlt is ORed with SrcCopy so BitBlt also copies layered windows, which a plain copy
    /// from the screen DC leaves out.
    /// </summary>
    public const uint SrcCopy = 0x00CC0020;
    public const uint CaptureBlt = 0x40000000;
    /// <summary>
    /// HalfTone is the stretch mode for scaled copies; after setting it, SetBrushOrgEx must be
    /// called to reset the brush origin before StretchBlt.
    /// </summary>
    public const int HalfTone = 4;
    public const int CursorShowing = 0x00000001;
    public const int DiNormal = 0x0003;

    [StructLayout(LayoutKind.Sequential)]
    public struct CursorInfo
    {
        /// <summary>
        /// Size must hold the struct size before GetCursorInfo is called, or the call fails.
        /// </summary>
        public int Size;
        public int Flags;
        public nint Handle;
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IconInfo
    {
        /// <summary>
        /// GetIconInfo creates MaskBitmap and ColorBitmap; the caller owns both and frees them with
        /// DeleteObject. ColorBitmap is zero for monochrome cursors.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)] public bool Icon;
        public int XHotspot;
        public int YHotspot;
        public nint MaskBitmap;
        public nint ColorBitmap;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MonitorInfo
    {
        /// <summary>
        /// Size must be set before GetMonitorInfo. The monitor rectangle comes first, then the work
        /// area, in this order.
        /// </summary>
        public int Size;
        public int Left, Top, Right, Bottom;
        public int WorkLeft, WorkTop, WorkRight, WorkBottom;
        public uint Flags;
    }

    public delegate bool MonitorEnumProc(nint monitor, nint hdc, nint rect, nint data);

    [DllImport("user32.dll")]
    public static extern nint SetThreadDpiAwarenessContext(nint context);

    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int index);

    /// <summary>
    /// Every DC taken with GetDC must go back through ReleaseDC with the same window handle.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern nint GetDC(nint hwnd);

    [DllImport("user32.dll")]
    public static extern int ReleaseDC(nint hwnd, nint hdc);

    [DllImport("gdi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool BitBlt(nint target, int x, int y, int width, int height, nint source, int sourceX, int sourceY, uint rop);

    [DllImport("gdi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool StretchBlt(nint target, int x, int y, int width, int height, nint source,
        int sourceX, int sourceY, int sourceWidth, int sourceHeight, uint rop);

    [DllImport("gdi32.dll")]
    public static extern int SetStretchBltMode(nint hdc, int mode);

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetBrushOrgEx(nint hdc, int x, int y, nint previous);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetCursorInfo(ref CursorInfo info);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetIconInfo(nint icon, out IconInfo info);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DrawIconEx(nint hdc, int x, int y, nint icon, int width, int height, int step, nint brush, int flags);

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteObject(nint handle);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumDisplayMonitors(nint hdc, nint clip, MonitorEnumProc callback, nint data);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetMonitorInfo(nint monitor, ref MonitorInfo info);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPos(nint hwnd, nint after, int x, int y, int width, int height, uint flags);
}
