/*
 * Runs two parts of the island window: the notes tab list and the panel in the photo viewer that
 * shows who opened my own story. RebuildNotesList filters the notes book by the selected folder,
 * puts a "new" or "full" card first and feeds the folder sidebar; folder picks and card clicks
 * lead back into it or into the note editor. FillOpenersList sets every openers element from
 * friend state, connection status and the _openersOpen and _openersShown flags. FillOpeners pairs
 * it with the comments refresh, so toggling, closing and retrying redraw both together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using Strings = MeldeRio.Windows.App.Resources.Strings;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    private void RebuildNotesList()
    {
        // Without a notes book nothing is rebuilt and _notesDirty keeps its value.
        if (_notes is not { } book) return;
        _notesDirty = false;

        // A folder just created on the Notes tab becomes the selection; then a selection no longer
        // in the book falls back to null, which means all notes.
        var added = TakeNewFolder(IslandTab.Notes, book.Folders);
        if (added is not null) _notesFolderId = added;
        if (_notesFolderId is not null && book.Folders.All(f => f.Id != _notesFolderId))
            _notesFolderId = null;

        // Maps folder id to name. A note with a null FolderId is looked up under an empty key, and
        // any missing entry is labelled Strings.Folder_All.
        var folders = book.Folders.ToDictionary(f => f.Id, f => f.Name);
        var cards = book.Notes
            .Where(n => _notesFolderId is null || n.FolderId == _notesFolderId)
            .OrderByDescending(n => n.UpdatedAt)
            .Select(n => ToNoteRow(n, folders.GetValueOrDefault(n.FolderId ?? string.Empty) ?? Strings.Folder_All))
            .ToList();
        // 便签已满时, 第一张卡换成已满提示
        bool full = book.IsFull;
        // Index 0 always holds a head card with a null Note. When the book is full it is a locked,
        // disabled notice formatted with 20, which OnNoteClick routes to RequestPremium. Otherwise
        // it is an enabled "new" card.
        cards.Insert(0, full
            ? new NoteRow(null, Strings.Note_Full, Strings.Format(Strings.Note_FullHint, 20), string.Empty, false) { Locked = true }
            : new NoteRow(null, "➕ " + Strings.Note_New, string.Empty, string.Empty, true));
        NoteList.ItemsSource = cards;
        // The stagger animation replays only when the shown folder differs from the last build, so
        // a rebuild after an edit in the same folder does not replay it.
        if (_notesListFolderId != _notesFolderId)
        {
            _notesListFolderId = _notesFolderId;
            StaggerIn(NoteList, 45);
        }

        int count = book.Notes.Count;
        // With a plan cap, 12 notes and a cap of 20 show "12/20" and give the meter a fraction of
        // 12/20 = 0.6. Without a cap the count is plain culture-formatted text and Meter is null.
        NoteFolders.Show(new FolderView(
            Strings.Note_AllNotes,
            AllGlyph,
            Plan.MaxNotes is { } cap ? $"{count}/{cap}" : count.ToString(System.Globalization.CultureInfo.CurrentCulture),
            SharedFolders(book.Folders, book.CountIn),
            _notesFolderId,
            _notesFolderId is null)
        {
            AllCountFull = full,
            Meter = Plan.MaxNotes is { } limit ? (Strings.Note_OnFree, $"{count}/{limit}", (double)count / limit, full) : null,
        });
    }

    private NoteRow ToNoteRow(Note note, string folder)
    {
        // The metadata line joins the folder name, checklist progress (done, total) and any
        // reminder with a middle dot.
        var meta = new List<string> { folder };
        if (note.Checklist.Count > 0)
            meta.Add(Strings.Format(Strings.Note_Progress,
                note.Checklist.Count(i => i.Done), note.Checklist.Count));
        // A daily reminder shows its time of day; otherwise a one-off RemindAt
        // shows its own time.
        if (note.DailyAt is not null) meta.Add($"\u23F0 {Strings.Format(Strings.Note_Daily, ReminderWhen(note))}"); else if (note.RemindAt is { } at) meta.Add($"\u23F0 {ReminderTime(at)}");
        // A blank or whitespace title is shown as Note_Untitled.
        return new NoteRow(note,
            string.IsNullOrWhiteSpace(note.Title) ? Strings.Note_Untitled : note.Title,
            NotePreview(note),
            string.Join(" \u00B7 ", meta),
            true);
    }

    private string NotePreview(Note note)
    {
        // The preview cache is keyed by note id and checked against UpdatedAt, so any edit forces
        // a new parse.
        if (_previews.TryGetValue(note.Id, out var cached) && cached.Item1 == note.UpdatedAt)
            return cached.Item2;
        var text = string.Empty;
        if (!string.IsNullOrWhiteSpace(note.Body))
            try
            {
                // The body is loaded as XAML flow content into a throwaway FlowDocument, and its
                // plain text, with whitespace collapsed, becomes the preview.
                var document = new FlowDocument();
                var range = new TextRange(document.ContentStart, document.ContentEnd);
                using var stream = new MemoryStream(Encoding.UTF8.GetBytes(note.Body));
                range.Load(stream, DataFormats.Xaml);
                text = CollapseWhitespace(range.Text);
            }
            catch (Exception exception)
                when (exception is ArgumentException or System.Xml.XmlException or XamlParseException or InvalidOperationException) { }
        // A body that fails with one of the listed exceptions leaves an empty preview. That result
        // is cached as well, so the body is not parsed again until the note changes.
        _previews[note.Id] = (note.UpdatedAt, text);
        return text;
    }

    /// <summary>
    /// A daily time of day is added to today's date so the time-of-day format can be applied.
    /// Otherwise the value comes from RemindAt, which must then be set.
    /// </summary>
    private static string ReminderWhen(Note note) => note.DailyAt is { } at
        ? DateTime.Today.Add(at)
            .ToString(Strings.Fmt_TimeOfDay, System.Globalization.CultureInfo.CurrentCulture)
        : ReminderTime(note.RemindAt!.Value);
    /// <summary>
    /// A reminder on today's local date shows only its time, and any other day shows date and time.
    /// </summary>
    private static string ReminderTime(DateTimeOffset at)
    {
        var local = at.ToLocalTime();
        return local.Date == DateTimeOffset.Now.Date
            ? local.ToString(Strings.Fmt_TimeOfDay, System.Globalization.CultureInfo.CurrentCulture)
            : local.ToString(Strings.Fmt_DateTime, System.Globalization.CultureInfo.CurrentCulture);
    }

    private void WireNoteFolders()
    {
        WireSharedFolders(NoteFolders, IslandTab.Notes);
        NoteFolders.Picked += id =>
        {
            // Picking the folder that is already selected is ignored, which avoids a rebuild and a
            // replayed animation.
            if (id == _notesFolderId) return;
            _notesFolderId = id;
            RebuildNotesList();
        };
    }

    // 点卡片开编辑页; 已满的卡片去买高级版
    private void OnNoteClick(object sender, MouseButtonEventArgs e)
    {
        // Only elements tagged with a NoteRow respond. A note card reopens the current copy found
        // by id in _notes, and the head card passes null to OpenNote.
        if (sender is not FrameworkElement { Tag: NoteRow row }) return;
        if (row.Locked) RequestPremium();
        else if (row.Enabled) OpenNote(row.Note is { } note ? _notes?.Find(note.Id) : null);
    }

    private bool NoteOpen => _noteEditor?.IsOpen == true;
    private bool NoteHasChanges => _noteEditor?.IsDirty == true;
    // 编辑页有图片时, 内容要更高
    private double NoteExtraHeight => _noteEditor?.HasPictures == true ? NotePicturesExtra : 0;
    private void CloseNote() => _noteEditor?.Discard();

    private void FillOpenersList()
    {
        // The openers strip appears only while the viewer shows my own story and its foot is
        // visible. In every other case the panel is hidden and the method stops.
        var state = _friends;
        bool mine = _viewing is not null && _viewing == state?.MyUid;
        bool onScreen = PhotoViewerFoot.Visibility == Visibility.Visible;
        PhotoOpeners.Visibility = mine && onScreen ? Visibility.Visible : Visibility.Collapsed;
        if (!mine || !onScreen) { ShowOpenersList(false); return; }

        // state is non-null here because mine required a non-null _viewing equal to state?.MyUid.
        // Offline and retrying shows loading, offline alone shows the offline note, online with
        // nobody shows "none", and online with people shows the button.
        bool offline = !state!.Connected;
        bool retrying = offline && _openersRetrying;
        var people = state.Openers;
        int count = people.Count;
        PhotoOpenersButton.Visibility = offline || count == 0 ? Visibility.Collapsed : Visibility.Visible;
        PhotoOpenersNone.Visibility = !offline && count == 0 ? Visibility.Visible : Visibility.Collapsed;
        PhotoOpenersLoading.Visibility = retrying ? Visibility.Visible : Visibility.Collapsed;
        PhotoOpenersOffline.Visibility = offline && !retrying ? Visibility.Visible : Visibility.Collapsed;
        Pulse(PhotoOpenersLoading, retrying);
        PhotoOpenersNone.Text = Strings.Opened_None;
        PhotoOpenersOfflineText.Text = Strings.Opened_Offline;
        PhotoOpenersRetryText.Text = Strings.Opened_Retry;
        AutomationProperties.SetName(PhotoOpenersRetry, Strings.Opened_Retry);
        PhotoOpenersLoadingText.Text = Strings.Opened_Loading;
        if (count > 0)
        {
            FillOpenersStack(people);
            // A null name falls back to Friends_Unnamed. The visible label uses only the first
            // word of that name, while the accessible name uses the whole name.
            var first = people[0].Item1.Name ?? Strings.Friends_Unnamed;
            PhotoOpenersLabel.Text = count == 1
                ? Strings.Format(Strings.Opened_ByOne, first.Split(' ')[0])
                : Strings.Format(Strings.Opened_ByMany, count);
            PhotoOpenersButton.ToolTip = Strings.Opened_Tip;
            AutomationProperties.SetName(PhotoOpenersButton, Strings.Format(
                _openersOpen ? Strings.Opened_HideList : Strings.Opened_ShowList,
                count == 1 ? Strings.Format(Strings.Opened_ByOne, first) : Strings.Format(Strings.Opened_ByMany, count)));
        }
        PhotoOpenersButton.SetResourceReference(Control.BackgroundProperty,
            _openersOpen ? "Island.ImageLabelHoverBrush" : "Island.ImageLabelBrush");
        // The chevron turns to CommentCountFrom when the list is open and back to 0 when it
        // closes, over 250 ms.
        PhotoOpenersChevronTurn.BeginAnimation(RotateTransform.AngleProperty,
            Motion.To(_openersOpen ? CommentCountFrom : 0, 250));
        // The list panel stays hidden while the photo is still loading, even if _openersOpen is
        // set.
        ShowOpenersList(_openersOpen && PhotoViewerLoading.Visibility != Visibility.Visible);
        // The panel's own text and states are updated only while it is shown.
        if (!_openersShown) return;
        PhotoOpenersTitle.Text = Strings.Opened_ListTitle;
        PhotoOpenersCount.Text = offline ? string.Empty : count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        PhotoOpenersClose.ToolTip = Strings.Opened_CloseTip;
        AutomationProperties.SetName(PhotoOpenersClose, Strings.Opened_Close);
        AutomationProperties.SetName(PhotoOpenersList, Strings.Format(Strings.Opened_ListLabel, count));
        PhotoOpenersRowsLoading.Visibility = retrying ? Visibility.Visible : Visibility.Collapsed;
        Pulse(PhotoOpenersRowsLoading, retrying);
        // The message area covers both the offline and the empty case and is hidden during a
        // retry. Try again appears only when offline.
        PhotoOpenersMessage.Visibility = !retrying && (offline || count == 0) ? Visibility.Visible : Visibility.Collapsed;
        PhotoOpenersMessageTitle.Text = offline ? Strings.Opened_OfflineTitle : Strings.Opened_None;
        PhotoOpenersMessageBody.Text = offline ? Strings.Opened_OfflineBody : Strings.Opened_EmptyBody;
        PhotoOpenersTryAgain.Visibility = offline ? Visibility.Visible : Visibility.Collapsed;
        PhotoOpenersTryAgain.Content = Strings.Opened_TryAgain;
        PhotoOpenersList.Visibility = offline || count == 0 ? Visibility.Collapsed : Visibility.Visible;
        SyncOpenerRows(people);
        PhotoOpenersNewText.Text = Strings.Format(Strings.Opened_New, _openersNew);
        AutomationProperties.SetName(PhotoOpenersNew, PhotoOpenersNewText.Text);
        // The "new" badge is hidden when offline or when _openersNew is zero or less.
        PhotoOpenersNew.Visibility = offline || _openersNew <= 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    // 白色圆里放头像, 超过三个用加号标在后面
    private void FillOpenersStack(IReadOnlyList<(FriendInfo Friend, DateTimeOffset At)> rows)
    {
        // The stack is rebuilt on every call. Each avatar after the first overlaps the one before
        // by 10 px; for example, 5 openers give three avatars and a "+2" chip.
        PhotoOpenersStack.Children.Clear();
        foreach (var row in rows.Take(3))
        {
            var friend = row.Friend;
            var ring = new Border
            {
                Width = 24, Height = 24, CornerRadius = new CornerRadius(7.6), BorderThickness = new Thickness(2),
                Margin = new Thickness(PhotoOpenersStack.Children.Count == 0 ? 0 : -10, 0, 0, 0),
            };
            ring.SetResourceReference(Border.BorderBrushProperty, "Picture.OverlayIcon");
            ring.SetResourceReference(Border.BackgroundProperty, "Picture.OverlayIcon");
            ring.Child = new AvatarView { Avatar = friend.Avatar, NameText = friend.Name, Seed = friend.Uid, Size = 20 };
            PhotoOpenersStack.Children.Add(ring);
        }
        if (rows.Count <= 3) return;
        var more = new Border
        {
            MinWidth = 24, Height = 24, CornerRadius = new CornerRadius(9), BorderThickness = new Thickness(2),
            Margin = new Thickness(-10, 0, 0, 0),
        };
        more.SetResourceReference(Border.BorderBrushProperty, "Picture.OverlayIcon");
        more.SetResourceReference(Border.BackgroundProperty, "Picture.FloatingButtonBrush");
        var text = new TextBlock
        {
            Text = "+" + (rows.Count - 3), FontSize = 10.5, FontWeight = FontWeights.Bold,
            Margin = new Thickness(5, 0, 5, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        text.SetResourceReference(TextBlock.ForegroundProperty, "Picture.OverlayPrimary");
        more.Child = text;
        PhotoOpenersStack.Children.Add(more);
    }

    private void ShowOpenersList(bool show)
    {
        // Only a real change acts here, so repeated calls neither replay the slide nor reload the
        // rows.
        if (show == _openersShown) return;
        _openersShown = show;
        PhotoOpenersPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        // Hiding the panel also resets the new-opener counter.
        if (!show)
        {
            _openersNew = 0;
            return;
        }
        // Opening reloads the rows from the current Openers, scrolls to the top, then slides the
        // panel in from ZoneGap and fades it in over 260 ms.
        _openerRows.Clear();
        _openersNew = 0;
        foreach (var row in _friends?.Openers ?? [])
            _openerRows.Add(ToRow(row));
        _openersScroller?.ScrollToVerticalOffset(0);
        PhotoOpenersSlide.BeginAnimation(TranslateTransform.XProperty,
            Motion.FromTo(ZoneGap, 0, 260, Motion.ListIn));
        PhotoOpenersPanel.BeginAnimation(UIElement.OpacityProperty,
            Motion.FromTo(0, 1, 260, Motion.ListIn));
        // Focus is queued at Input priority rather than set at once, so it runs after the current
        // work.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => PhotoOpenersList.Focus());
    }

    private bool ViewerEscape()
    {
        // Returns false while viewer keys are off, leaving Escape to the caller. Otherwise
        // comments handle it first, then an open openers list, and only then does the viewer
        // close.
        if (!_viewerKeys) return false;
        if (CommentsEscape()) return true;
        if (_openersOpen) CloseOpenersList(); else ClosePhotoViewer();
        return true;
    }

    private void SetViewerKeys(bool on)
    {
        // The flag changes even when there is no window handle yet, but in that case no native
        // call is made.
        if (_viewerKeys == on) return;
        _viewerKeys = on;
        var handle = new WindowInteropHelper(this).Handle;
        if (handle == IntPtr.Zero) return;
        // The overlay also stays activatable while any typing flag or _bmFocus is set.
        OverlayNative.SetActivatable(handle, on || _typing || _typingPanel || _bmFocus);
        if (on)
        {
            // The window that had the foreground is remembered before activation so it can be
            // handed back later.
            _keysFrom = OverlayNative.Foreground();
            Activate();
            return;
        }
        // 面板在前台就交回去; 用户自己切走了就不抢
        if (OverlayNative.Foreground() == handle) OverlayNative.SetForeground(_keysFrom);
    }

    private void CheckStoryGone()
    {
        if (_viewing is not { } uid || _friends is not { } state ||
            PhotoViewerFoot.Visibility != Visibility.Visible) return;
        var own = state.List.FirstOrDefault(f => f.Uid == uid);
        // My own story is checked against the My* fields. A friend missing from List gives a null
        // time and counts as closed.
        var (openAt, open) = uid == state.MyUid
            ? (state.MyStatusAt, state.MyPhoto || state.MyVideo)
            : (own?.StatusAt, own is not null && (own.Photo || own.Video));
        // The story still counts as present only if its status time equals _viewingAt and it still
        // has a photo or video.
        if (openAt == _viewingAt && open) return;
        // The typed comment, or the last pending comment's text when the input is blank, is kept
        // in _lostDraft before ShowStoryGone clears the input.
        _lostDraft = CommentInput.Text.Trim() is { Length: > 0 } t ? t : _pending.LastOrDefault()?.Text;
        ShowStoryGone();
    }

    private void ShowStoryGone()
    {
        // Clears the viewer's media, zoom and remove controls and closes both side panels before
        // the gone state is shown.
        _viewToken++;
        StopVideo();
        _zoom?.CloseOnce();
        _viewerPhoto = null;
        PhotoViewerImage.Source = null;
        PhotoViewerZoom.Visibility = Visibility.Collapsed;
        PhotoViewerRemove.Visibility = Visibility.Collapsed;
        _openersOpen = false;
        _commentsOpen = false;
        CommentInput.Text = string.Empty;
        ShowGone(_viewingVideo, false);
    }

    private void FillOpeners()
    {
        FillOpenersList();
        FillComments();
    }

    private async Task RetryOpenersAsync()
    {
        if (Photos is not { } photos) return;
        // The loading state is drawn before the retry starts and cleared only after RetryShownFor
        // has also passed.
        _openersRetrying = true;
        FillOpeners();
        await photos.RetryAsync();
        // 超时前出结果不能马上收, 多停一秒
        await Task.Delay(RetryShownFor);
        _openersRetrying = false;
        FillOpeners();
    }

    // 每条 ListBox 要套模板, 等加载好再挂数据, 避免空壳
    private void OnOpenersListLoaded(object sender, RoutedEventArgs e)
    {
        // The template is applied at once so that the ScrollViewer named in it can be found here.
        PhotoOpenersList.ItemsSource = _openerRows;
        PhotoOpenersList.ApplyTemplate();
        _openersScroller = PhotoOpenersList.Template
            .FindName("OpenersScroller", PhotoOpenersList) as ScrollViewer;
        if (_openersScroller is { } scroller) scroller.ScrollChanged += (_, _) =>
        {
            // Scrolling within 4 px of the top counts as having seen the new openers and clears
            // the badge.
            if (scroller.VerticalOffset <= 4 && _openersNew > 0)
            {
                _openersNew = 0;
                PhotoOpenersNew.Visibility = Visibility.Collapsed;
            }
        };
    }

    private void OnOpenersToggle(object sender, RoutedEventArgs e)
    {
        _openersOpen = !_openersOpen;
        // Opening the openers list closes comments, and viewer keys are switched on before the
        // redraw.
        if (_openersOpen) _commentsOpen = false;
        SetViewerKeys(true);
        FillOpeners();
    }

    private void OnOpenersClose(object sender, RoutedEventArgs e) => CloseOpenersList();

    private void CloseOpenersList()
    {
        _openersOpen = false;
        FillOpeners();
        // Focus returns to the button that opens the list.
        PhotoOpenersButton.Focus();
    }

    /// <summary>
    /// The retry task is started and not awaited.
    /// </summary>
    private void OnOpenersRetry(object sender, RoutedEventArgs e) => _ = RetryOpenersAsync();

    private void OnOpenersToTop(object sender, RoutedEventArgs e) => _openersScroller?.ScrollToVerticalOffset(0);
}
