using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.App.Share;

/// <summary>
/// One transfer the user can act on, ask for details about, or both. Owns the
/// repeated acceptance of the sender's offer: concurrent requests — the preview asks
/// before the card's Open click — share one download, while a receipt once saved is
/// only asked about. Also caches the downloaded copy, invalidated when the saved file
/// gets an edit.
/// </summary>
internal sealed class ReceivedFile : IDisposable
{
    /// <summary>
    /// What the card's preview shows automatically: anything larger waits for the
    /// user's Open click, so merely receiving a picture downloads at most this much.
    /// Above it the decode turns a small wire size into an enormous bitmap in memory.
    /// </summary>
    public const long PreviewMaxBytes = 20_000_000;

    /// <summary>
    /// Keyed weakly on the offer, so every window asking about the same offer gets one record, and
    /// the record goes when the offer is collected or Dispose removes it.
    /// </summary>
    static readonly ConditionalWeakTable<LanFileOffer, ReceivedFile> Files = new();

    readonly LanFileOffer _offer;

    /// <summary>
    /// Set by FetchAsync, and pointed at the saved file when a save moves the download away, so
    /// every later caller awaits the same download.
    /// </summary>
    Task<string?>? _fetch;

    /// <summary>The link for the downloaded copy, derived at most once.</summary>
    Task<(CloudLink? Link, string Progress)>? _link;

    /// <summary>
    /// The temp folder the download lands in; Dispose deletes it, waiting for any fetch or link
    /// task still running.
    /// </summary>
    DirectoryInfo? _folder;

    bool _disposed;

    ReceivedFile(LanFileOffer offer)
    {
        _offer = offer;
        // Only a single-file offer gets a kind from its name; several files are always Other.
        Kind = offer.Files is [var file] ? KindOf(file.Name) : ReceivedKind.Other;
    }

    /// <summary>
    /// Raised as the download's bytes arrive — only while, and only the ones, this
    /// process is downloading; receipts never download at all.
    /// </summary>
    public event Action<double>? FetchProgress;

    public LanFileOffer Offer => _offer;

    public ReceivedKind Kind { get; }

    public LanFile File => _offer.Files[0];

    /// <summary>
    /// A picture of exactly PreviewMaxBytes still previews; one byte more waits for Open.
    /// </summary>
    public bool AutoPreview => Kind == ReceivedKind.Picture && File.Size <= PreviewMaxBytes;

    /// <summary>What a preview would show: "open" and "this very picture" are one action.</summary>
    public bool Fetching => _fetch is { IsCompleted: false };

    /// <summary>Where the downloaded copy lives; null until the first Open finishes.</summary>
    public string? Path { get; private set; }

    public CloudLink? Link { get; private set; }

    public bool Linking => _link is { IsCompleted: false };

    /// <summary>The single record of the received file all the card's windows share.</summary>
    public static ReceivedFile For(LanFileOffer offer) => Files.GetValue(offer, static o => new(o));

    public static ReceivedKind KindOf(string name) =>
        ImagePreparer.LooksLikeImage(name) ? ReceivedKind.Picture :
        FileTransfer.IsVideo(name) ? ReceivedKind.Video :
        ReceivedKind.Other;

    /// <summary>
    /// Puts the file's bytes somewhere this process owns and can be read back from.
    /// Idempotent: concurrent requests await one download.
    /// </summary>
    public Task<string?> FetchAsync() =>
        _disposed ? Task.FromResult<string?>(null) :
        _fetch ??= RunFetchAsync();

    /// <summary>
    /// The download's permalink, derived at most once: the window's Copy link button
    /// awaits it and the card's Share does too, while the saved copy is unchanged.
    /// </summary>
    public Task<(CloudLink? Link, string Progress)> LinkAsync(Func<string, Task<(CloudLink? Link, string Progress)>> upload) =>
        Linking ? _link! : _link = RunLinkAsync(upload);

    /// <summary>
    /// Saves the file into the Downloads folder, reusing a download a preview or an
    /// earlier Save already paid for. The two paths meet in the middle: a fetch in
    /// flight is awaited and its temp file reused rather than downloaded a second
    /// time, which the sender's one serialized stream could not serve anyway.
    /// The saved copy is then moved rather than copied: a download is made once per
    /// file, and the preview's far larger display copy does not outlive it. Null when
    /// the save fails; the fetch it was waiting on reports its own failure.
    /// </summary>
    public async Task<IReadOnlyList<string>?> DownloadAsync(IProgress<double> progress)
    {
        // With no fetch started there is no temp copy to reuse, so the offer is accepted straight
        // into its default place.
        if (_fetch is null)
        {
            return await _offer.AcceptAsync(progress);
        }

        // A local function so the same delegate can be both added and removed from the event.
        void OnBytes(double value) => progress.Report(value);
        FetchProgress += OnBytes;
        try
        {
            var temp = await _fetch is null ? null : Path;
            if (temp is null)
            {
                return null;
            }

            // An upload may still be reading the temp file; moving it first would pull the file
            // out from under the upload.
            if (_link is { } link)
            {
                await link;
            }

            var saved = FileTransfer.FreePath(FileTransfer.DownloadsFolder(), System.IO.Path.GetFileName(temp));
            // Moving rather than copying leaves the fetch's result pointing at a path that no
            // longer exists, which is why Path is cleared and the fetch now yields the saved file.
            System.IO.File.Move(temp, saved);
            Path = null;
            _fetch = Task.FromResult<string?>(saved);
            return [saved];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
        finally
        {
            FetchProgress -= OnBytes;
        }
    }

    /// <summary>
    /// Replaces the saved picture with an edited one, already encoded to exactly those
    /// bytes with the same extension preferred. Only for a completed download: an edit
    /// during a live fetch would race its write, and the editor cannot be opened before
    /// one anyway.
    /// </summary>
    public async Task<bool> ReplaceAsync(BitmapSource picture)
    {
        // A fetch not yet started, still running, or already moved out by a save leaves nothing to
        // replace.
        if (_fetch is null || Fetching || string.IsNullOrEmpty(Path))
        {
            return false;
        }

        var path = Path;
        // The edited file keeps the received name but the extension of the copy on disk; FreePath
        // picks a name not already taken.
        var target = FileTransfer.FreePath(
            System.IO.Path.GetDirectoryName(path)!,
            $"{System.IO.Path.GetFileNameWithoutExtension(File.Name)}{System.IO.Path.GetExtension(path)}");
        try
        {
            await Task.Run(() =>
            {
                System.IO.File.WriteAllBytes(target, CaptureExporter.Encode(picture, target));
                // If the encoded name differs from the old file, the old file is removed so only
                // the edited copy remains.
                if (target != path)
                {
                    System.IO.File.Delete(path);
                }
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }

        Path = target;
        // The link pointed at the old bytes, so the next LinkAsync uploads again.
        Link = null;
        return true;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Removing the entry lets a later For on the same offer build a fresh record instead of
        // this disposed one.
        Files.Remove(_offer);
        var tasks = new Task?[] { _fetch, _link }.OfType<Task>().Where(t => !t.IsCompleted).ToArray();
        if (tasks.Length == 0)
        {
            DeleteFolder();
        }
        else
        {
            // A download or upload still running uses the folder: delete it once they finish.
            Task.WhenAll(tasks).ContinueWith(_ => DeleteFolder(), TaskScheduler.Default);
        }
    }

    /// <summary>
    /// Turns the downloaded copy into a shareable permalink, at most once: the uploader
    /// is handed the file's saved path. A failure — including an upload already running
    /// — is not cached, so the user can try again.
    /// </summary>
    async Task<(CloudLink? Link, string Progress)> RunLinkAsync(Func<string, Task<(CloudLink? Link, string Progress)>> upload)
    {
        // A cached link is reused only while it has not expired; an expired one is uploaded again.
        if (Link is { } link && link.ExpiresAt > DateTimeOffset.UtcNow)
        {
            return (link, null!);
        }

        var saved = await FetchAsync() is { } fetched ? Path ?? fetched : null;
        if (saved is null)
        {
            return (null, null!);
        }

        var (uploaded, progress) = await upload(saved);
        // A failed upload returns null and leaves the previous link in place.
        Link = uploaded ?? Link;
        return (uploaded, progress);
    }

    async Task<string?> RunFetchAsync()
    {
        try
        {
            // Each fetch gets its own temp subfolder, so two received files with the same name
            // cannot overwrite each other.
            _folder = Directory.CreateTempSubdirectory(AppBranding.Id);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        var folder = _folder.FullName;
        var saved = await _offer.AcceptAsync(
            new Progress<double>(v => FetchProgress?.Invoke(v)),
            name => System.IO.Path.Combine(folder, System.IO.Path.GetFileName(name)));
        // Anything other than exactly one saved file counts as a failure and yields null.
        return Path = saved is [var file] ? file : null;
    }

    void DeleteFolder()
    {
        try
        {
            // Failures while deleting are ignored; a leftover temp folder is the only effect.
            _folder?.Delete(recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
