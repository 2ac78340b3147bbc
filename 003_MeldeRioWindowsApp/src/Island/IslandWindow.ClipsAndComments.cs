using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    internal static string Ago(TimeSpan age)
    {
        if (age < TimeSpan.FromMinutes(1)) { return Strings.Clip_Ago_Now; }
        if (age < TimeSpan.FromHours(1)) { return Strings.Format(Strings.Clip_Ago_Minutes, (int)age.TotalMinutes); }
        if (age < TimeSpan.FromDays(1)) { return Strings.Format(Strings.Clip_Ago_Hours, (int)age.TotalHours); }
        return Strings.Format(Strings.Clip_Ago_Days, (int)age.TotalDays);
    }

    private void OnClipRowDown(object? sender, MouseButtonEventArgs e)
    {
        // The sender is the row itself, so a press that started on its pin or delete button is
        // never recorded as a row press.
        if (IsInsideButton(e.OriginalSource as DependencyObject, sender as DependencyObject ?? this)) { return; }
        if (sender is FrameworkElement row && row.Tag is ClipRow clip)
        {
            _pressedRow = clip;
            _pressPoint = e.GetPosition(this);
        }
    }

    private void OnClipRowMove(object? sender, MouseEventArgs e)
    {
        // A move without the left button held, or after a leave cleared the press, starts no drag.
        if (_pressedRow is not { } row || e.LeftButton != MouseButtonState.Pressed) { return; }
        var moved = e.GetPosition(this) - _pressPoint;
        // Under the system drag threshold a jitter stays a click, not a drag.
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) { return; }
        // The press is cleared before the drag, so the release after a drop is not taken as a
        // copy.
        _pressedRow = null;
        StartDrag(sender as DependencyObject ?? this, row);
    }

    /// <summary>A release on the row copies the row back. A press on a pin or delete button was never
    /// recorded, so clicking either is not a copy.</summary>
    private void OnClipRowUp(object? sender, MouseButtonEventArgs e)
    {
        if (_pressedRow is not { } row) { return; }
        _pressedRow = null;
        CopyBack(row);
    }

    private void OnClipRowLeave(object? sender, MouseEventArgs e) => _pressedRow = null;

    private void OnClipCopy(object? sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element && element.Tag is ClipRow row) { CopyTick.ShowIf(CopyBack(row), sender); }
    }


    /// <summary>A ghost window follows the cursor for the length of the drag.</summary>
    private void StartDrag(DependencyObject source, ClipRow row)
    {
        // CreateDragData returning null means the entry could not be offered for a drop; no drag
        // state is set then.
        var data = ClipboardTransfer.CreateDragData(row.Entry, TimeProvider.System);
        if (data is null)
        {
            ShowFeedback(Strings.Clip_DragFailed, warning: true);
            return;
        }

        _dragging = true;
        _dragEntryId = row.Entry.Id;
        // A collapse tick must not land mid-drag.
        _collapseTimer.Stop();
        _hoverDwell.Stop();
        _dragGhost ??= new DragGhostWindow();
        ShowGhost(_dragGhost, row);
        void OnGiveFeedback(object? _, GiveFeedbackEventArgs e) => _dragGhost.Feedback(e);
        DragDrop.AddGiveFeedbackHandler(source, OnGiveFeedback);
        try
        {
            // Only a drop that some target accepted counts as a completed copy.
            if (DragDrop.DoDragDrop(source, data, DragDropEffects.Copy) != DragDropEffects.None)
            {
                ActivityCompleted?.Invoke(ActivityName.CopyToClipboard);
            }
        }
        catch (COMException)
        {
            // The target could not pull the data; DoDragDrop throws instead of returning None then.
            ShowFeedback(Strings.Clip_DragFailed, warning: true);
        }
        finally
        {
            // Cleanup runs even if the drag throws, so the island never stays marked as dragging
            // and can still collapse.
            DragDrop.RemoveGiveFeedbackHandler(source, OnGiveFeedback);
            _dragGhost.End();
            _dragging = false;
            _dragEntryId = null;
            // The pointer may have left the island during the drag, so collapse is checked again
            // afterwards.
            CollapseUnlessHeld();
            // A capture that landed mid-drag is waiting on this.
            if (_historyDirty) { Render(); }
        }
    }

    private static void ShowGhost(DragGhostWindow ghost, ClipRow row)
    {
        var entry = row.Entry;
        // A text-free bundle shows its image thumbnails; a bundle with text, or with no images,
        // falls through to the glyph and preview.
        if (entry.Kind == ClipboardKind.Bundle
            && string.IsNullOrWhiteSpace(entry.Text))
        {
            IReadOnlyList<ClipImage>? images = entry.Images;
            if (images is { Count: > 0 })
            {
                ghost.Begin(images.Select(image => image.Thumbnail).ToList());
                return;
            }
        }
        if (entry.Kind == ClipboardKind.Image)
        {
            ghost.Begin([row.Thumbnail]);
            return;
        }
        ghost.Begin(row.Glyph, row.Preview);
    }

    private void CollapseUnlessHeld()
    {
        _pointerInside = PointerOnIsland;
        // The island stays open while the pointer is over it, a drag runs, a detail is opening or
        // a zoom is shown.
        if (!_pointerInside && !_dragging && !DetailOpening && _zoom is null)
        {
            _collapseTimer.Interval = CollapseDelay;
            _collapseTimer.Start();
        }
    }

    private bool CopyBack(ClipRow row)
    {
        // The monitor is told before the write, so the island's own copy-back is not captured as a
        // new history entry.
        _monitor?.IgnoreOwnWrite();
        var copied = ClipboardTransfer.CopyBack(row.Entry, TimeProvider.System);
        ClipboardWriteCompleted(copied);
        ShowFeedback(copied ? Strings.Clip_Copied : Strings.Clip_CopyFailed, warning: !copied);
        return copied;
    }

    /// <summary>A successful clipboard write counts as a completed copy.</summary>
    private void ClipboardWriteCompleted(bool copied)
    {
        if (copied) { ActivityCompleted?.Invoke(ActivityName.CopyToClipboard); }
    }

    public void NotifyBundleSaveFailed() { ShowFeedback(Strings.Detail_SaveFailed, warning: true); }
    DropAnchor IDropHost.DetailAnchor() => DropTarget();
    void INoteHost.BeforeClipboardWrite() { _monitor?.IgnoreOwnWrite(); }
    void INoteHost.ClipboardWriteCompleted(bool success) { ClipboardWriteCompleted(success); }
    void IDropHost.DetailSnapped() => Recoil();
    void IDropHost.DetailMerged() => Gulp();
    void IDropHost.DetailOpened()
    {
        EndUploadView();
        _collapseTimer.Stop();
        _hoverDwell.Stop();
        _pointerInside = PointerOnIsland;
        if (_hovering) { _hovering = false; Render(); }
    }

    void IDropHost.DetailClosed() => CollapseUnlessHeld();

    /// <summary>Failures go to a toast so they do not look like success.</summary>
    private void ShowFeedback(string text, bool warning)
    {
        // A warning goes to a toast and leaves the inline feedback line and its timer untouched.
        if (warning) { (_toast ??= new ToastWindow(PetAnchorNow)).Pop(text); return; }
        ClipFeedback.Text = text;
        ClipFeedback.SetResourceReference(TextBlock.ForegroundProperty, pelbera.byw.abB());
        // Stopping before starting restarts the timer, so each new message gets the full display
        // time.
        _feedbackTimer.Stop();
        _feedbackTimer.Start();
    }

    private void OnClipPin(object? sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: ClipRow row }) { _history?.TogglePin(row.Entry.Id); }
    }

    private void OnClipDelete(object? sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: ClipRow row }) { _history?.Remove(row.Entry.Id); }
    }

    private void OnClipClear(object? sender, RoutedEventArgs e) => _history?.ClearUnpinned();

    private static List<FolderEntry> SharedFolders(IEnumerable<ClipboardFolder> folders, Func<string, int> count)
        => folders.Select((f, i) => new FolderEntry(f.Id, f.Name, SharedFolderBrush(i), count(f.Id).ToString(CultureInfo.CurrentCulture))).ToList();

    /// <summary>The new-folder request is remembered by name only; the tab it belongs to takes it back
    /// once a folder of that name exists.</summary>
    private string? TakeNewFolder(IslandTab tab, IEnumerable<ClipboardFolder> folders)
    {
        // A request made from another tab is left for that tab to take.
        if (_newFolder is not { } wanted || wanted.Tab != tab) { return null; }
        // Names are compared case-insensitively under the current culture, so "Work" claims a
        // created "work".
        var folder = folders.FirstOrDefault(f => string.Equals(f.Name, wanted.Name, StringComparison.CurrentCultureIgnoreCase));
        if (folder is null) { return null; }
        _newFolder = null;
        return folder.Id;
    }

    private void WireSharedFolders(FolderColumn column, IslandTab tab)
    {
        column.KeyboardWanted += () => SetBookmarkFocus(true);
        column.CreateRequested += name => { _newFolder = (tab, name); FolderCreateRequested?.Invoke(name); };
        column.RenameRequested += (id, name) => FolderRenameRequested?.Invoke(id, name);
        column.DeleteRequested += id => FolderDeleteRequested?.Invoke(id);
    }

    private void WireClipboardFolders()
    {
        WireSharedFolders(ClipFolders, IslandTab.Clipboard);

        ClipFolders.Picked += id =>
        {
            if (id != _selectedFolderId)
            {
                _selectedFolderId = id;
                _historyDirty = true;
                Render();
            }
        };

        ClipFolders.FolderDragOver += (_, e) =>
        {
            // Folders accept only a drag of a clip row from this window; other drags get no
            // effect.
            if (_dragEntryId is not null) { e.Effects = DragDropEffects.Copy; }
        };
        ClipFolders.FolderDrop += (folderId, _) =>
        {
            // Nothing happens if the dragged entry is no longer in history, e.g. deleted mid-drag.
            if (_history is not { } h || _dragEntryId is not { } id
                || h.Items.FirstOrDefault(item => item.Id == id) is not { } entry) { return; }
            // Same folder as a drop is not a move — re-dropping must not surface a limit message.
            if (entry.FolderId == folderId) { return; }
            // The name is read before the move; a null folder Id means the entry leaves its
            // folder.
            var name = folderId is null ? null : h.Folders.FirstOrDefault(f => f.Id == folderId)?.Name;
            if (h.MoveToFolder(id, folderId))
            {
                ShowFeedback(name is null
                    ? Strings.Clip_RemovedFromFolder
                    : Strings.Format(Strings.Clip_SavedToFolder, name), warning: false);
            }
            else
            {
                // A refused move is reported as the folder limit with a fixed count of 100.
                ShowFeedback(Strings.Format(Strings.Clip_FoldersFull, 100), warning: true);
            }
        };
    }

    /// <summary>A folder name that could not be saved.</summary>
    public void ShowFolderError(string message)
    {
        // A failed save clears the waiting request, so a later folder with that name is not taken
        // as the new one.
        _newFolder = null;
        ShowFeedback(message, warning: true);
    }

    private void OnClipPause(object? sender, RoutedEventArgs e)
    {
        if (_monitor is { } monitor) { monitor.Paused = !monitor.Paused; _historyDirty = true; Render(); }
    }

    /// <summary>A press that belongs to a button inside the row is not the row's own gesture. Sender is
    /// the row's border, so the walk stops there.</summary>
    private static bool IsInsideButton(DependencyObject? node, DependencyObject stop)
    {
        // Visual nodes walk the visual tree and others, such as text content elements, the logical
        // tree; the walk ends at the top or at the row.
        for (; node is not null && node != stop;
             node = node is System.Windows.Media.Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
        {
            if (node is ButtonBase) { return true; }
        }
        return false;
    }

    /// <summary>True while the photo being viewed is the user's own.</summary>
    private bool ViewingMine => _viewing is not null && _viewing == _friends?.MyUid;

    /// <summary>
    /// Drafts are keyed by person and photo time in Unix milliseconds, so each photo of a person
    /// keeps its own draft.
    /// </summary>
    private string DraftKey => $"{_viewing}{Space}{_viewingAt?.ToUnixTimeMilliseconds()}";

    private void OnCommentsListLoaded(object? sender, RoutedEventArgs e)
    {
        CommentsList.ItemsSource = _commentRows;
        CommentsList.ApplyTemplate();
        _commentsScroller = CommentsList.Template.FindName(pelbera.byw.anM(), CommentsList) as ScrollViewer;
        // Reaching the end of the list clears the new-comments badge.
        _commentsScroller?.ScrollChanged += (_, _) =>
        {
            if (AtEnd() && _commentsNew > 0) { _commentsNew = 0; CommentsNew.Visibility = Visibility.Collapsed; }
        };
        // The list may load more than once; the paste handler is added to the input only the first
        // time.
        if (_pasteHooked) { return; }
        _pasteHooked = true;
        DataObject.AddPastingHandler(CommentInput, (_, args) =>
        {
            // Pasted line feeds are flattened to one line.
            if (args.DataObject.GetData(DataFormats.UnicodeText) is string text)
            {
                // The pasted data object is replaced, so any other formats in the paste are
                // dropped.
                args.DataObject = new DataObject(DataFormats.UnicodeText, OneLine(text));
            }
        });
    }

    /// <summary>Where each person's comments start: the column is reset, and the box gets back what
    /// was typed for this photo, not a text half-written to someone else.</summary>
    private void StartComments(bool mine)
    {
        // A pending undo is committed before the column is reset, so it is not dropped along with
        // the old person's state.
        CommitUndo();
        _pending.Clear();
        _deleted.Clear();
        _theirComments = null;
        _commentsNew = 0;
        _lostDraft = null;
        _commentsAfterConnect = false;
        CommentInput.Text = _drafts.GetValueOrDefault(DraftKey) ?? string.Empty;
        // Ready is set before AskComments, which sets Loading only when there is another person's
        // column to ask for.
        _commentsLoad = CommentsLoad.Ready;
        if (!mine) { AskComments(); }
    }

    /// <summary>The one place a comments request starts; without a connection the column fails at once.</summary>
    private void AskComments()
    {
        if (Photos is not { } photos || _viewing is not { } uid) { return; }
        _commentsLoad = CommentsLoad.Loading;
        // Each ask bumps the token, so a wait started by an earlier ask can tell it has been
        // overtaken.
        var token = ++_commentsAsk;
        // The token is bumped before the connection check, so a failure here still cancels any
        // earlier wait.
        if (_friends?.Connected != true) { _commentsLoad = CommentsLoad.Failed; return; }
        photos.AskCommentsAsync(uid);
        _ = WaitOnComments(token);
    }

    /// <summary>What the server said about the comments column of the person being viewed.</summary>
    public void OnComments(FriendsMessage message)
    {
        if (_viewing is not { } uid) { return; }
        var mine = ViewingMine;
        switch (message)
        {
            case CommentsLoaded { Uid: var commentsUid, Comments: var list }:
                // An answer for someone other than the person now viewed is stale and ignored; on
                // the user's own photo the list comes from the friends store instead.
                if (commentsUid != uid || mine) { return; }
                _theirComments = list;
                _commentsLoad = CommentsLoad.Ready;
                break;
            case CommentAdded { Uid: var commentsUid, Comment: var added, Mine: true }:
                if (commentsUid != uid) { return; }
                // The echo replaces the optimistic row by matching text; a row already carrying
                // the echoed Id is left alone.
                _pending.RemoveAll(row => row.Text == added.Text);
                // Own comments on another person's photo are added only if no comment with the
                // same photo time and text is there already, so a CommentsLoaded that already held
                // it does not double it.
                if (!mine && (_theirComments is not { } theirs
                    || theirs.All(c => c.At != added.At || c.Text != added.Text)))
                {
                    _theirComments = [.. _theirComments ?? Array.Empty<StoryComment>(), added];
                }
                break;
            case CommentRemoved { Uid: var commentsUid, CommentId: var gone }:
                if (commentsUid != uid || mine) { return; }
                _theirComments = _theirComments?.Where(c => c.Id != gone).ToList();
                break;
            // A refusal is matched to its pending row by nonce; when no row matches, it only
            // counts if it carries no nonce and the column is still loading, otherwise a late
            // refusal for an earlier send is dropped.
            case CommentRefused { Uid: var commentsUid, Nonce: var nonce } refused:
                var index = nonce is { } token ? _pending.FindIndex(r => r.Nonce == token) : -1;
                if (commentsUid != uid || index < 0)
                {
                    // A refusal without a nonce answers the ask itself.
                    if (nonce is null && commentsUid == uid && _commentsLoad == CommentsLoad.Loading)
                    {
                        _commentsLoad = CommentsLoad.Failed;
                        break;
                    }
                    return;
                }
                if (refused.Code == ErrorCodes.StoryGone)
                {
                    // The photo is gone, so the refused text and whatever is still in the box are
                    // kept together as one lost draft, joined by a space with empty parts skipped,
                    // e.g. "nice" and "" give "nice".
                    _lostDraft = string.Join(
                        Space,
                        new[] { _pending[index].Text, CommentInput.Text.Trim() }.Where(t => t.Length > 0));
                    _pending.RemoveAt(index);
                    ShowStoryGone();
                    return;
                }
                // The limit day is taken in UTC, so it turns over at UTC midnight rather than
                // local midnight.
                if (refused.Code == ErrorCodes.CommentLimit)
                { _commentLimitDay = DateOnly.FromDateTime(DateTime.UtcNow); }
                // Any other refusal keeps the row on screen marked failed, so the text is not
                // silently lost.
                _pending[index] = _pending[index] with { Failed = true };
                break;
            default:
                return;
        }
        FillComments();
    }

    /// <summary>The comments the column shows: deleted ones and the one awaiting undo left out, in Id order.</summary>
    private IReadOnlyList<StoryComment> ShownComments() =>
        (ViewingMine ? _friends?.Comments : _theirComments) is { } theys
            ? theys.Where(c => !_deleted.Contains(c.Id) && c.Id != _undo?.Comment.Id).OrderBy(c => c.Id).ToList()
            : [];

    private void OnCommentsToggle(object? sender, RoutedEventArgs e)
    {
        _commentsOpen = !_commentsOpen;
        // Opening comments closes the openers panel so only one shows at a time.
        if (_commentsOpen) { _openersOpen = false; }
        SetViewerKeys(true);
        FillOpeners();
    }

    /// <summary>Close the comments column and hand focus back to the button that opened it, so keyboard
    /// and screen reader users land somewhere named instead of losing their place.</summary>
    private void CloseCommentsColumn()
    {
        _commentsOpen = false;
        FillOpeners();
        PhotoCommentsButton.Focus();
    }

    private void OnCommentsRetry(object? sender, RoutedEventArgs e) { _ = RetryCommentsAsync(); }

    /// <summary>Connected, the retry asks again at once; otherwise it retries the connection and fails the
    /// column if it is still down after the wait.</summary>
    private async Task RetryCommentsAsync()
    {
        if (Photos is not { } photos) { return; }
        // Asking first and then filling shows the Loading state at once.
        if (_friends?.Connected == true) { AskComments(); FillComments(); return; }
        _commentsLoad = CommentsLoad.Loading;
        // Only another person's column needs asking again once the connection is back; the user's
        // own comments need no ask.
        _commentsAfterConnect = !ViewingMine;
        // Sharing the counter with AskComments means a fresh ask during the delay stops this retry
        // from failing the column.
        var token = ++_commentsAsk;
        FillComments();
        await photos.RetryAsync();
        await Task.Delay(RetryShownFor);
        // The column is failed only if nothing newer was asked, it is still loading and the
        // connection is still down after the wait.
        if (token == _commentsAsk && _commentsLoad == CommentsLoad.Loading && _friends?.Connected != true)
        { _commentsLoad = CommentsLoad.Failed; FillComments(); }
    }

    private void OnCommentsToEnd(object? sender, RoutedEventArgs e) { _commentsScroller?.ScrollToEnd(); }
}
