/*
 * Handles drags and drops onto the island's shell and runs the uploads and transfers they start. A
 * drag leave starts a 100 ms timer that clears the hover state once the drag has really ended. A
 * drop reads the file paths and sends them down one route, chosen by the current target flags in a
 * fixed priority order. Each cloud upload follows the same steps: set _uploadProgress and related
 * fields, render, await the transfer while progress callbacks refresh the view, copy the link, set
 * _uploadFinished, and show the result in the file card or the results window. EndUploadView
 * clears that state later, and clip rows and received files reuse MakeLinkAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Lan;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    /// <summary>A drag that leaves without a drop may leave the highlight on, so a short timer watches
    /// after the leave: it stops as soon as further drag events arrive, and clears the highlight once
    /// the pointer is off the shell or the mouse button is no longer held.</summary>
    private void OnShellDragLeave(object? sender, DragEventArgs e)
    {
        // With no highlight showing there is nothing to clear, so no watch is started.
        if (!_uploadHover)
        {
            return;
        }
        // WatchDrag compares the counter with this snapshot, and any change means drag events
        // arrived after the leave.
        _dragEventsAtLeave = _dragEvents;
        if (_dragWatch == null)
        {
            // The timer is created once and reused, and its tick handler is attached only here, so
            // restarting it never adds a second handler.
            _dragWatch = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _dragWatch.Tick += (_, _) => WatchDrag();
        }
        // Stopping and then starting resets the interval, so the first check comes a full 100 ms
        // after the latest leave.
        _dragWatch.Stop();
        _dragWatch.Start();
    }

    private void WatchDrag()
    {
        // The watch ends quietly if the highlight was already cleared, for example by a drop, or
        // if newer drag events show the drag is still live.
        if (!_uploadHover || _dragEvents != _dragEventsAtLeave)
        {
            _dragWatch!.Stop();
            return;
        }
        // While the pointer is on the shell with the button held, the drag may still be in
        // progress, so the timer keeps ticking.
        if (PointerOnShell() && OverlayNative.MouseButtonDown())
        {
            return;
        }
        _dragWatch!.Stop();
        _uploadHover = false;
        _draggingText = false;
        _dragText = null;
        // A single chained assignment resets every target flag so that no zone stays lit.
        _bmTarget = _lanStrip = _friendTarget = _personalTarget = _toolsTarget = _editTarget = _dragEdit = false;
        _dragMeasure?.Cancel();
        // A running upload still uses _sendFile for its progress display, so it is cleared only
        // when idle.
        if (_uploadProgress == null)
        {
            _sendFile = null;
        }
        Render();
        CollapseUnlessHeld();
    }

    /// <summary>Whether the cursor is within the bounds of the shell.</summary>
    private bool PointerOnShell()
    {
        if (!OverlayNative.TryGetCursor(out var p))
        {
            return false;
        }
        // The point is converted to shell coordinates and the edges count as inside: on a shell
        // 300 wide, X = 300 is on the shell and X = 300.5 is not.
        var z = Shell.PointFromScreen(p);
        return z.X >= 0 && z.Y >= 0 && z.X <= Shell.ActualWidth && z.Y <= Shell.ActualHeight;
    }

    private void OnShellDrop(object? sender, DragEventArgs e)
    {
        if (!_uploadHover)
        {
            return;
        }
        // Drops are handled only while the highlight is on, and the highlight is turned off before
        // routing.
        e.Handled = true;
        _uploadHover = false;
        _dragMeasure?.Cancel();
        // A text drag takes its own route and never reads file paths.
        if (_draggingText)
        {
            DropText(e.Data);
            return;
        }
        var paths = DraggedPaths(e.Data);
        // The list pattern requires exactly one path, so dropping two files falls through to the
        // other routes and both edit flags are reset below.
        if (_uploadProgress == null && _dragEdit && _editTarget && paths is [var p])
        {
            EditDroppedAsync(p);
            return;
        }
        _dragEdit = _editTarget = false;
        // The order of these checks sets priority: tools, bookmarks, personal, friend, then the
        // limit gate, LAN, and finally cloud.
        if (_toolsTarget && _toolsDrag != null)
        {
            DropOnTools(paths);
            return;
        }
        if (DropOnBookmarks(paths))
        {
            CollapseUnlessHeld();
            return;
        }
        // The images list is built here but used only by the cloud image upload further down.
        var images = paths.Where(ImagePreparer.LooksLikeImage).ToList();
        if (_uploadProgress == null && _dragPersonal && _personalTarget)
        {
            DropOnPersonal(paths);
            return;
        }
        if (_uploadProgress == null && _dragFriend && _friendTarget)
        {
            // The first path that still exists goes to the friend pick; if none exist, routing
            // continues with the checks below.
            var f = paths.FirstOrDefault(p => File.Exists(p) || Directory.Exists(p));
            if (f != null)
            {
                _friendTarget = false;
                _sendFile = null;
                StartFriendPick(f, null);
                return;
            }
        }
        // The conditional operator binds loosest. With the LAN target active only _lanOverLimit
        // counts; otherwise either _cloudOverLimit or _videoPremiumOnly blocks the drop, which is
        // then discarded.
        if (_uploadProgress == null && (_dragLan && _lanTarget ? _lanOverLimit : _cloudOverLimit || _videoPremiumOnly))
        {
            _sendFile = null;
            Render();
            CollapseUnlessHeld();
            return;
        }
        if (_uploadProgress == null && _dragLan && _lanTarget)
        {
            // A peer is passed only when the drop landed on the LAN strip over a hot bookmark;
            // otherwise the landing is null.
            var landing = _lanStrip ? _bmHot?.Peer : null;
            _lanStrip = false;
            _sendFile = null;
            StartLanPick(paths, landing);
            return;
        }
        // A drag that is not headed for the cloud uploads nothing and only redraws.
        if (_uploadProgress == null && !_dragCloud)
        {
            _sendFile = null;
            Render();
            return;
        }
        // Images take precedence, so a drop holding an image and a video uploads only the images.
        if (_uploadProgress == null && images.Count > 0)
        {
            _sendFile = null;
            UploadAsync(images);
            return;
        }
        // Only one item is sent here: the first video, or failing that the first sendable file or
        // folder.
        if (_uploadProgress == null && FileTransfer.FirstVideo(paths) is { } video)
        {
            UploadVideoAsync(video);
            return;
        }
        if (_uploadProgress == null && FileTransfer.FirstSendableOrFolder(paths) is { } any)
        {
            SendFileAsync(any);
            return;
        }
        // Reached when an upload is already running or nothing in the drop can be sent.
        if (_uploadProgress == null)
        {
            _sendFile = null;
        }
        Render();
    }

    /// <summary>Measures what the dragged items weigh so a drag that would break a cap is warned
    /// about while it is still over the drop zone. A folder has no length until it is walked, and
    /// walking may take seconds - hence a task and the cancellation when the drag ends: by the time
    /// a late answer arrives the drag is over and the warning could only lie. An answer is also
    /// ignored unless it belongs to the latest walk, since leave-then-re-enter starts a second walk
    /// whose answer must be the only one applied.</summary>
    private async Task MeasureDraggedAsync(IReadOnlyList<string> paths, string? cloudItem)
    {
        // The previous walk is cancelled, and the new source becomes _dragMeasure for the identity
        // check after the await.
        _dragMeasure?.Cancel();
        var cancel = new CancellationTokenSource();
        _dragMeasure = cancel;
        Dictionary<string, long> sizes;
        try
        {
            // Only folders are walked. Keys compare case-insensitively to match Windows paths, and
            // plain files are sized later through SizeOf.
            sizes = await Task.Run(() => paths
                .Where(Directory.Exists)
                .ToDictionary(p => p,
                    p => FolderZip.Measure(p, cancel.Token).Bytes, StringComparer.OrdinalIgnoreCase),
                cancel.Token);
        }
        catch (Exception e) when (e is OperationCanceledException or IOException
                                   or UnauthorizedAccessException or SecurityException)
        {
            // A cancelled or unreadable walk leaves both limit flags as they were.
            return;
        }
        // This is a reference comparison: a newer walk or a finished drag makes this answer stale.
        if (cancel != _dragMeasure || !_uploadHover)
        {
            return;
        }
        // The cloud flag changes only when cloudItem is a measured folder; a file item keeps its
        // current value.
        if (cloudItem != null && sizes.TryGetValue(cloudItem, out var cloudBytes))
        {
            _cloudOverLimit = cloudBytes > Plan.CloudFileBytes;
        }
        var real = paths.Where(p => File.Exists(p) || Directory.Exists(p)).ToList();
        // The LAN flag is set only if every existing item is over the LAN cap. A small file next
        // to an oversized folder gives false, and an empty list also gives false.
        _lanOverLimit = real.Count > 0
            && real.All(p => (sizes.TryGetValue(p, out var bytes) ? bytes : SizeOf(p)) > Plan.LanFileBytes);
        Render();
    }

    /// <summary>Reads the dropped files. A drag carrying something that is not files throws inside the
    /// clipboard call, which must read as "no files", not as a failure.</summary>
    private static IReadOnlyList<string> DraggedPaths(IDataObject data)
    {
        try
        {
            // Data that is not a string array becomes an empty list through the as-cast.
            return data.GetData(DataFormats.FileDrop) as string[] ?? Array.Empty<string>();
        }
        catch (Exception e) when (e is COMException
                                   or InvalidOperationException or ExternalException)
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>Uploads the dropped images and copies the resulting link(s) to the clipboard.</summary>
    private async Task UploadAsync(IReadOnlyList<string> paths)
    {
        // The client is captured once, so the upload lambda uses the same instance across the
        // await.
        var share = _share!;
        _uploadFinished = false;
        // The displayed total is capped at 20, so dropping 35 images starts at (0, 20).
        _uploadProgress = (0, Math.Min(paths.Count, 20));
        _files?.Cancel();
        Render();
        var results = await ImageUploads.RunAsync(
            paths, (bytes, type) => share.UploadAsync(bytes, type),
            done => { _uploadProgress = (done, _uploadProgress?.Total ?? done); FillUpload(); });
        // Results without a URL are skipped, and the links are joined one per line.
        var urls = results.Where(r => r.Url != null).Select(r => r.Url!.AbsoluteUri).ToList();
        if (urls.Count > 0)
        {
            CelebrateSend();
        }
        // The clipboard is written only when at least one link exists, so a fully failed batch
        // leaves it untouched.
        var copied = urls.Count > 0 && ClipboardRetry.TrySet(string.Join(Environment.NewLine, urls));
        if (copied)
        {
            ActivityCompleted?.Invoke(ActivityName.IslandCloud);
        }
        _uploadFinished = true;
        // A single successful result goes to the file card and the results window is closed.
        // Several results, or a lone failure, open the results window instead.
        if (results is [{ Url: { } url }])
        {
            _uploads?.Cancel();
            FilesCard().ShowUploaded(url, false, copied);
        }
        else
        {
            // The results window is created once and reused across uploads.
            _uploads ??= new UploadResultWindow(this);
            _uploads.Open(results, copied);
        }
    }

    /// <summary>Uploads a dropped video and copies its link. An upload that ends without a link is
    /// explained in the results window.</summary>
    private async Task UploadVideoAsync(string path)
    {
        var share = _share!;
        _sendFile = path;
        _sendVideo = true;
        _sendPercent = 0;
        _uploadFinished = false;
        _uploadProgress = (0, 1);
        _files?.Cancel();
        Render();
        // Progress reports a fraction that becomes a whole percent, so 0.456 turns into 45.
        // Because the Progress is created on the UI thread, FillUpload runs there.
        var progress = new Progress<double>(v => { _sendPercent = (int)(v * 100); FillUpload(); });
        var (url, failure) = await UploadVideoCoreAsync(share, path, progress);
        var copied = url != null && ClipboardRetry.TrySet(url.AbsoluteUri);
        if (copied)
        {
            ActivityCompleted?.Invoke(ActivityName.IslandCloudVideo);
        }
        if (url != null)
        {
            CelebrateSend();
        }
        _uploadFinished = true;
        if (url != null)
        {
            _uploads?.Cancel();
            FilesCard().ShowUploaded(url, true, copied);
            return;
        }
        _uploads ??= new UploadResultWindow(this);
        // A failed video is reported as a single row with its failure text and the video flag set.
        _uploads.Open(new[] { new UploadResult(Path.GetFileName(path), url, failure, true) },
            copied);
    }

    /// <summary>Uploads one dropped file or folder for a Quick Send result. A folder is zipped first; a
    /// file too large for this account fails before any upload. The link goes on the clipboard.</summary>
    private async Task SendFileAsync(string path)
    {
        var share = _share!;
        var folder = Directory.Exists(path);
        // Folders are named with .zip so that a failure message names what would have been
        // uploaded.
        var name = folder ? FolderZip.Name(path) + ".zip" : Path.GetFileName(path);
        _sendFile = path;
        _sendVideo = false;
        // _zipping stays true while a folder compresses. The callback passed below clears it and
        // resets the percent, so the bar restarts for the upload phase.
        _zipping = folder;
        _sendPercent = 0;
        _uploadFinished = false;
        _uploadProgress = (0, 1);
        _uploads?.Cancel();
        Render();
        var progress = new Progress<double>(v => { _sendPercent = (int)(v * 100); FillUpload(); });
        var (sent, failure) = await SendCoreAsync(share, path, progress, () => { _zipping = false; _sendPercent = 0; FillUpload(); });
        // This is cleared again because the zip callback never runs for an empty, oversized or
        // unreadable folder.
        _zipping = false;
        var copied = sent != null && ClipboardRetry.TrySet(sent.Url.AbsoluteUri);
        if (sent != null)
        {
            // The sent file joins _sentFiles, and FillSentBadge then prunes entries that expired
            // long ago.
            _sentFiles.Add(sent);
            FillSentBadge();
            ActivityCompleted?.Invoke(ActivityName.IslandQuickSend);
            // _sent holds the toast text, a size that is empty for folders, and an expiry 2.6
            // seconds ahead.
            _sent = (Strings.Island_Uploaded, File.Exists(path) ? Plan.Size(SizeOf(path)) : string.Empty,
                DateTimeOffset.UtcNow + TimeSpan.FromSeconds(2.6));
            CelebrateSend();
        }
        _uploadFinished = true;
        var card = FilesCard();
        if (sent != null)
        {
            card.ShowSent(sent, copied);
        }
        else
        {
            card.ShowSendFailed(name, failure ?? Strings.Upload_Failed);
        }
    }

    /// <summary>Uploads one file or zipped folder: size gate, then share, mapped to a user message.</summary>
    private static async Task<(SentFile? Sent, string? Failure)> SendCoreAsync(ShareClient share, string path, IProgress<double> progress, Action? zipped)
    {
        var folder = Directory.Exists(path);
        string? zip = null;
        SentFile? sent = null;
        string? failure = null;
        // The limit message is built up front because it is used by the size gates and by the
        // 403/413 mapping below.
        var limit = Plan.IsPremium
            ? Strings.Format(Strings.File_TooLarge, Plan.Size(Plan.CloudFileBytes))
            : Strings.Format(Strings.File_PremiumOnly, Plan.Size(500000000L), Plan.Size(2000000000L));
        try
        {
            if (folder)
            {
                // Measure and zip off the UI thread: both walk the whole tree.
                var size = await Task.Run(() => FolderZip.Measure(path));
                // An empty folder is rejected before any zip is created.
                if (size.Files == 0)
                {
                    failure = Strings.Folder_Empty;
                }
                else if (size.Bytes > Plan.CloudFileBytes)
                {
                    failure = limit;
                }
                else
                {
                    zip = await FolderZip.CreateAsync(path, size.Bytes, progress);
                    zipped?.Invoke();
                }
            }
            // This checks the file actually being uploaded, the finished zip or the original file,
            // against the cloud cap.
            if (failure == null && new FileInfo(zip ?? path).Length > Plan.CloudFileBytes)
            {
                failure = limit;
            }
            if (failure == null)
            {
                sent = await share.SendFileAsync(zip ?? path, progress);
            }
        }
        catch (ShareException e)
        {
            // Forbidden and RequestEntityTooLarge map to the limit text, TooManyRequests to the
            // rate-limit text, and any other status to the generic failure.
            failure = e.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.RequestEntityTooLarge
                ? limit
                : e.StatusCode == HttpStatusCode.TooManyRequests
                    ? Strings.Upload_RateLimited
                    : Strings.Upload_Failed;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or SecurityException)
        {
            failure = folder ? Strings.Folder_Unreadable : Strings.File_Unreadable;
        }
        catch (CryptographicException)
        {
            failure = Strings.Upload_Failed;
        }
        finally
        {
            // The temporary zip is deleted whether the send succeeded, failed, or threw an
            // exception that is not caught here.
            if (zip != null)
            {
                FolderZip.Delete(zip);
            }
        }
        return (sent, failure);
    }

    /// <summary>One row's link action. A row with a fresh link copies it; a row without one uploads
    /// its content and keeps the link on that row, so nothing leaves this PC twice for the same copy.</summary>
    private async void OnClipLink(object sender, RoutedEventArgs e)
    {
        // The method exits if the sender carries no ClipRow, there is no share client, the entry
        // is gone from history, or ShareTarget yields nothing.
        if (sender is not FrameworkElement { Tag: ClipRow row } || _share is not { } share
            || _history?.Find(row.Entry.Id) is not { } entry
            || ShareTarget(entry) is not (var png, var path))
        {
            return;
        }
        var link = entry.Link;
        // A link expiring exactly now counts as expired and is replaced.
        if (link == null || link.ExpiresAt <= DateTimeOffset.UtcNow)
        {
            var bar = new LinkProgress();
            // _linking holds the row's progress bar during the upload, and the refreshes before
            // and after show it and then remove it.
            _linking[entry.Id] = bar;
            RefreshClipRows();
            var (fresh, failure) = await MakeLinkAsync(
                share, png, path, new Progress<double>(v => bar.Value = v));
            _linking.Remove(entry.Id);
            RefreshClipRows();
            if (fresh == null)
            {
                ShowFeedback(failure ?? Strings.Upload_Failed, true);
                return;
            }
            // The fresh link is stored on the entry, so the next click copies it without uploading
            // again.
            _history?.SetLink(entry.Id, fresh);
            link = fresh;
        }
        // Called immediately before the clipboard write, as BeforeClipboardWrite is for received
        // files.
        _monitor?.IgnoreOwnWrite();
        var ok = ClipboardRetry.TrySet(link.Url.AbsoluteUri);
        // The button is looked up again because the rows were refreshed; the sender is the
        // fallback.
        CopyTick.ShowIf(ok, LinkButtonOf(entry.Id) ?? sender);
        ShowFeedback(ok ? Strings.Clip_LinkCopied : Strings.Clip_CopyFailed, !ok);
    }

    /// <summary>Same transfer for a received file.</summary>
    Task<(CloudLink? Link, string? Failure)> IReceivedHost.MakeLinkAsync(string path, IProgress<double>? progress) =>
        _share is { } share
            ? MakeLinkAsync(share, null, path, progress)
            : Task.FromResult<(CloudLink?, string?)>((null, Strings.Upload_Failed));

    void IReceivedHost.BeforeClipboardWrite()
    {
        _monitor?.IgnoreOwnWrite();
    }

    void IReceivedHost.RequestPremium()
    {
        RequestPremium();
    }

    /// <summary>
    /// When this is null, EditPicture does nothing.
    /// </summary>
    public Action<BitmapSource, Action<BitmapSource>>? PictureEditor { get; set; }

    void IReceivedHost.EditPicture(BitmapSource picture, Action<BitmapSource> edited)
    {
        PictureEditor?.Invoke(picture, edited);
    }

    private void OnReceiveClick(object sender, RoutedEventArgs e)
    {
        if (_share is not { } share)
        {
            return;
        }
        // Open cards are closed and the collapse timer is stopped so the island stays open behind
        // the hub.
        _uploads?.Cancel();
        _files?.Cancel();
        _collapseTimer.Stop();
        // The hub is built once, and its handlers are attached only at that point so they never
        // stack.
        if (_hub == null)
        {
            _hub = new HubPanel();
            _hub.Activity += name => ActivityCompleted?.Invoke(name);
            _hub.SendToPhone = SendToPhoneFromHubAsync;
            _hub.SignInRequested += () => AccountRequested?.Invoke();
            _hub.QrChanged += Render;
            // A found text offer closes the hub before the offer is received.
            _hub.TextFound += offer =>
            {
                CloseHub();
                Render();
                ReceiveLanOffer(offer);
            };
            _hub.Closed += () =>
            {
                CloseHub();
                // When the hub closes, hovering is marked true and CollapseUnlessHeld decides
                // whether to collapse.
                _hovering = true;
                Render();
                CollapseUnlessHeld();
            };
            HubView.Content = _hub;
        }
        // Old entries are pruned before the list is handed to the hub.
        FillSentBadge();
        _hub.Open(share, _sentFiles);
        Render();
    }

    /// <summary>Drops sent files whose links expired more than an hour ago.</summary>
    private void FillSentBadge()
    {
        var now = DateTimeOffset.UtcNow;
        // A link that expired 61 minutes ago is removed, while one that expired 59 minutes ago
        // stays.
        _sentFiles.RemoveAll(f => f.ExpiresAt <= now - TimeSpan.FromHours(1));
    }

    private FileShareWindow FilesCard()
    {
        // The card is created on first use and reused after that.
        return _files ??= new FileShareWindow(this);
    }

    private void EndUploadView()
    {
        // The view resets only after an upload has finished; while one is running this call has no
        // effect.
        if (_uploadFinished)
        {
            _uploadFinished = false;
            _uploadProgress = null;
            _sendFile = null;
            Render();
        }
    }
}
