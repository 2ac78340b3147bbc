using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using Native = MeldeRio.Windows.App.Screenshot.NativeMethods;

namespace MeldeRio.Windows.App.Recording;

/// <summary>Grabs the screen with the same GDI call the screenshot tool uses, and converts it to the bottom-up BGRA rows the encoder writes.</summary>
internal sealed class FrameGrabber : IDisposable
{
    private readonly Int32Rect _area;
    private readonly bool _cursor;
    private readonly CursorHighlight? _highlight;
    private readonly object _gate = new();
    private readonly Bitmap _bitmap;
    private readonly Graphics _graphics;
    private Int32Rect _source;

    public FrameGrabber(Int32Rect area, bool cursor, bool highlight = false)
    {
        if (area.Width <= 0 || area.Height <= 0)
            throw new ArgumentException("The recording area is empty.", nameof(area));
        _area = area;
        _source = area;
        _cursor = cursor;
        _bitmap = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb);
        _graphics = Graphics.FromImage(_bitmap);
        // The highlight is built last, after the bitmap and graphics exist, so a failure there
        // disposes those two before the exception escapes.
        try { _highlight = cursor && highlight ? new() : null; }
        catch { Dispose(); throw; }
    }

    public int Width => _area.Width;
    public int Height => _area.Height;
    /// <summary>What Grab writes, so the sinks size their buffer from a frame and cannot drift from it.</summary>
    public int ByteCount => Width * Height * 4;

    /// <summary>Freezes or resumes the ripple; callable from any thread, including one that never runs Grab.</summary>
    public void SetPaused(bool paused)
    {
        if (_highlight is not null) _highlight.Active = !paused;
    }

    /// <summary>Where GDI reads. An empty rect holds the last good rectangle instead: a momentary zero that reached Grab would clear the frame and feed an all black minute to the sinks.</summary>
    public Int32Rect Source
    {
        get { lock (_gate) return _source; }
        set
        {
            if (value.Width <= 0 || value.Height <= 0) return;
            lock (_gate) _source = value;
        }
    }

    /// <summary>Where a frame of that size lands when fitted into the output: exact when the aspect ratios agree, otherwise scaled and centred inside the black frame, clamped so rounding cannot spill past the edge.</summary>
    public static Int32Rect Fit(int width, int height, int sourceWidth, int sourceHeight)
    {
        // The smaller ratio keeps the whole source visible. For a 1920x1080 output and a 1280x1024
        // source the scale is 0.84375, giving a 1080x864 target at (420, 108).
        var scale = Math.Min(width / (double)sourceWidth, height / (double)sourceHeight);
        // The clamp keeps a width of at least 1 when a very thin source rounds to zero.
        var w = Math.Clamp((int)Math.Round(sourceWidth * scale), 1, width);
        var h = Math.Clamp((int)Math.Round(sourceHeight * scale), 1, height);
        return new((width - w) / 2, (height - h) / 2, w, h);
    }

    /// <summary>Fills <see cref="ByteCount"/> bytes with the area, measured to the last physical pixel, with the cursor from that same instant when capture was asked to include it.</summary>
    public void Grab(byte[] destination)
    {
        if (destination.Length < ByteCount)
            throw new ArgumentException("The destination cannot hold the frame.", nameof(destination));
        // GDI reads physical pixels only while the thread is per-monitor aware; the previous
        // context is restored so the caller's thread keeps its own scaling.
        var context = Native.SetThreadDpiAwarenessContext(Native.DpiAwarenessPerMonitorV2);
        try { GrabRealPixels(destination); }
        finally { Native.SetThreadDpiAwarenessContext(context); }
    }

    private void GrabRealPixels(byte[] destination)
    {
        // The rectangle is read once under the lock so the copy, the fit and the cursor mapping
        // all use the same value even if Source changes mid-frame.
        var source = Source;
        var exact = source.Width == Width && source.Height == Height;
        var target = exact ? new Int32Rect(0, 0, Width, Height) : Fit(Width, Height, source.Width, source.Height);
        // The exact copy paints edge to edge; only the fitted copy leaves bars that need clearing.
        if (!exact) _graphics.Clear(Color.Black);
        // Screen and bitmap DCs are released in the finally block, because a failed copy throws
        // and would otherwise leak both handles.
        var screen = Native.GetDC(0);
        var hdc = _graphics.GetHdc();
        try
        {
            // BitBlt when the sizes agree, StretchBlt into the fitted rectangle when they do not.
            var ok = exact ? Native.BitBlt(hdc, 0, 0, Width, Height, screen, source.X, source.Y, Native.SrcCopy | Native.CaptureBlt)
                           : StretchCopy(hdc, target, screen, source);
            if (!ok) throw new Win32Exception();
        }
        finally
        {
            _graphics.ReleaseHdc(hdc);
            Native.ReleaseDC(0, screen);
        }
        // The cursor is drawn after the DC is released, since DrawCursor takes its own HDC and
        // GDI+ drawing needs the Graphics free.
        if (_cursor) DrawCursor(source, target);
        // Rows are copied one by one because the GDI+ stride can differ from Width * 4; only the
        // packed stride is written to the destination.
        var data = _bitmap.LockBits(new(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            // The encoder wants the bottom row first.
            var stride = Width * 4;
            for (var y = 0; y < Height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, destination, (Height - 1 - y) * stride, stride);
        }
        finally { _bitmap.UnlockBits(data); }
    }

    /// <summary>HALFTONE keeps a scaled frame readable; SetBrushOrgEx follows the documented HALFTONE remark.</summary>
    private static bool StretchCopy(nint targetDc, Int32Rect target, nint screenDc, Int32Rect source)
    {
        Native.SetStretchBltMode(targetDc, Native.HalfTone);
        // The brush origin is reset after the stretch mode is set, in that order.
        Native.SetBrushOrgEx(targetDc, 0, 0, nint.Zero);
        return Native.StretchBlt(targetDc, target.X, target.Y, target.Width, target.Height, screenDc, source.X, source.Y, source.Width, source.Height, Native.SrcCopy | Native.CaptureBlt);
    }

    private void DrawCursor(Int32Rect source, Int32Rect target)
    {
        var info = new Native.CursorInfo { Size = Marshal.SizeOf<Native.CursorInfo>() };
        if (!Native.GetCursorInfo(ref info) || (info.Flags & Native.CursorShowing) == 0) return;
        // A cursor outside the captured area is left out.
        if (info.X < source.X || info.X >= source.X + source.Width || info.Y < source.Y || info.Y >= source.Y + source.Height) return;
        if (!Native.GetIconInfo(info.Handle, out var icon)) return;
        try
        {
            // The hotspot is mapped into the fitted target, and the ripple is centred on the same point.
            var x = target.X + (int)Math.Round((info.X - source.X) * (double)target.Width / source.Width);
            var y = target.Y + (int)Math.Round((info.Y - source.Y) * (double)target.Height / source.Height);
            if (_highlight is not null)
            {
                // Clipped to the target so the ripple cannot paint over the black bars.
                _graphics.SetClip(new Rectangle(target.X, target.Y, target.Width, target.Height));
                try { _highlight.Draw(_graphics, x, y); }
                finally { _graphics.ResetClip(); }
            }
            // The icon goes on after the ripple so the pointer stays on top of it.
            var hdc = _graphics.GetHdc();
            try { Native.DrawIconEx(hdc, x - icon.XHotspot, y - icon.YHotspot, info.Handle, 0, 0, 0, 0, Native.DiNormal); }
            finally { _graphics.ReleaseHdc(hdc); }
        }
        finally
        {
            // GetIconInfo hands over its bitmaps, so both must be deleted on every path; a
            // monochrome cursor has no colour bitmap.
            Native.DeleteObject(icon.MaskBitmap);
            if (icon.ColorBitmap != 0) Native.DeleteObject(icon.ColorBitmap);
        }
    }

    public void Dispose()
    {
        // Highlight, graphics and bitmap are each disposed here; the constructor also calls this
        // after a failed highlight.
        _highlight?.Dispose();
        _graphics.Dispose();
        _bitmap.Dispose();
    }
}
