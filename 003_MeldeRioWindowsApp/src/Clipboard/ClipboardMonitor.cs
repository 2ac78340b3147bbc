using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// Listens for system clipboard changes on a message-only window and adds what was copied to the
/// history. Runs on the UI thread that created it.
/// </summary>
internal sealed class ClipboardMonitor : IDisposable
{
    private const int WmClipboardUpdate = 0x031D;

    private const int ReadAttempts = 4;

    /// <summary>How long after <see cref="IgnoreOwnWrite"/> updates are taken as the app's own write.</summary>
    private static readonly TimeSpan OwnWriteWindow = TimeSpan.FromSeconds(1);

    private static readonly IntPtr MessageOnly = new(-3);

    private readonly Dispatcher _dispatcher;
    private readonly ClipboardHistory _history;
    private readonly ICompanionLog _log;
    private readonly TimeProvider _time;

    private HwndSource? _window;
    private DateTimeOffset _ignoreUntil = DateTimeOffset.MinValue;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool AddClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll")]
    private static extern IntPtr GetClipboardOwner();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

    public ClipboardMonitor(Dispatcher dispatcher, ClipboardHistory history, ICompanionLog log, TimeProvider time)
    {
        _dispatcher = dispatcher;
        _history = history;
        _log = log;
        _time = time;
    }

    /// <summary>Something new was added to the history.</summary>
    public event Action? Captured;

    public bool IsRunning => _window is not null;

    /// <summary>While paused, copies are not recorded.</summary>
    public bool Paused { get; set; }

    /// <summary>Starts listening. On failure this is logged and <see cref="IsRunning"/> stays false.</summary>
    public void Start()
    {
        if (_window is not null)
        {
            return;
        }
        var window = new HwndSource(new HwndSourceParameters("ClipboardMonitor")
        {
            ParentWindow = MessageOnly,
            WindowStyle = 0,
            Width = 0,
            Height = 0,
        });
        if (!AddClipboardFormatListener(window.Handle))
        {
            _log.Warn("clipboard-monitor.start-failed", new Win32Exception(Marshal.GetLastWin32Error()));
            window.Dispose();
            return;
        }
        window.AddHook(WndProc);
        _window = window;
    }

    /// <summary>The app's own next clipboard write is not recorded.</summary>
    public void IgnoreOwnWrite() => _ignoreUntil = _time.GetUtcNow() + OwnWriteWindow;

    public void Dispose()
    {
        if (_window is not { } window)
        {
            return;
        }
        _window = null;
        RemoveClipboardFormatListener(window.Handle);
        window.RemoveHook(WndProc);
        window.Dispose();
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WmClipboardUpdate)
        {
            handled = true;
            if (!Paused && _time.GetUtcNow() >= _ignoreUntil)
            {
                // Read after the message returns, so the writer has closed the clipboard.
                _dispatcher.BeginInvoke(DispatcherPriority.Background, Capture);
            }
        }
        return IntPtr.Zero;
    }

    private async void Capture()
    {
        var capture = Read();
        if (capture is null || _window is null)
        {
            return;
        }
        var copiedAt = _time.GetUtcNow();
        var sourceApp = SourceApp();
        ClipboardEntry entry;
        switch (capture)
        {
            case { Kind: ClipboardKind.Text, Text: { } text }:
                entry = new ClipboardEntry
                {
                    Id = 0, Kind = ClipboardKind.Text, Hash = ClipboardDeduplicator.Hash(text),
                    CopiedAt = copiedAt, SourceApp = sourceApp, Text = text,
                };
                break;

            case { Kind: ClipboardKind.Files, Files: { } files }:
                entry = new ClipboardEntry
                {
                    Id = 0, Kind = ClipboardKind.Files, Hash = ClipboardDeduplicator.Hash(files),
                    CopiedAt = copiedAt, SourceApp = sourceApp, Files = files,
                };
                break;

            case { Kind: ClipboardKind.Image, Bitmap: { } bitmap }:
                // The copy is detached here, on the thread that read it; the PNG is encoded
                // off-thread.
                var frozen = ClipImageCodec.Detach(bitmap);
                var image = frozen is null ? null : await Task.Run(() => ClipImageCodec.Encode(frozen));
                // Stopped while encoding: the capture is dropped.
                if (image is null || _window is null)
                {
                    return;
                }
                // Images carries the picture too, so a saved image entry writes it to its bundle.
                entry = new ClipboardEntry
                {
                    Id = 0, Kind = ClipboardKind.Image, Hash = ClipboardDeduplicator.Hash(image.Png),
                    CopiedAt = copiedAt, SourceApp = sourceApp, PngBytes = image.Png,
                    Thumbnail = image.Thumbnail, PixelWidth = image.PixelWidth, PixelHeight = image.PixelHeight,
                    Images = [image],
                };
                break;

            default:
                return;
        }
        _history.Add(entry);
        Captured?.Invoke();
    }

    /// <summary>The clipboard's content, retried while another application holds it open.</summary>
    private ClipboardCapture? Read()
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return System.Windows.Clipboard.GetDataObject() is { } data ? ClipboardReader.Read(data) : null;
            }
            catch (Exception e) when (e is ExternalException or InvalidOperationException)
            {
                if (attempt == ReadAttempts)
                {
                    _log.Warn("clipboard-monitor.read-failed", e);
                    return null;
                }
                Thread.Sleep(30 * attempt);
            }
        }
    }

    /// <summary>The process name of the clipboard's owner, or null when it cannot be told.</summary>
    private static string? SourceApp()
    {
        var owner = GetClipboardOwner();
        if (owner == IntPtr.Zero || GetWindowThreadProcessId(owner, out var processId) == 0)
        {
            return null;
        }
        try
        {
            using var process = Process.GetProcessById((int)processId);
            return process.ProcessName;
        }
        catch (Exception e) when (e is ArgumentException or InvalidOperationException or Win32Exception)
        {
            return null;
        }
    }
}
