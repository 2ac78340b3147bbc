/*
 * Decides whether files or text dragged over the island shell are accepted, and records where they
 * could go. OnShellDragEnter filters out drags it should ignore, then classifies the dragged paths
 * into cloud, LAN, bookmark, friend, personal, edit and tools destinations. On the first accepted
 * entry it captures all per-drag flags, plan limits and pending send file in one go.
 * OnShellDragOver reuses that captured state to update the drop effect, the locked tools card and
 * the LAN or cloud choice. The Share setter and ShowSent feed the state that Uploading and
 * SentShowing derive from.
 */
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Share;

using R = pelbera.byw;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    public MeldeRio.Windows.Core.Share.ShareClient? Share
    {
        set
        {
            _share = value;
            if (_mode != IslandMode.Hidden) Render();
        }
    }

    public Func<Task<MeldeRio.Windows.Core.Share.Inbox>>? OpenInbox { get; init; }

    private bool Uploading => _uploadHover || _uploadProgress != null || LanPicking || FriendPicking || SentShowing || HeifShowing;

    /// <summary>
    /// The confirmation shows until its deadline, but is suppressed while a drag hovers, an upload
    /// runs or LAN picking is active.
    /// </summary>
    private bool SentShowing => _sent is { } s && DateTimeOffset.UtcNow < s.Until && !_uploadHover && _uploadProgress == null && !LanPicking;

    private void ShowSent(string title, string size)
    {
        _sent = (title, size, DateTimeOffset.UtcNow + TimeSpan.FromSeconds(2.6));
        Render();
    }

    private void OnShellDragEnter(object sender, System.Windows.DragEventArgs e)
    {
        // Every event is counted, including ones ignored below.
        _dragEvents++;
        if (_dragging || _dragEntryId is not null) return;
        // With the bookmarks or photo pane open in the expanded view, a fresh drag is left
        // unhandled.
        var cleared = !_uploadHover && _view == IslandView.Expanded && (_bookmarksShown || PhotoPaneShown);
        if (cleared) return;
        if (LanPicking || FriendPicking)
        {
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
            return;
        }
        // Before hover starts, drags are accepted only inside the shell target rectangle.
        if (!_uploadHover && !InsideShellTarget(e.GetPosition(Shell))) { e.Effects = System.Windows.DragDropEffects.None; e.Handled = true; return; }
        // Once hovering with a file drag, the effect is refreshed without classifying the files
        // again.
        if (_uploadHover && !_draggingText)
        {
            e.Effects = _uploadProgress == null ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
            e.Handled = true;
            return;
        }
        var files = DraggedPaths(e.Data);
        // Text is considered only when no file paths came with the drag.
        if (files.Count == 0 && IsTextDrag(e.Data, out var text)) { EnterTextDrag(text, e); return; }
        // Images take priority: if any image is present, no video or sendable file is picked. A
        // video is preferred over other sendable files.
        var anyImage = files.Any(ImagePreparer.LooksLikeImage);
        var video = anyImage ? null : FileTransfer.FirstVideo(files);
        var sendable = anyImage ? null : video ?? FileTransfer.FirstSendableOrFolder(files);
        var cloud = _share is not null && (anyImage || sendable is not null);
        var lan = LanAvailable && files.Any(p => File.Exists(p) || Directory.Exists(p));
        var bookmark = _bookmarks is not null && files.Any(p => File.Exists(p) || Directory.Exists(p));
        var friend = _share is not null && FriendsReady && files.Any(p => File.Exists(p) || Directory.Exists(p));
        var personal = _share is not null && files.Any(p => File.Exists(p) || Directory.Exists(p));
        var edit = CanEdit(files);
        // The last argument is true when no path has the extension from `R.dc()`, or when
        // ToolsHeif.Readable is set.
        var tools = ToolsEntry.Classify(files, ToolsEngineAvailability.Has, Directory.Exists, ToolsPdfInfo.For(files, 60), null, edit, !files.Any(p => Path.GetExtension(p).Equals(R.dc(), StringComparison.OrdinalIgnoreCase)) || ToolsHeif.Readable);
        // A drag that fits no destination is left unhandled, so its effect stays as the system set
        // it.
        if (!cloud && !lan && !bookmark && !friend && !personal && !edit && tools is null) return;
        // The drop effect is Copy only when no upload is in progress.
        e.Effects = _uploadProgress == null ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        e.Handled = true;
        // The per-drag state is captured once, on the first accepted entry, and DragOver then
        // relies on it.
        if (!_uploadHover)
        {
            _uploadHover = true;
            _dragCloud = cloud;
            _dragLan = lan;
            _dragBookmark = bookmark;
            _dragFriend = friend;
            _toolsDrag = tools;
            _toolsFiles = [.. files];
            _toolsTarget = false;
            _toolsHot = -1;
            _dragPersonal = personal;
            _personalHot = PersonalCard.None;
            ProbeStory(files);
            _dragEdit = edit;
            _dragEditName = edit ? Path.GetFileName(files[0]) : null;
            _heifFile = null;
            _bmTarget = _lanStrip = _friendTarget = _personalTarget = _editTarget = false;
            _videoPremiumOnly = !Plan.IsPremium && video is not null;
            // Over the cloud limit means: not premium, not a video, and the sendable path is a
            // file larger than Plan.CloudFileBytes.
            _cloudOverLimit = !Plan.IsPremium && video is null && sendable is not null && !Directory.Exists(sendable) && SizeOf(sendable) > Plan.CloudFileBytes;
            var lanFiles = files.Where(File.Exists).ToList();
            // Over the LAN limit only when no folder is dragged and every existing file exceeds
            // Plan.LanFileBytes. One small file clears the flag.
            _lanOverLimit = !Plan.IsPremium && lanFiles.Count > 0 && !files.Any(Directory.Exists) && lanFiles.All(p => SizeOf(p) > Plan.LanFileBytes);
            // The LAN target is preselected when the cloud is not offered.
            _lanTarget = !cloud;
            // During an upload the pending send file is left untouched.
            if (_uploadProgress == null) { _sendFile = sendable; _sendVideo = video is not null; }
            if (!Plan.IsPremium && files.Any(Directory.Exists)) MeasureDraggedAsync(files, sendable);
            _collapseTimer.Stop();
            Render();
        }
    }

    private void OnShellDragOver(object sender, System.Windows.DragEventArgs e)
    {
        _dragEvents++;
        // DragOver arriving before any accepted entry runs the entry logic instead.
        if (!_uploadHover) { OnShellDragEnter(sender, e); return; }
        e.Effects = _uploadProgress == null ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        e.Handled = true;
        TrackBookmarkDrag(e);
        if (_toolsTarget && _toolsHot >= 0 && _toolsDrag!.Targets[_toolsHot].Locked) e.Effects = System.Windows.DragDropEffects.None;
        if (_dragCloud && _dragLan && LanAvailable)
        {
            // LAN is wanted when the LAN strip is hot or the pointer is at or right of LanZone's
            // left edge. FillLan runs only when the choice changes.
            var wantLan = _lanStrip || e.GetPosition(LanZone).X >= 0;
            if (wantLan != _lanTarget) { _lanTarget = wantLan; FillLan(); }
        }
    }

    private bool InsideShellTarget(System.Windows.Point point)
    {
        // The target is centred horizontally and anchored at the top. For a shell 400 wide and a
        // target 200 wide, X from 100 to 300 and Y from 0 to height are accepted.
        var (width, height, _) = _shellTarget;
        var left = (Shell.ActualWidth - width) / 2;
        return point.X >= left && point.X <= left + width && point.Y >= 0 && point.Y <= height;
    }
}
