/*
 * Handles part of the island window: the bookmark drop strip, sending screenshots, the clipboard
 * hookup and the header buttons. Files dragged onto the strip are highlighted through SetHot and
 * auto-scrolled by SetStripScroll's 16 ms timer, and DropOnBookmarks saves them and confirms with
 * a toast. A captured screenshot goes from CaptureRecipients to SendCapture, which sends to LAN
 * peers and one cloud upload in parallel, averages their progress into the upload ring, deletes
 * the temp folder, and asks CaptureSentTitle for the result pill. AttachClipboard and
 * DetachClipboard wire the history and monitor events, which raise the Copied toast while the
 * island shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Share;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Screenshot;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>
    /// Moves the hover highlight by lowering the old element and lifting the new one. The same
    /// target returns early, so repeated drag-over events don't re-lift it, and null clears the
    /// highlight.
    /// </summary>
    private void SetHot(BmTarget? hot, FrameworkElement? element)
    {
        if (hot == _bmHot)
        {
            return;
        }
        Lift(_bmHotElement, false);
        _bmHot = hot;
        _bmHotElement = element;
        Lift(element, true);
    }

    /// <summary>
    /// direction is the scroll sign (-1, 0 or +1). Each tick moves the strip 8 pixels times it, so
    /// at 16 ms a tick that is about 500 pixels a second. The timer is created once and reused, and
    /// direction 0 stops it.
    /// </summary>
    private void SetStripScroll(int direction, ScrollViewer? scroller = null)
    {
        _stripScroll = direction;
        // Without a scroller this falls back to the bookmark strip, which the tick then recognises
        // by reference.
        _scrolling = scroller ?? BookmarkStripScroll;
        if (direction == 0)
        {
            _stripTimer?.Stop();
            return;
        }
        _stripTimer ??= Timer(TimeSpan.FromMilliseconds(16), () =>
        {
            // The tick stops itself when scrolling was cleared or the upload hover ended. It also
            // stops when the bookmark strip is the one scrolling and no strip is shown, while
            // other strips keep going.
            if (_stripScroll == 0 || !_uploadHover
                || (ReferenceEquals(_scrolling, BookmarkStripScroll) && _stripShown == DropStrip.None))
            {
                _stripTimer!.Stop();
                return;
            }
            _scrolling.ScrollToHorizontalOffset(_scrolling.HorizontalOffset + _stripScroll * 8);
        });
        if (!_stripTimer.IsEnabled)
        {
            _stripTimer.Start();
        }
    }

    private void OnStripWheel(object sender, MouseWheelEventArgs e)
    {
        var scroller = (ScrollViewer)sender;   // the strip the cursor is over, not whichever was first
        // e.Delta is positive when the wheel turns forward, so subtracting it moves the strip
        // left, 120 pixels for a standard notch. Marking the event handled keeps outer views from
        // scrolling too.
        scroller.ScrollToHorizontalOffset(scroller.HorizontalOffset - e.Delta);
        e.Handled = true;
    }

    /// <summary>
    /// Returns true when the bookmark strip consumed the drop and false when the drop should fall
    /// through. It needs a bookmark drag over a target, no upload in progress and a bookmark store.
    /// </summary>
    private bool DropOnBookmarks(IReadOnlyList<string> paths)
    {
        if (!_dragBookmark || !_bmTarget || _uploadProgress is not null || _bookmarks is null)
        {
            return false;
        }
        // Read the folder before SetHot clears the hot target.
        var folder = _bmHot?.Folder;
        _bmTarget = false;
        SetHot(null, null);
        SetStripScroll(0);
        // A full store still consumes the drop, but saves nothing and raises PremiumRequested
        // instead.
        if (_bookmarks.IsFull)
        {
            _sendFile = null;                // the drop went to Pin, not Send
            Render();
            PremiumRequested?.Invoke();
            return true;
        }
        // Counts the paths that exist on disk, files and folders alike, to choose between the
        // singular and the plural toast.
        var dirs = paths.Count(p => File.Exists(p) || Directory.Exists(p));
        var (saved, skipped) = AddBookmarks(_bookmarks!, paths, folder?.Id);
        _sendFile = null;
        if (skipped > 0)
        {
            // The partial message is split at its first " · " into title and detail. For example
            // "A · B" gives "A" and "B", because the slice skips the three separator characters.
            var msg = Strings.Format(Strings.Bm_SavedPartial, saved, saved + skipped);
            var cut = msg.IndexOf(" · ", StringComparison.Ordinal);
            ShowToast(ToastKind.Bookmark, cut < 0 ? msg : msg[..cut], cut < 0 ? null : msg[(cut + 3)..], GoldInk);
        }
        else
        {
            var text = dirs > 1 ? Strings.Format(Strings.Bm_SavedMany, dirs) : Strings.Bm_Saved;
            ShowToast(ToastKind.Bookmark, text,
                folder is null ? Strings.Bm_Unsorted : Strings.Format(Strings.Bm_SavedIn, folder.Name), null);
        }
        Render();
        return true;
    }

    // Free tier: every control on the bookmarks page routes to the offer modal.
    private void OnBookmarkZoneClick(object sender, MouseButtonEventArgs e)
    {
        if (BookmarksLocked)
        {
            RequestPremium();
        }
    }

    /// <summary>
    /// True when no friends service is attached, so capture is then not gated on sign-in.
    /// </summary>
    internal bool CaptureSignedIn => _friends == null || _friends.SignedIn;

    /// <summary>
    /// Builds the picker rows in order: own phone, LAN peers, then friends. The phone row needs a
    /// personal sign-in and a share service, and shows as off with a "not set up" note until the
    /// phone is ready. Friends need a ready list and a share service, and each row carries whether
    /// that friend is active.
    /// </summary>
    internal IReadOnlyList<CaptureRecipient> CaptureRecipients()
    {
        var all = new List<CaptureRecipient>();
        CaptureRecipient[] own = PersonalSignedIn && _share is not null
            ? [new CaptureRecipient(CaptureRecipient.OwnId, Strings.Personal_Phone, false, null, false, true,
                !PhoneReady, PhoneReady ? _friends?.PhoneName is { Length: > 0 } n ? n : null : Strings.Capture_NotSetUp)]
            : [];
        all.AddRange(own);
        all.AddRange(Peers.Select(p => new CaptureRecipient(p.Id, p.Name, true, p.Avatar, false, false, false, null)));
        all.AddRange((FriendsReady && _share is not null ? Pickable : [])
            .Select(f => new CaptureRecipient(f.Uid, f.Name ?? Strings.Friends_Unnamed, false, f.Avatar, _friends!.IsActive(f.Uid), false, false, null)));
        return all;
    }

    internal async void SendCapture(string path, IReadOnlyList<CaptureRecipient> to)
    {
        // One PC recipient plus a file over the LAN limit drops every PC send, and the size reason
        // later becomes the LAN failure text.
        var lanTooBig = to.Any(r => r.Pc) && SizeOf(path) > Plan.LanFileBytes;
        var pcs = lanTooBig ? [] : Peers.Where(p => to.Any(r => r.Pc && r.Id == p.Id)).ToList();
        var friends = to.Where(r => !r.Pc && !r.Phone).ToList();
        var phone = to.Any(r => r.Phone && !r.Off);

        // One progress slot per PC plus one for the single cloud upload that serves all friends
        // and the phone. For example, two PCs and a friend give three slots, and the last one
        // belongs to the cloud.
        var parts = new double[pcs.Count + (friends.Count > 0 || phone ? 1 : 0)];
        if (to.Count == 0)
        {
            DeleteCaptureFolder(path);   // nobody to send it to: don't leak the temp file
            return;
        }

        // The upload ring is taken over only when there is something to track and no upload or
        // picker already holds it. Otherwise parts still fill, but nothing is drawn.
        var ring = parts.Length > 0 && _uploadProgress is null && !LanPicking && !FriendPicking;
        if (ring)
        {
            _sendFile = path;
            _sendTitle = Strings.Format(Strings.Shot_SendingTo, to.Count);
            _sendVideo = false; _zipping = false; _sendPercent = 0; _uploadFinished = false;
            // A non-null progress pair marks the ring busy, and DropOnBookmarks refuses drops
            // while it is set.
            _uploadProgress = (0, 1);
            Render();
        }

        // One transfer's share of the ring: the ring shows the mean of all parts.
        void Part(int index, double value)
        {
            parts[index] = value;
            if (!ring) return;
            // For example, parts of 1.0, 0.5 and 0 average 0.5, so the ring shows 50 percent.
            _sendPercent = (int)(parts.Average() * 100);
            FillUpload();
        }

        var lan = _lan;
        // Each peer's index i is its slot in parts and, after WhenAll, its entry in results.
        var lanTransfers = lan is not null
            ? pcs.Select((p, i) => SendLanFile(lan, p, path, new Progress<double>(v => Part(i, v)))).ToList()
            : [];
        var cloud = (friends.Count > 0 || phone) && _share is not null
            ? SendCoreAsync(_share, path, new Progress<double>(v => Part(parts.Length - 1, v)), null)
            : null;
        // The LAN sends and the cloud upload run at the same time, but the cloud task is awaited
        // only after every LAN transfer is done.
        var results = await Task.WhenAll(lanTransfers);

        SentFile? sent;
        string? failure;
        if (cloud is null)
        {
            sent = null; failure = null;
        }
        else
        {
            (sent, failure) = await cloud;
        }
        // The temp folder is removed only after every transfer has finished with the file.
        DeleteCaptureFolder(path);

        // A PC maps through its LAN result, and a PC cut by the size limit counts as failed.
        // Friends and the phone all share the single cloud result.
        var outcomes = to.Select(r => (r, r.Pc
                ? pcs.FindIndex(p => p.Id == r.Id) is var i and >= 0
                    ? results[i] switch
                    {
                        LanSendResult.Failed => CaptureOutcome.Failed,
                        LanSendResult.Declined => CaptureOutcome.Declined,
                        _ => CaptureOutcome.Delivered,
                    }
                    : CaptureOutcome.Failed
                : sent is not null ? CaptureOutcome.Delivered : CaptureOutcome.Failed)).ToList();
        // The upload code goes to each friend and to the phone through separate events. A failed
        // upload notifies no one.
        if (sent is not null)
        {
            foreach (var f in friends)
            {
                FriendFileSendRequested?.Invoke(f.Id, sent.Code);
            }
            if (phone)
            {
                PhoneFileSendRequested?.Invoke(sent.Code);
                ActivityCompleted?.Invoke(Strings.Activity_SentToPhone);
            }
            if (friends.Count > 0)
            {
                ActivityCompleted?.Invoke(Strings.Activity_SentUpdate);
            }
        }
        if (results.Contains(LanSendResult.Failed))
        {
            ActivityCompleted?.Invoke(Strings.Activity_LanSendFailed);
        }
        var (title, warn) = CaptureSentTitle(outcomes, failure, lanTooBig ? Strings.Premium_TooBig : null);
        var delivered = outcomes.Count(o => o.Item2 == CaptureOutcome.Delivered);
        Log?.Info($"send_capture pcs={pcs.Count} friends={friends.Count} delivered={delivered}");
        // The pill shows for 2.6 seconds, and the warning style expires at the same moment.
        _sent = (title, "", DateTimeOffset.UtcNow + TimeSpan.FromSeconds(2.6));
        _sentWarnUntil = warn ? _sent.Value.Item3 : null;
        if (delivered > 0)
        {
            CelebrateSend();
        }
        // Setting finished before EndUploadView lets the ring close as completed. Without a ring,
        // a redraw is enough.
        if (ring)
        {
            _uploadFinished = true; _sendTitle = null;
            EndUploadView();
        }
        else
        {
            Render();
        }
    }

    /// <summary>
    /// What the "Screenshot sent" pill says once every transfer has an outcome, and whether it
    /// shows as a warning.
    /// </summary>
    internal static (string Title, bool Warn) CaptureSentTitle(
        IReadOnlyList<(CaptureRecipient, CaptureOutcome)> outcomes, string? failure, string? lanFailure = null)
    {
        // Personal row only: ToPhone_Sent says "to your phone", which would misdescribe a send to
        // a PC or a friend.
        if (outcomes is { Count: 1 } && outcomes[0].Item1 is { Phone: true } own && outcomes[0].Item2 == CaptureOutcome.Delivered)
        {
            return (Strings.ToPhone_Sent, false);
        }
        // Collects the short names of delivered recipients, plus the first recipient that was not
        // delivered, which names the failure.
        var good = outcomes.Where(o => o.Item2 == CaptureOutcome.Delivered).Select(o => RecipientShortName(o.Item1)).ToList();
        var bad = outcomes.FirstOrDefault(o => o.Item2 != CaptureOutcome.Delivered);
        if (bad.Item1 is null) // nobody refused: one target, or several and all taken
        {
            // Two names are listed in full. From three on, only the first name and the count of
            // the rest appear, so four deliveries show one name plus 3.
            var title = good.Count switch
            {
                1 => Strings.Format(Strings.Island_SentTo, good[0]),
                2 => Strings.Format(Strings.Shot_SentToTwo, good[0], good[1]),
                _ => Strings.Format(Strings.Shot_SentToMore, good[0], good.Count - 1),
            };
            return (title, false);
        }
        if (good.Count == 0)
        {
            // The LAN path's own wording when a PC carried the failure.
            var why = bad.Item1.Pc ? lanFailure : failure;
            // With no deliveries, the caller's failure text wins. Otherwise a generic message
            // names the first failed recipient.
            return (why ?? Strings.Format(Strings.Shot_SendFailed, bad.Item1.Name), true);
        }
        // For mixed results, the wording is "declined" when the first miss refused and "failed"
        // otherwise, with that name and the delivered count.
        return (Strings.Format(bad.Item2 == CaptureOutcome.Declined
            ? Strings.Shot_SentPartly : Strings.Shot_SentPartlyFailed, bad.Item1.Name, good.Count), true);
    }

    /// <summary>
    /// Deletes the whole folder that holds the capture, recursively, so each capture must sit in
    /// its own folder. IO and access errors are swallowed.
    /// </summary>
    internal static void DeleteCaptureFolder(string path)
    {
        try
        {
            Directory.Delete(Path.GetDirectoryName(path)!, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Best-effort tidy.
        }
    }

    private static Geometry BundleGlyph => Icons.Get("RR_BUNDLE");

    private static Geometry AllGlyph => Icons.Get("RR_RESTART");
    private static Geometry FolderGlyph => Icons.Get("RR_FOLDER");

    /// <summary>
    /// A frozen brush is read-only, so it can be shared across elements and threads without change
    /// tracking.
    /// </summary>
    private static Brush FrozenBrush(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    /// Indentation, statement punctuation, a brace pair, or a keyword at the start.
    internal static bool LooksLikeCode(string? text) => text is { Length: > 0 }
        && (text.Contains(":\n    ", StringComparison.Ordinal)
            || (text.Contains('{') && text.Contains('}')) || text.TrimEnd().EndsWith(';')
            || text.StartsWith("    ", StringComparison.Ordinal) || text.Contains("\n\t", StringComparison.Ordinal)
            || text.StartsWith("def ", StringComparison.Ordinal) || text.StartsWith("class ", StringComparison.Ordinal) || text.StartsWith("function ", StringComparison.Ordinal));
    public event Action<string>? FolderCreateRequested;
    public event Action<string, string>? FolderRenameRequested;
    public event Action<string>? FolderDeleteRequested;
    public event Action? ScreenshotRequested;
    public event Action<string>? ActivityCompleted;
    /// <summary>
    /// True while either the uploads or the files detail view is opening. A missing view counts as
    /// not opening.
    /// </summary>
    private bool DetailOpening => (_uploads?.IsOpening ?? false) || (_files?.IsOpening ?? false);
    /// <summary>
    /// Redraws only when the value actually changes and the island is not hidden.
    /// </summary>
    public bool ScreenshotButtonEnabled
    {
        get => _screenshotButton;
        set
        {
            if (_screenshotButton != value)
            {
                _screenshotButton = value;
                if (_mode != IslandMode.Hidden)
                {
                    Render();
                }
            }
        }
    }

    private void OnScreenshotClick(object sender, RoutedEventArgs e) => ScreenshotRequested?.Invoke();
    public event Action? SettingsRequested;

    /// <summary>
    /// Stops both timers and clears the hover and rest flags before raising SettingsRequested, so
    /// no pending dwell or collapse fires afterwards.
    /// </summary>
    private void OnSettingsClick(object sender, RoutedEventArgs e)
    {
        _collapseTimer.Stop();
        _hoverDwell.Stop();
        _hovering = false;
        _restRequested = false;
        Render();
        SettingsRequested?.Invoke();
    }
    private bool ClipboardActive => _history is not null;

    /// <summary>
    /// Any change forces the island to Hidden before it redraws.
    /// </summary>
    public bool PetEnabled
    {
        get => _petEnabled;
        set
        {
            if (_petEnabled != value)
            {
                _petEnabled = value;
                _mode = IslandMode.Hidden;
                Render();
            }
        }
    }

    /// <summary>
    /// Detaches any earlier pair first, so the handlers are never subscribed twice. It then marks
    /// the history dirty so the list is rebuilt.
    /// </summary>
    public void AttachClipboard(ClipboardHistory history, ClipboardMonitor monitor)
    {
        DetachClipboard();
        _history = history;
        _monitor = monitor;
        _historyDirty = true;
        history.Changed += OnHistoryChanged;
        monitor.Captured += OnClipboardCaptured;
        Render();
    }

    /// <summary>
    /// With nothing attached, only the reset runs. The reset returns to the Now tab, clears the
    /// folder selection and empties the list, because the clipboard tab no longer has a source.
    /// </summary>
    public void DetachClipboard()
    {
        if (_history is not null)
        {
            _history.Changed -= OnHistoryChanged;
        }
        if (_monitor is not null)
        {
            _monitor.Captured -= OnClipboardCaptured;
        }
        _history = null;
        _monitor = null;
        _tab = IslandTab.Now;
        _selectedFolderId = null;
        ClipList.ItemsSource = null;
        Render();
    }

    /// <summary>
    /// The screenshot, receive, phone and tools buttons each get a tooltip and an automation name,
    /// so screen readers announce them too.
    /// </summary>
    private void InitClipboardUi()
    {
        NowTab.Content = Strings.Island_Tab_Now;
        ScreenshotButton.ToolTip = Strings.Island_Screenshot;
        AutomationProperties.SetName(ScreenshotButton, Strings.Island_Screenshot);
        ScreenshotButton.Content = Strings.Island_Screenshot_Short;
        ReceiveButton.Content = Strings.Island_SendReceive;
        ReceiveButton.ToolTip = Strings.File_HubTitle;
        AutomationProperties.SetName(ReceiveButton, Strings.File_HubTitle);
        PhoneButton.Content = Strings.Phone_Button;
        PhoneButton.ToolTip = Strings.Phone_Title;
        AutomationProperties.SetName(PhoneButton, Strings.Phone_Title);
        ToolsButton.Content = Strings.Tools_Title;
        ToolsButton.ToolTip = Strings.Tools_BarTip;
        AutomationProperties.SetName(ToolsButton, Strings.Tools_Title);
        SettingsButton.Content = Strings.Island_Settings;
        ClipboardTab.Content = Strings.Island_Tab_Clipboard;
        ClipHint.Text = Strings.Clip_Hint;
        ClipEmpty.Text = Strings.Clip_Empty;
        ClipClearButton.Content = Strings.Clip_Clear;
    }

    private void OnClipboardCaptured()
    {
        // Only while the island is on screen: a hidden one has nothing to acknowledge.
        if (IsVisible && _mode != IslandMode.Hidden)
        {
            ToastLastCopy();
        }
    }

    /// The "Copied" toast for the newest clipboard entry.
    private void ToastLastCopy()
    {
        // Picks the newest entry by copy time, not by list order. A detached or empty history
        // shows no toast.
        var newest = _history?.Items.MaxBy(e => e.CopiedAt);
        if (newest is null)
        {
            return;
        }
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // For example, a 1234-character text shows "1,234" under an English culture. Kinds not
        // listed get a toast with no detail.
        var detail = newest.Kind switch
        {
            ClipboardKind.Text => Strings.Format(Strings.Toast_CopiedText, (newest.Text?.Length ?? 0).ToString("N0", culture)),
            ClipboardKind.Image => Strings.Format(Strings.Toast_CopiedPicture, newest.PixelWidth, newest.PixelHeight),
            ClipboardKind.Files => Strings.Format(Strings.Toast_CopiedFiles, newest.Files?.Count ?? 0),
            _ => null
        };
        ShowToast(ToastKind.Copied, Strings.Toast_Copied, detail, null);
    }

    /// Horizontally centred on the shell, at its bottom edge.
    private DropAnchor DropTarget()
    {
        // Both corners are in screen pixels, and the anchor is the midpoint of the bottom edge.
        var shellOrigin = Shell.PointToScreen(new Point(0, 0));
        var shellFar = Shell.PointToScreen(new Point(Shell.ActualWidth, Shell.ActualHeight));
        var point = new Point((shellOrigin.X + shellFar.X) / 2, shellFar.Y);
        // Half the shell width minus the corner radius, at least 2, scaled by Scale and the
        // monitor DPI. For example, width 300, radius 20, Scale 1 and DPI 1.5 give 130 × 1.5 =
        // 195.
        var distance = Math.Max(2, Shell.ActualWidth / 2 - ShellRadius) * Scale
            * VisualTreeHelper.GetDpi(Shell).DpiScaleX;
        return new DropAnchor(point, distance, new Rect(shellOrigin, shellFar));
    }
}
