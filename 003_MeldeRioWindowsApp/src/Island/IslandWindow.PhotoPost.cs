/*
 * These members drive three parts of the island window: the undo countdown after a story is
 * posted, the pet companion's goal and away state, and the pane for posting a photo or video.
 * Story undo runs through OnUndoTick, UndoStoryAsync and the Photos service, and FillStoryPills
 * turns the resulting state into pill controls. UpdatePetGoal creates the companion lazily, and
 * the companion's events flip _petAway and _petReturning, which then trigger a queued Render. The
 * photo pane requests a code shown as a QR and follows it through OnPhotoCode, or takes a local
 * file through PickPhoto or PickVideo, then PostPickedAsync or PostVideoAsync. Everything shares
 * window fields, and most steps end in Render or FillPhotoPane to redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    /// <summary>
    /// Nullable; every story and photo action below returns quietly while it is unset.
    /// </summary>
    internal MeldeRio.Windows.App.Friends.IPhotoStatuses? Photos { get; set; }

    /// <summary>
    /// The decrement runs on every tick, even when the story is no longer Posted. While the count
    /// stays above zero and the story is still Posted, only the upload pill is refreshed. For
    /// example, 3 ticks to 2 and refreshes, while 1 ticks to 0 and falls through to stop.
    /// </summary>
    private void OnUndoTick()
    {
        if (--_undoLeft > 0 && _storySent == IslandWindow.StorySent.Posted)
        {
            FillUpload();
            return;
        }
        // The timer stops both when the count runs out and when the state has moved away from
        // Posted.
        _undoTimer?.Stop();
        // Only a story still in Posted is cleared, so a Removed or Failed state is left in place
        // for its own pill.
        if (_storySent == IslandWindow.StorySent.Posted)
        {
            _storySent = IslandWindow.StorySent.None;
            _sent = null;
            Render();
            CollapseUnlessHeld();
        }
    }

    /// <summary>
    /// The task is discarded; the exception types the method expects are caught inside it.
    /// </summary>
    private void OnStoryUndo(object sender, System.Windows.RoutedEventArgs e) => _ = UndoStoryAsync();

    /// <summary>
    /// Stopping the countdown first keeps OnUndoTick from clearing the pill while the request is in
    /// flight. Disabling the button blocks a second undo request until this one finishes.
    /// </summary>
    private async Task UndoStoryAsync()
    {
        if (_storySent != IslandWindow.StorySent.Posted || Photos is not { } photos)
        {
            return;
        }
        _undoTimer?.Stop();
        SentUndo.IsEnabled = false;
        bool done;
        try
        {
            // Any of the caught exception types is logged and counts as an undo that did not
            // happen.
            done = await photos.UndoHeldAsync();
        }
        catch (Exception ex) when (ex is FriendsException or ShareException or HttpRequestException or TaskCanceledException)
        {
            Log?.Warn(pelbera.byw.aQV(), ex);
            done = false;
        }
        SentUndo.IsEnabled = true;
        // On success the pill switches to Removed. On failure it is cleared exactly as when the
        // countdown expires.
        if (done)
        {
            ActivityCompleted?.Invoke(pelbera.byw.aQv());
            ShowStory(IslandWindow.StorySent.Removed);
            return;
        }
        _storySent = IslandWindow.StorySent.None;
        _sent = null;
        Render();
        CollapseUnlessHeld();
    }

    /// <summary>
    /// Reposts the three values saved in _storyRetry, and does nothing while an upload is still in
    /// progress.
    /// </summary>
    private void OnStoryRetry(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_storyRetry is not { } retry || _uploadProgress is not null)
        {
            return;
        }
        // Clearing the Failed state before posting removes the retry pill straight away.
        _storySent = IslandWindow.StorySent.None;
        _sent = null;
        PostStoryAsync(retry.Item1, retry.Item2, retry.Item3);
    }

    private void FillStoryPills()
    {
        SendThumb.Visibility = Visible(_sendingStory && _storySentThumb is not null);
        SendThumb.Fill = _sendingStory && _storySentThumb is { } sent ? new ImageBrush(sent) { Stretch = Stretch.UniformToFill } : null;
        // The sent state only shows when both _sent and SentWide exist. Otherwise it is treated as
        // None, which hides every Sent control.
        var shown = _sent is not null && SentWide is not null ? _storySent : IslandWindow.StorySent.None;
        var posted = shown == IslandWindow.StorySent.Posted;
        var removed = shown == IslandWindow.StorySent.Removed;
        SentThumb.Visibility = SentThumbTick.Visibility = Visible(posted && _storySentThumb is not null);
        SentThumb.Fill = posted && _storySentThumb is { } got ? new ImageBrush(got) { Stretch = Stretch.UniformToFill } : null;
        SentUndoGlyph.Visibility = Visible(removed);
        SentUndo.Visibility = Visible(posted);
        SentRetry.Visibility = Visible(shown == IslandWindow.StorySent.Failed);
        SentRetry.Content = MeldeRio.Windows.App.Resources.Strings.Story_TryAgain;
        // With a thumbnail, the posted pill shows the image and tick in place of the dot. Hidden
        // rather than Collapsed keeps the dot's layout space.
        if (posted && _storySentThumb is not null)
        {
            SentDot.Visibility = Visibility.Hidden;
            SentTickPath.Visibility = Visibility.Collapsed;
        }
        else
        {
            SentDot.Visibility = Visibility.Visible;
        }
        if (removed)
        {
            // The Removed dot is recoloured through a resource reference, so it follows theme
            // changes.
            SentDot.SetResourceReference(Shape.FillProperty, pelbera.byw.aDC());
            SentTickPath.Visibility = Visibility.Collapsed;
        }
        // The undo text, count and ring below only apply to a Posted story.
        if (!posted)
        {
            return;
        }
        SentUndoText.Text = MeldeRio.Windows.App.Resources.Strings.Story_Undo;
        SentUndoCount.Text = _undoLeft.ToString(System.Globalization.CultureInfo.CurrentCulture);
        System.Windows.Automation.AutomationProperties.SetName(SentUndo, MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Story_UndoName, _undoLeft));
        // Dash and gap are equal, so sliding the offset moves the visible arc. Each step animates
        // one fifth of 25.13 over a second. With _undoLeft at 5, the offset runs from 0 to about
        // 5.03; at 1 it runs from about 20.10 to 25.13.
        SentUndoRing.StrokeDashArray = new DoubleCollection { 25.13, 25.13 };
        SentUndoRing.BeginAnimation(Shape.StrokeDashOffsetProperty, new DoubleAnimation(
            25.13 * (1 - _undoLeft / 5d),
            25.13 * (1 - (_undoLeft - 1) / 5d),
            TimeSpan.FromSeconds(1)));
    }

    private static TimeSpan RoamDelay() => TimeSpan.FromSeconds(30);

    /// <summary>
    /// Unchanged values return early, and the goal is only recomputed while the island is not
    /// Hidden. The music setter below works the same way.
    /// </summary>
    public bool PetRoamEnabled { get => _petRoamEnabled; set { if (_petRoamEnabled == value) return; _petRoamEnabled = value; if (_mode != IslandMode.Hidden) UpdatePetGoal(); } }

    public bool PetMusicEnabled { get => _petMusicEnabled; set { if (_petMusicEnabled == value) return; _petMusicEnabled = value; if (_mode != IslandMode.Hidden) UpdatePetGoal(); } }

    /// <summary>
    /// Creates the companion once and reuses it afterwards. It is handed PetAnchorNow itself rather
    /// than a position, so it can ask for a fresh position each time. Departed and Arrived toggle
    /// _petAway, and Returning sets _petReturning.
    /// </summary>
    private PetCompanionWindow EnsureCompanion()
    {
        if (_companion is not null)
        {
            return _companion;
        }
        _companion = new PetCompanionWindow(PetAnchorNow);
        _companion.Touched += Gulp;
        _companion.Snapped += Recoil;
        _companion.Departed += () => SetPetAway(true);
        _companion.Returning += () => SetPetReturning(true);
        _companion.Arrived += () => SetPetAway(false);
        return _companion;
    }

    /// <summary>Where this island is right now, in device pixels, for the pet's frame.
    /// DpiScaleX only in the corner: the companion window follows device pixels and the shell is
    /// WPF units, and one scale is all a rounded corner asks for.</summary>
    private PetAnchor PetAnchorNow()
    {
        // Two shell corners are mapped to screen coordinates to form the island's rectangle.
        var at = Shell.PointToScreen(new Point(0, 0));
        var to = Shell.PointToScreen(new Point(Shell.ActualWidth, Shell.ActualHeight));
        // The corner radius is capped at half the height, then scaled. For example, ShellRadius 20
        // at height 30 gives 15, and with Scale 1 and DPI 1.5 that becomes 22.5.
        var radius = Math.Min(ShellRadius, Shell.ActualHeight / 2) * Scale * VisualTreeHelper.GetDpi(Shell).DpiScaleX;
        // Nudging is true while the shell's set size is more than half a unit away from
        // _shellTarget in either dimension.
        var nudging = Math.Abs(Shell.Width - _shellTarget.W) > 0.5 || Math.Abs(Shell.Height - _shellTarget.H) > 0.5;
        return new PetAnchor(new Rect(at, to), radius, nudging, Scale);
    }

    /// <summary>
    /// Repeated values return early. The re-render is queued at Render priority and skipped if the
    /// island is Hidden by the time it runs.
    /// </summary>
    private void SetPetReturning(bool returning)
    {
        if (_petReturning == returning)
        {
            return;
        }
        _petReturning = returning;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
        {
            if (_mode != IslandMode.Hidden)
            {
                Render();
            }
        }));
    }

    private void SetPetAway(bool away)
    {
        // Arrival always clears _petReturning, even when _petAway was already false.
        if (!away)
        {
            _petReturning = false;
        }
        if (_petAway == away)
        {
            return;
        }
        _petAway = away;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
        {
            if (_mode != IslandMode.Hidden)
            {
                Render();
            }
            // After a return, each of the four pet views fades in from 0 to 1 over 220 ms.
            if (!away)
            {
                foreach (var view in new[] { RestPet, CompactPet, ExpandedPet, CardPet })
                {
                    view.BeginAnimation(OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
                }
            }
        }));
    }

    /// <summary>Recompute where the pet wants to be — and only there. The island asking for it is
    /// the whole of the sequencing: a pet never appears before the island it lives at.</summary>
    private void UpdatePetGoal()
    {
        // Reset first so that every early exit leaves _petBeside false.
        _petBeside = false;
        if (!_petEnabled || _mode == IslandMode.Hidden || !IsVisible || _tucked)
        {
            _companion?.DockNow();
            return;
        }
        // Idle means music is present and there are no sessions and no pending items.
        var idle = _music is not null && _snapshot.Sessions.Count == 0 && _snapshot.Pending.Count == 0;
        // Precedence is as follows. Tucks forces Docked. Beside needs music enabled, no notch, and
        // either Music mode or an idle Expanded view with no listening. Roam needs Bar mode held
        // for at least RoamAfter. Anything else docks.
        var goal = Tucks(_mode, _roomNeeded, false, AgentWorking) ? PetGoal.Docked
            : _petMusicEnabled && !_notch && (_mode == IslandMode.Music || (_mode == IslandMode.Expanded && idle && !MusicListening)) ? PetGoal.Beside
            : _petRoamEnabled && _mode == IslandMode.Bar && _barSince is { } since && DateTimeOffset.UtcNow - since >= RoamAfter ? PetGoal.Roam
            : PetGoal.Docked;
        _petBeside = goal == PetGoal.Beside;
        // A Docked goal never creates the companion; it is only sent to one that already exists.
        if (goal == PetGoal.Docked && _companion is null)
        {
            return; // No pet, nothing to keep calm
        }
        EnsureCompanion().SetGoal(goal);
    }

    private void StopPet()
    {
        // Clearing _barSince means roaming has to wait a full interval again after the next stamp.
        _companion?.DockNow();
        _barSince = null;
    }

    /// <summary>
    /// Entering Bar stamps the current time and any other mode clears it, so Roam counts from the
    /// latest entry into Bar.
    /// </summary>
    private void TrackIdleSince(IslandMode mode) => _barSince = mode == IslandMode.Bar ? DateTimeOffset.UtcNow : null;

    /// <summary>
    /// Treated as false while there is no _friends instance.
    /// </summary>
    private bool Premium => _friends?.Premium ?? false;

    /// <summary>
    /// The pane only counts as shown in the Expanded view on the Friends tab, even while _photoPane
    /// is true.
    /// </summary>
    private bool PhotoPaneShown => _photoPane && _view.GetValueOrDefault() == IslandWindow.IslandView.Expanded && _tab == IslandWindow.IslandTab.Friends;

    // ---- Photos ----

    private void OnFriendsPhotoButton(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_photoPane)
        {
            ClosePhotoPane();
        }
        else
        {
            OpenPhotoPane();
        }
    }

    /// <summary>
    /// Clears any earlier pick and busy state. The pane starts in Offline when _friends reports it
    /// is not connected, then a fresh code is requested.
    /// </summary>
    internal void OpenPhotoPane()
    {
        _photoPane = true;
        _picked = null;
        _photoBusy = null;
        _photoTrouble = _friends is { Connected: false } ? IslandWindow.PhotoTrouble.Offline : IslandWindow.PhotoTrouble.None;
        FillPhotoPane();
        NewPhotoCodeAsync();
    }

    private void ClosePhotoPane()
    {
        // Stopping the QR timer here ends the expiry ticks for a code nobody can see.
        _photoPane = false;
        _photoCode = null;
        _qrTimer?.Stop();
        FillPhotoPane();
    }

    private void OnPhotoPaneClose(object sender, System.Windows.RoutedEventArgs e) => ClosePhotoPane();

    private void OnPhotoNewCode(object sender, System.Windows.RoutedEventArgs e) => NewPhotoCodeAsync();

    /// <summary>
    /// Shows the Wait state with a blank QR before awaiting, so the old code disappears at once.
    /// </summary>
    private async Task NewPhotoCodeAsync()
    {
        if (Photos is not { } photos)
        {
            return;
        }
        _photoCode = null;
        _qr = IslandWindow.QrState.Wait;
        _qrProgress = 0;
        PhotoQrImage.Source = null;
        FillPhotoPane();
        try
        {
            var code = await photos.NewCodeAsync();
            // The pane may have closed during the await; in that case the new code is dropped.
            if (!_photoPane)
            {
                return;
            }
            _photoCode = code;
            PhotoQrImage.Source = MeldeRio.Windows.App.Pairing.QrCodeRenderer.Render(code.Url.AbsoluteUri, light: true);
            // The one-second timer is created on first use and then restarted for each later code.
            _qrTimer ??= new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(1), System.Windows.Threading.DispatcherPriority.Normal, (_, _) => OnQrTick(), Dispatcher);
            _qrTimer.Start();
        }
        catch (FriendsException ex) when (ex.Error == pelbera.byw.aQL())
        {
            // This error only sets _photoLimit, and the QR state stays as it was set before the
            // request.
            _photoLimit = true;
        }
        catch (Exception ex) when (ex is FriendsException or ShareException or HttpRequestException)
        {
            // Other failures mark the QR as expired and the pane as offline.
            _qr = IslandWindow.QrState.Expired;
            _photoTrouble = IslandWindow.PhotoTrouble.Offline;
        }
        FillPhotoPane();
    }

    private void OnQrTick()
    {
        // Only a code in Wait or Scanned expires on time; one that is Uploading is left alone.
        if (_photoCode is { } code && _qr is IslandWindow.QrState.Wait or IslandWindow.QrState.Scanned && code.ExpiresAt <= DateTimeOffset.UtcNow)
        {
            _qr = IslandWindow.QrState.Expired;
        }
        if (!_photoPane || _qr == IslandWindow.QrState.Expired)
        {
            _qrTimer?.Stop();
        }
        FillPhotoPane();
    }

    public void OnPhotoCode(MeldeRio.Windows.Core.Share.PhotoCodeProgress progress)
    {
        // Progress is ignored unless the pane is open and a code has been issued.
        if (!_photoPane || _photoCode is null)
        {
            return;
        }
        var state = progress.State;
        if (state == pelbera.byw.aOU())
        {
            _qr = IslandWindow.QrState.Scanned;
        }
        else if (state == pelbera.byw.aOu())
        {
            _qr = IslandWindow.QrState.Uploading;
            // A missing progress value keeps the last known percentage.
            _qrProgress = progress.Progress ?? _qrProgress;
            _qrVideo = progress.Video;
        }
        else if (state == pelbera.byw.aOV())
        {
            // On completion the cached own photo and video frame are cleared and their asked flags
            // reset. Then the pane closes and the post message is chosen by whether the upload was
            // a video.
            _myPhoto = null;
            _myPhotoAsked = false;
            _myVideoFrame = null;
            _myVideoAsked = false;
            ClosePhotoPane();
            _postText = _qrVideo ? pelbera.byw.aOW() : pelbera.byw.aOv();
            ShowPost(StatusPost.Posted);
            return;
        }
        FillPhotoPane();
    }

    private void OnPhotoChoosePc(object sender, System.Windows.RoutedEventArgs e)
    {
        // The filter is the localized video filter with a fixed suffix appended. A file is only
        // picked when the dialog returns true.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = MeldeRio.Windows.App.Resources.Strings.Photo_Choose,
            CheckFileExists = true,
            Filter = MeldeRio.Windows.App.Resources.Strings.Video_Filter + pelbera.byw.aOw(),
        };
        if (dialog.ShowDialog() == true)
        {
            PickPhoto(dialog.FileName);
        }
    }

    private void OnPhotoAnother(object sender, System.Windows.RoutedEventArgs e)
    {
        _picked = null;
        _photoTrouble = IslandWindow.PhotoTrouble.None;
        FillPhotoPane();
    }

    private void OnPhotoDragOver(object sender, System.Windows.DragEventArgs e)
    {
        // Copy is offered only when the drag carries at least one path and no post is running.
        e.Effects = DraggedPaths(e.Data).Count > 0 && _photoBusy is null ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        e.Handled = true;
    }

    private void OnPhotoDrop(object sender, System.Windows.DragEventArgs e)
    {
        e.Handled = true;
        // Only the first dropped path is used.
        if (_photoBusy is null && DraggedPaths(e.Data) is { Count: >= 1 } paths)
        {
            PickPhoto(paths[0]);
        }
    }

    internal void PickPhoto(string path)
    {
        // Up to 16 header bytes are read to sniff for video. A read failure leaves the header
        // empty, so the extension alone decides.
        var head = new byte[16];
        long length = 0;
        try
        {
            using var stream = System.IO.File.OpenRead(path);
            length = stream.Length;
            // Trimmed to the bytes actually read; a 10-byte file yields a 10-byte header.
            head = head[..stream.Read(head)];
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            head = [];
        }
        // The file goes down the video path if the header looks like video or the lower-cased
        // extension is in VideoNames. The length is 0 if the file could not be opened.
        if (Friends.VideoFile.LooksLikeVideo(head) || IslandWindow.VideoNames.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant()))
        {
            PickVideo(path, length);
            return;
        }
        byte[] bytes;
        try
        {
            // A file over 200 MiB throws, is caught below, and continues with empty bytes, the
            // same as an unreadable file.
            if (new System.IO.FileInfo(path).Length > 200L * 1024 * 1024)
            {
                throw new System.IO.IOException(pelbera.byw.aOX());
            }
            bytes = System.IO.File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            bytes = [];
        }
        if (!Friends.PhotoFile.IsPhoto(bytes))
        {
            _picked = null;
            _photoTrouble = IslandWindow.PhotoTrouble.Bad;
            FillPhotoPane();
            return;
        }
        // The pick keeps the full bytes and a preview 300 wide.
        _picked = new IslandWindow.Picked(System.IO.Path.GetFileName(path), path, bytes.Length, bytes, null)
        {
            Preview = Preview(bytes, 300),
        };
        _photoTrouble = IslandWindow.PhotoTrouble.None;
        FillPhotoPane();
    }

    private void PickVideo(string path, long length)
    {
        // The earlier pick is cleared first, so every failure below leaves nothing selected.
        _picked = null;
        if (!Premium)
        {
            _photoTrouble = IslandWindow.PhotoTrouble.Premium;
            FillPhotoPane();
            return;
        }
        Friends.VideoInfo? video = null;
        try
        {
            using var stream = System.IO.File.OpenRead(path);
            // A probe that throws leaves video null, and VideoFile.Check then judges that case.
            video = Friends.VideoFile.Probe(stream);
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            video = null;
        }
        switch (Friends.VideoFile.Check(video, length))
        {
            case Friends.VideoCheck.TooLong:
                // A video that is too long shows its length through Clock.
                _tooLong = IslandWindow.Clock(video!.Seconds);
                _photoTrouble = IslandWindow.PhotoTrouble.TooLong;
                break;
            case Friends.VideoCheck.Bad:
                _photoTrouble = IslandWindow.PhotoTrouble.BadVideo;
                break;
            default:
                _photoTrouble = IslandWindow.PhotoTrouble.None;
                _picked = new IslandWindow.Picked(System.IO.Path.GetFileName(path), path, length, null, video);
                // The first frame is drawn asynchronously, so the pane first appears without a
                // preview.
                DrawFirstFrameAsync(_picked);
                break;
        }
        FillPhotoPane();
    }

    private async Task DrawFirstFrameAsync(IslandWindow.Picked picked)
    {
        var frame = await Friends.VideoFile.FirstFrameAsync(picked.Path, 300);
        // A reference comparison drops the frame if another file was picked in the meantime.
        if (_picked != picked)
        {
            return;
        }
        picked.Preview = frame;
        FillPhotoPane();
    }

    /// <summary>
    /// Truncates to whole seconds, so 125.7 becomes "2:05".
    /// </summary>
    private static string Clock(double seconds) => $"{(int)seconds / 60}:{(int)seconds % 60:00}";

    private void OnPhotoGetPremium(object sender, System.Windows.RoutedEventArgs e) => PremiumRequested?.Invoke();

    /// <summary>A thumbnail of the image, already proportioned to <paramref name="width"/>.</summary>
    private static System.Windows.Media.ImageSource? Preview(byte[] bytes, int width) => Friends.PhotoFile.Decode(bytes, width);

    private void OnPhotoPost(object sender, System.Windows.RoutedEventArgs e) => PostPickedAsync();

    internal async Task PostPickedAsync()
    {
        // Returns without acting if there is no pick, no Photos service, or a post already
        // running.
        if (_picked is not { } picked || Photos is not { } photos || _photoBusy is not null)
        {
            return;
        }
        if (picked.Video is { } video)
        {
            await PostVideoAsync(picked, video, photos);
            return;
        }
        var bytes = picked.Bytes;
        _photoTrouble = IslandWindow.PhotoTrouble.None;
        // Images over 10 MiB are shrunk on a worker thread first; a null result marks the pick as
        // Bad.
        if (bytes.Length > 10 * 1024 * 1024)
        {
            _photoBusy = pelbera.byw.aOY();
            _photoProgress = 0;
            FillPhotoPane();
            var smaller = await Task.Run(() => Friends.PhotoFile.Shrink(bytes));
            if (smaller is null)
            {
                _photoBusy = null;
                _photoTrouble = IslandWindow.PhotoTrouble.Bad;
                FillPhotoPane();
                return;
            }
            bytes = smaller;
        }
        _photoBusy = pelbera.byw.aQM();
        _photoProgress = 0;
        FillPhotoPane();
        try
        {
            // The thumbnail comes from the preview when it is a BitmapSource. Progress fractions
            // become percentages, so 0.42 shows as 42.
            await photos.PostAsync(bytes, Friends.PhotoFile.Thumb(picked.Preview as System.Windows.Media.Imaging.BitmapSource), new System.Progress<double>(part =>
            {
                _photoProgress = (int)(part * 100);
                FillPhotoPane();
            }), false);
            // The posted bytes are kept as the user's own photo and marked as already asked.
            _myPhoto = bytes;
            _myPhotoAsked = true;
            _photoBusy = null;
            ClosePhotoPane();
            _postText = pelbera.byw.aOv();
            ShowPost(StatusPost.Posted);
        }
        catch (FriendsException ex)
        {
            // The limit error maps to Limit, two rejection errors map to Bad, and any other server
            // error counts as Offline.
            _photoTrouble = ex.Error switch
            {
                var e when e == pelbera.byw.aQL() => IslandWindow.PhotoTrouble.Limit,
                var e when e == pelbera.byw.apS() || e == pelbera.byw.aps() => IslandWindow.PhotoTrouble.Bad,
                _ => IslandWindow.PhotoTrouble.Offline,
            };
            _photoBusy = null;
            FillPhotoPane();
        }
        catch (Exception ex) when (ex is ShareException or HttpRequestException)
        {
            _photoTrouble = IslandWindow.PhotoTrouble.Offline;
            _photoBusy = null;
            FillPhotoPane();
        }
    }

    private async Task PostVideoAsync(IslandWindow.Picked picked, Friends.VideoInfo video, MeldeRio.Windows.App.Friends.IPhotoStatuses photos)
    {
        var path = picked.Path;
        string? compressed = null;
        _photoTrouble = IslandWindow.PhotoTrouble.None;
        try
        {
            // Videos over 50 MiB are first compressed into a temp file with a new Guid in its
            // name. Compression failure, or output still over 50 MiB, ends in BadVideo.
            if (picked.Length > 50L * 1024 * 1024)
            {
                _photoBusy = pelbera.byw.aAj();
                _photoProgress = 0;
                FillPhotoPane();
                compressed = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{pelbera.byw.aQm()}{Guid.NewGuid().ToString(pelbera.byw.Dq())}{pelbera.byw.Dh()}");
                if (!await Friends.VideoFile.CompressAsync(path, compressed, video, new System.Progress<double>(part =>
                {
                    _photoProgress = (int)(part * 100);
                    FillPhotoPane();
                }), CancellationToken.None) || new System.IO.FileInfo(compressed).Length > 50L * 1024 * 1024)
                {
                    _photoTrouble = IslandWindow.PhotoTrouble.BadVideo;
                    return;
                }
                path = compressed;
            }
            // The upload path is either the original file or the compressed copy.
            _photoBusy = pelbera.byw.aQM();
            _photoProgress = 0;
            FillPhotoPane();
            await photos.PostVideoAsync(path, Friends.PhotoFile.Thumb(picked.Preview as System.Windows.Media.Imaging.BitmapSource), new System.Progress<double>(part =>
            {
                _photoProgress = (int)(part * 100);
                FillPhotoPane();
            }), false);
            _myVideoFrame = picked.Preview;
            _myVideoAsked = true;
            _photoBusy = null;
            ClosePhotoPane();
            _postText = pelbera.byw.aOW();
            ShowPost(StatusPost.Posted);
        }
        catch (FriendsException ex)
        {
            // Each listed error maps to a pane trouble state; unknown errors count as Offline.
            _photoTrouble = ex.Error switch
            {
                var e when e == pelbera.byw.apR() => IslandWindow.PhotoTrouble.Premium,
                var e when e == pelbera.byw.aQo() => IslandWindow.PhotoTrouble.TooLong,
                var e when e == pelbera.byw.aQP() || e == pelbera.byw.aps() => IslandWindow.PhotoTrouble.BadVideo,
                _ => IslandWindow.PhotoTrouble.Offline,
            };
        }
        catch (Exception ex) when (ex is ShareException or HttpRequestException or System.IO.IOException)
        {
            _photoTrouble = IslandWindow.PhotoTrouble.Offline;
        }
        finally
        {
            // This runs on every exit, including the early return: the temp file is deleted and
            // the busy state cleared.
            if (compressed is not null)
            {
                IslandWindow.TryDelete(compressed);
            }
            // The success path has already cleared busy and closed the pane, so it is not redrawn
            // again here.
            if (_photoBusy is not null)
            {
                _photoBusy = null;
                FillPhotoPane();
            }
        }
    }

    /// <summary>
    /// Deletion failures from IO or access errors are swallowed; the temp file is simply left
    /// behind.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            System.IO.File.Delete(path);
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
        }
    }
}
