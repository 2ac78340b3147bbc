using System.Windows;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Share;
using Microsoft.Win32;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Owns the whole capture feature — the hotkey, the frozen overlay window and
/// the copy/save exits — behind one seam so hiding the icon can switch it off
/// without the rest of the app knowing how a picture is taken.
/// </summary>
internal sealed class ScreenshotService : ICaptureHost, IDisposable
{
    /// <summary>The most pixels the clipboard's PNG may hold.</summary>
    /// <remarks>
    /// Larger pictures still go on the clipboard as a bitmap, so they paste;
    /// only the extra PNG copy is left out.
    /// </remarks>
    private const long MaxPngPixels = 8294400; // 3840 * 2160

    /// <summary>
    /// Every keypress of the registered chord calls Capture, which returns early while an overlay
    /// is open.
    /// </summary>
    private readonly HotkeyListener _hotkey = new();
    private readonly ScreenshotPreferences _preferences = new();
    private readonly ICompanionLog _log;
    private readonly Func<string> _readFolder;
    private readonly Action<string> _rememberFolder;
    private readonly Action<string, string> _notify;
    private readonly ShareClient? _share;
    /// <summary>
    /// Pins are tracked so Dispose can close the ones still open; each pin drops itself from this
    /// list when it closes.
    /// </summary>
    private readonly List<PinnedImageWindow> _pins = [];
    private CaptureOverlayWindow? _overlay;

    /// <summary>
    /// The picture the clipboard holds and its encoded PNG, kept so sending
    /// doesn't encode the same frame twice when the user copied before sending.
    /// </summary>
    private (BitmapSource Image, byte[] Png)? _lastPng;

    public ScreenshotService(ICompanionLog log, Func<string> readFolder,
        Action<string> rememberFolder, Action<string, string> notify, ShareClient? share = null)
    {
        _share = share;
        _log = log;
        _readFolder = readFolder;
        _rememberFolder = rememberFolder;
        _notify = notify;
        // The listener lives as long as the service, so the handler is never detached; Dispose
        // releases the hotkey instead.
        _hotkey.Pressed += () => Capture();
    }

    /// <summary>Turns the shortcut on or off and says whether the hotkey is live.</summary>
    /// <remarks>
    /// A refused registration comes back false — the settings screen owns the
    /// switch and tells the reader rather than showing a shortcut that does nothing.
    /// </remarks>
    public bool Apply(bool enabled, HotkeySpec hotkey)
    {
        if (!enabled)
        {
            // Turning off returns true without checking, so a disabled shortcut never shows as
            // refused.
            _hotkey.Unregister();   // freeing a chord is always expected to work
            return true;
        }

        var listening = _hotkey.TryRegister(hotkey);
        if (!listening) _log.Warn(Strings.Screenshot_Log_HotkeyTaken);
        return listening;
    }

    /// <summary>
    /// Freezes the screens and opens the capture overlay; false when the
    /// desktop could not be read.
    /// </summary>
    public bool Capture() => Open(null, null);

    /// <summary>
    /// Opens the editor over a picture that already exists — the tray menu's
    /// Edit last screenshot. <c>edited</c> is handed to the overlay with the
    /// picture. Does nothing while an overlay is already open.
    /// </summary>
    public void Edit(BitmapSource picture, Action<BitmapSource>? edited)
    {
        if (_overlay is null) Open(picture, edited);
    }

    private bool Open(BitmapSource? picture, Action<BitmapSource>? edited)
    {
        // A second press while the overlay is up counts as success, so the caller reports no
        // failure.
        if (_overlay is not null) return true;

        IReadOnlyList<ScreenSnapshot> screens;
        try
        {
            screens = ScreenCapture.CaptureScreens();
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.ExternalException
            or InvalidOperationException or ArgumentException or OutOfMemoryException)
        {
            // Only the failure kinds listed are caught; any other exception reaches the caller of
            // Capture or the hotkey handler.
            _log.Error(Strings.Screenshot_Log_CaptureFailed, e);
            _notify(Strings.Shot_FailedTitle, Strings.Shot_CaptureFailed);
            return false;
        }

        // An editor over a saved picture only needs the first screen.
        var backdrop = picture is not null ? [.. screens.Take(1)] : screens;

        // One overlay window per screen, tracked through the single window ShowAll returns.
        var overlay = CaptureOverlayWindow.ShowAll(backdrop,
            screen => new CaptureOverlayWindow(screen, this, _preferences,
                picture: picture, edited: edited));
        overlay.Closed += (_, _) =>
        {
            // Clearing the cached PNG here means a later Send never reuses bytes from a finished
            // capture.
            _overlay = null;
            _lastPng = null;
            // Closed is raised only after _overlay is null, so a handler may call Capture or Edit
            // again at once.
            Closed?.Invoke();
        };
        _overlay = overlay;
        return true;
    }

    /// <summary>Tells the tray the capture has gone, so it stops shading the icon.</summary>
    public event Action? Closed;

    /// <inheritdoc />
    public bool Copy(BitmapSource image)
    {
        var data = new DataObject();
        data.SetImage(image);
        // The cast to long keeps width times height from overflowing int on huge virtual desktops;
        // at 3840 by 2160 the product is exactly the limit and still gets a PNG.
        if ((long)image.PixelWidth * image.PixelHeight <= MaxPngPixels)
        {
            var png = CaptureExporter.Encode(image, "p.png");
            // The cache is set before the clipboard write, so it is kept even when that write
            // fails.
            _lastPng = (image, png);
            data.SetData("PNG", new MemoryStream(png));
        }
        if (!ClipboardRetry.TrySet(data)) { _log.Warn(Strings.Clipboard_ErrorTitle); return false; }
        _log.Info(Strings.Screenshot_Log_Copied);
        Copied?.Invoke(image.PixelWidth, image.PixelHeight);
        return true;
    }

    /// <inheritdoc />
    public event Action<int, int>? Copied;

    /// <inheritdoc />
    public bool CanShare => _share is not null;

    /// <inheritdoc />
    public void ShareLink(BitmapSource image)
    {
        // ShareLinkAsync catches its own expected failures and reports them through _notify, so
        // nothing waits on this task.
        _ = ShareLinkAsync(image);   // fire-and-forget: the overlay is already closing
    }

    /// <summary>
    /// Prepares the picture off the UI thread and uploads it, then puts the
    /// URL on the clipboard and says where it went.
    /// </summary>
    private async Task ShareLinkAsync(BitmapSource image)
    {
        var (file, _) = await Task.Run(() => ImagePreparer.FromBitmap(image));
        // The notice gives the size limit in whole megabytes; integer division truncates, so a
        // limit of 10.5 MB reads as 10.
        if (file is null) { _notify(Strings.Shot_LinkFailedTitle, Strings.Format(Strings.Upload_TooLarge, Plan.ImageBytes / (1024 * 1024))); return; }

        Uri url;
        try
        {
            // The null-forgiving use of _share relies on the overlay offering the link only when
            // CanShare is true.
            url = await _share!.UploadAsync(file.Bytes, file.ContentType, CancellationToken.None);
        }
        catch (Exception e) when (e is ShareException or IOException or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException)
        {
            _log.Warn(Strings.Screenshot_Log_ShareFailed, e);
            // The daily quota is recognised by the server's error code; anything else is split by
            // status code, with 429 read as rate limiting.
            _notify(Strings.Shot_LinkFailedTitle,
                e is not ShareException s
                    ? Strings.Shot_LinkFailed
                    : e.Message == ShareClient.DailyLimit
                        ? Strings.Format(Strings.Shot_LinkDailyLimit, Plan.ImagesPerDay)
                        : s.StatusCode is System.Net.HttpStatusCode.TooManyRequests
                            ? Strings.Shot_LinkRateLimited
                            : Strings.Shot_LinkFailed);
            return;
        }

        if (!ClipboardRetry.TrySet(url.AbsoluteUri))
        {
            _log.Warn(Strings.Clipboard_ErrorTitle);
            // When the clipboard refuses the URL, the notice still shows it so the link is not
            // lost.
            _notify(Strings.Shot_LinkFailedTitle, url.AbsoluteUri);
            return;
        }

        _log.Info(Strings.Screenshot_Log_LinkCopied);
        _notify(Strings.Shot_LinkCopiedTitle, url.AbsoluteUri);
    }

    /// <summary>Who a screenshot can reach, for the overlay's send menu; empty hides the option.</summary>
    public Func<IReadOnlyList<CaptureRecipient>>? RecipientsSource { get; set; }

    /// <summary>Hands a saved file to the sync service, which confirms or reports the handoff.</summary>
    public Action<string, IReadOnlyList<CaptureRecipient>>? SendFile { get; set; }

    /// <inheritdoc />
    public IReadOnlyList<CaptureRecipient> Recipients() =>
        RecipientsSource?.Invoke() ?? Array.Empty<CaptureRecipient>();

    /// <summary>Whether there's someone to send to — left undefined, which reads as yes.</summary>
    public Func<bool>? SignedInSource { get; set; }

    /// <summary>Opens the sign-in flow, for the overlay's "Sign in to send" item.</summary>
    public Action? SignInRequested { get; set; }

    /// <inheritdoc />
    public bool SignedIn => SignedInSource?.Invoke() ?? true;

    /// <inheritdoc />
    public void SignIn() => SignInRequested?.Invoke();

    /// <summary>
    /// Writes the capture to a throwaway folder and hands it over, the same
    /// file that would be saved — so a recipient opens it as one of their own.
    /// </summary>
    public void Send(BitmapSource image, IReadOnlyList<CaptureRecipient> to)
    {
        _ = SendAsync(image, to);   // fire-and-forget: the overlay may close first
    }

    private async Task SendAsync(BitmapSource image, IReadOnlyList<CaptureRecipient> to)
    {
        // Read the delegate once, before the work starts.
        if (SendFile is not { } send || to.Count == 0) return;

        // Reuse the PNG encoded for the clipboard when it is of this very picture.
        var made = _lastPng is { Image: var copied } && ReferenceEquals(copied, image) ? _lastPng.Value.Png : null;
        // The cache is cleared either way, so the bytes are handed to at most one send.
        _lastPng = null;

        try
        {
            var path = await Task.Run(() =>
            {
                // A fresh folder per send, so two sends never overwrite each other.
                var folder = Directory.CreateTempSubdirectory("MeldeRio sends").FullName;
                // The file name is built like the save dialog's default, to the second; the
                // separate folder keeps two sends in the same second apart.
                var path = Path.Combine(folder, $"{Strings.Shot_DefaultFileName}{DateTime.Now:yyyy-MM-dd HH-mm-ss}{CaptureExporter.Ext}");
                File.WriteAllBytes(path, made ?? CaptureExporter.Encode(image, path));
                return path;
            });
            // The handoff runs back on the calling context after the write, and its own exceptions
            // are not caught here.
            send(path, to);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _log.Warn(Strings.Screenshot_Log_SendFailed, e);
            _notify(Strings.Shot_FailedTitle, Strings.Upload_Failed);
        }
    }

    /// <inheritdoc />
    public SaveOutcome Save(BitmapSource image, Window? owner)
    {
        var dialog = new SaveFileDialog { Title = Strings.Shot_SaveTitle, Filter = CaptureExporter.SaveFilter, DefaultExt = CaptureExporter.Ext, AddExtension = true,
            FileName = $"{Strings.Shot_DefaultFileName}{DateTime.Now:yyyy-MM-dd HH-mm-ss}",
            InitialDirectory = StartFolder() };

        // Anything but an explicit OK, including a closed dialog, counts as cancelled.
        if (dialog.ShowDialog(owner) != true) return SaveOutcome.Cancelled;
        // Encode receives the chosen path, which suggests the file name may choose the format.
        try { File.WriteAllBytes(dialog.FileName, CaptureExporter.Encode(image, dialog.FileName)); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            _log.Error(Strings.Screenshot_Log_SaveFailed, e); return SaveOutcome.Failed;
        }

        var folder = Path.GetDirectoryName(dialog.FileName);
        // The folder is remembered only after a successful write, so a failed save leaves the
        // start folder as it was.
        if (!string.IsNullOrEmpty(folder)) _rememberFolder(folder);
        _log.Info(Strings.Screenshot_Log_Saved);
        _notify(Strings.Shot_SavedTitle, Path.GetFileName(dialog.FileName));
        return SaveOutcome.Saved;
    }

    /// <inheritdoc />
    public void Pin(BitmapSource image, Point topLeft, Size? size = null)
    {
        var pin = new PinnedImageWindow(image, topLeft, Copy, size);
        pin.Closed += (_, _) => _pins.Remove(pin);
        _pins.Add(pin);
        pin.Show();
        _log.Info(Strings.Screenshot_Log_Pinned);
    }

    public void Dispose()
    {
        _overlay?.Close();
        // ToList copies the list, because each pin removes itself from _pins while closing.
        foreach (var pin in _pins.ToList()) pin.Close();
        _hotkey.Dispose();
    }

    /// <summary>Where save dialogs open: the folder the reader last used, else Pictures.</summary>
    private string StartFolder()
    {
        var remembered = _readFolder();
        // A remembered folder that has since been deleted falls back to Pictures, so the dialog
        // never opens on a missing path.
        return !string.IsNullOrEmpty(remembered) && Directory.Exists(remembered)
            ? remembered
            : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
    }
}
