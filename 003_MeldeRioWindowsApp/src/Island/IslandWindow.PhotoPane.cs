/*
 * Fills the photo-posting pane of the island window and its middle QR cell from the window's state
 * fields. It also fetches the user's own photo, the user's own video frame and friends' thumbnails
 * in the background. FillPhotoPane sets the sidebar button, picks a single banner reason and lays
 * out either the pick area or the preview, then calls FillPhotoQr. FillMyPhoto shows the user's
 * own posted media in the top cell and starts at most one fetch per kind while its asked flag is
 * set; the fetchers clear that flag on failure and call FillMyPhoto again on success. PreviewOf
 * caches friend thumbnails by uid and status time, and FetchPreviewAsync lets only the latest ask
 * settle that cache before repainting the friends views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;
using Win32 = Microsoft.Win32;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    /// <summary>
    /// Reads only fields, so it can be called again after any of _photoPane, _photoLimit,
    /// _photoTrouble, _picked, _photoBusy or the progress values change.
    /// </summary>
    private void FillPhotoPane()
    {
        FriendsPhotoPane.Visibility = Visible(_photoPane);
        FriendsStickerSide.Visibility = Visible(!_photoPane);
        FriendsPhotoButton.SetResourceReference(Control.BackgroundProperty,
            _photoPane ? "IconSidebarActiveBg" : "SidebarBg");
        FriendsPhotoButton.ToolTip = Strings.Photo_Post;
        AutomationProperties.SetName(FriendsPhotoButton, Strings.Photo_Post);
        AutomationProperties.SetItemStatus(FriendsPhotoButton, _photoPane ? Strings.Photo_PaneTitle : string.Empty);

        // With the pane closed, only the sidebar button state above is refreshed, and the pane's
        // other controls keep their last contents.
        if (!_photoPane)
        {
            return;
        }

        // Only the first space-separated word is used, so a user named "Ana Maria Silva" appears
        // as "Ana"; with no friends state, the unnamed placeholder is used instead.
        var name = (_friends?.MyName ?? Strings.Friends_Unnamed).Split(' ')[0];
        PhotoPaneTitle.Text = Strings.Photo_PaneTitle;
        PhotoPaneBody.Text = Strings.Photo_PaneBody;
        PhotoPaneBody.ToolTip = Strings.Format(Strings.Video_PaneTip, name);
        PhotoPaneClose.ToolTip = Strings.Photo_Close;
        AutomationProperties.SetName(PhotoPaneClose, Strings.Photo_Close);

        // One banner, one reason: the limit wins over nothing or being offline, otherwise the recorded trouble is shown.
        var trouble = _photoLimit && _photoTrouble is PhotoTrouble.None or PhotoTrouble.Offline ? PhotoTrouble.Limit : _photoTrouble;

        // For example, _photoLimit with Offline recorded shows the Limit banner, while _photoLimit
        // with Bad recorded keeps Bad.
        PhotoBanner.Visibility = Visible(trouble != PhotoTrouble.None);
        // Offline and any reason not listed fall to the offline text. Limit uses the video wording
        // for premium users. TooLong formats _tooLong, which is taken as set whenever that reason
        // is recorded.
        PhotoBannerText.Text = trouble switch
        {
            PhotoTrouble.Limit => Premium ? Strings.Video_Limit : Strings.Photo_Limit,
            PhotoTrouble.Bad => Strings.Photo_Bad,
            PhotoTrouble.Premium => Strings.Video_Premium,
            PhotoTrouble.TooLong => Strings.Format(Strings.Video_TooLong, _tooLong!),
            PhotoTrouble.BadVideo => Strings.Video_Bad,
            _ => Strings.Photo_Offline,
        };
        var amber = trouble == PhotoTrouble.Limit;
        var premium = trouble == PhotoTrouble.Premium;
        // Premium trouble gets a gold gradient and the only visible action button, Limit gets
        // amber, and every other reason gets a red tint; the ink colour below follows the same
        // three cases.
        PhotoBanner.Background = premium
            ? new LinearGradientBrush(Color.FromArgb(0x38, 0xF3, 0xCF, 0x7A), Color.FromArgb(0x24, 0xD9, 0xA4, 0x41), 45)
            : new SolidColorBrush(amber ? Color.FromArgb(0x29, 0xFF, 0x9F, 0x0A) : Color.FromArgb(0x24, 0xFF, 0x45, 0x3A));
        PhotoBannerText.SetResourceReference(TextBlock.ForegroundProperty,
            premium ? "TierPremiumInk" : amber ? "AmberInk" : "RedInk");
        PhotoBannerAction.Visibility = Visible(premium);
        PhotoBannerAction.Content = Strings.Bm_GetPremium;

        PhotoPick.Visibility = Visible(_picked == null);
        PhotoPreview.Visibility = Visible(_picked != null);
        // At the limit, only premium users can still choose a file, because they can still post
        // video.
        PhotoChoosePc.IsEnabled = !_photoLimit || Premium;
        PhotoChooseText.Text = Strings.Photo_ChoosePc;
        PhotoDropText.Text = Strings.Photo_DropHint + Formats.SupportedList() + Strings.Photo_Formats;
        PhotoChoosePc.ToolTip = Strings.Video_FormatsTip;

        // A non-premium user with nothing to warn about is invited to video.
        PhotoVideoPill.Visibility = Visible(!Premium && trouble == PhotoTrouble.None);
        PhotoVideoPillText.Text = Strings.Video_Pill;

        AutomationProperties.SetName(PhotoChoosePc,
            Strings.Photo_ChoosePc);

        FillPhotoQr();

        // Without a picked file the preview, clear note, busy bar and post button are left as they
        // were, since only the pick area is visible.
        if (_picked is not { } picked)
        {
            return;
        }

        var video = picked.Video;
        PhotoPreviewImage.Background = picked.Preview == null ? (Brush)FindResource("IconSpecialBg") : new ImageBrush(picked.Preview) { Stretch = Stretch.UniformToFill };
        AutomationProperties.SetName(PhotoPreviewImage,
            video == null ? Strings.Photo_Picked : Strings.Video_Picked);
        PhotoPreviewPlay.Visibility = Visible(video != null);
        PhotoPreviewLength.Visibility = Visible(video != null);
        PhotoPreviewLengthText.Text = video == null ? string.Empty : Clock(video.Seconds);
        PhotoFileName.Text = picked.Name;
        // 1048576 bytes make one MiB, so 12,582,912 bytes print as 12.0. Photos over 10 << 20
        // bytes (10 MiB) and videos over 50 << 20 bytes get the "big" wording.
        var mb = picked.Length / 1048576d;
        PhotoSizeLine.Text = video == null
            ? Strings.Format(picked.Length > 10 << 20 ? Strings.Photo_SizeBig : Strings.Photo_SizeSmall, $"{mb:F1}{Strings.Photo_MbUnit}")
            : Strings.Format(picked.Length > 50 << 20 ? Strings.Video_SizeBig : Strings.Video_SizeSmall,
                Clock(video.Seconds), $"{mb:F1}{Strings.Photo_MbUnit}", video.Label);

        // What is on offer now is taken down by a new post; the note says what happens to its openers and comments.
        var open = _friends?.MyPhoto == true || _friends?.MyVideo == true;
        // Openers count whenever my photo or video is up, but comments count only while connected,
        // so offline the note can mention openers alone.
        var opened = open ? _friends!.Openers.Count : 0;
        var commented = open && _friends!.Connected ? _friends.Comments.Count : 0;
        var line = commented == 1 ? Strings.Comments_One : Strings.Format(Strings.Comments_Many, commented);
        var movie = _friends?.MyVideo ?? false;
        PhotoClearNote.Visibility = Visible(opened > 0 || commented > 0);
        // The three branches cover openers only, comments only, and both. For example, 3 openers
        // with no comments gives the opened text with 3, and 0 openers with 1 comment uses the
        // single-comment line.
        PhotoClearNote.Text = commented == 0
            ? Strings.Format(movie ? Strings.Opened_ClearVideo : Strings.Opened_ClearPhoto, opened)
            : opened == 0
                ? Strings.Format(movie ? Strings.Comments_ClearVideoOnly : Strings.Comments_ClearPhotoOnly, line)
                : Strings.Format(movie ? Strings.Comments_ClearVideo : Strings.Comments_ClearPhoto, line, opened);

        PhotoBusy.Visibility = Visible(_photoBusy != null);
        PhotoIdle.Visibility = Visible(_photoBusy == null);
        // The phase is found by comparing _photoBusy with the busy resource strings. Photo
        // compression shows no percentage, while video compression and posting show
        // _photoProgress.
        PhotoBusyText.Text = _photoBusy switch
        {
            _ when _photoBusy == Strings.Photo_Busy => Strings.Photo_Compressing,
            _ when _photoBusy == Strings.Video_Busy => Strings.Format(Strings.Video_Compressing, _photoProgress),
            _ => Strings.Format(Strings.Photo_Posting, _photoProgress),
        };
        // The fill is progress times the bar's width, so 40 on a 300 px bar gives 120 px. Before
        // layout, ActualWidth is 0 and the fill stays empty; photo compression always stays empty.
        PhotoBusyFill.Width = _photoBusy == Strings.Photo_Busy
            ? 0
            : Math.Clamp(_photoProgress, 0, 100) / 100d * Math.Max(0, PhotoBusy.ActualWidth);

        PhotoAnother.Content = Strings.Photo_Another;
        PhotoPostButton.Content = picked.Video == null ? Strings.Photo_PostPhoto : Strings.Video_PostVideo;
        // At the limit, only a picked video can be posted.
        PhotoPostButton.IsEnabled = picked.Video != null || !_photoLimit;
    }

    /// <summary>
    /// The middle cell: the code while one is live, a stated end once it has been scanned, is uploading or has
    /// expired, and a refusal when there cannot be one at all.
    /// </summary>
    private void FillPhotoQr()
    {
        // The code is refused only when the limit is reached for a non-premium user; premium users
        // keep a code for video.
        var refuse = _photoLimit && !Premium;
        PhotoNoCode.Visibility = Visible(refuse);
        PhotoNoCodeText.Text = Strings.Photo_NoCode;
        PhotoQrBox.Visibility = Visible(!refuse);
        AutomationProperties.SetName(PhotoQrBox,
            Premium ? Strings.Video_QrLabel : Strings.Photo_QrLabel);

        // The code image is dimmed to 35% unless the state is Wait and a code is actually held.
        var veiled = _qr != QrState.Wait || _photoCode == null;
        PhotoQrImage.Opacity = veiled ? 0.35d : 1;
        PhotoQrOverlay.Visibility = Visible(!refuse && _qr != QrState.Wait);
        // In the Wait state the overlay is hidden, so its text falling to the expired wording is
        // never seen.
        PhotoQrOverlayText.Text = _qr switch
        {
            QrState.Scanned => "✓ " + Strings.Photo_Scanned,
            QrState.Uploading => Strings.Photo_Uploading,
            _ => Strings.Photo_Expired,
        };
        (string Title, string Body) qr;
        if (refuse)
        {
            qr = (Strings.Photo_QrLimitTitle, Strings.Photo_QrLimitBody);
        }
        else
        {
            // The wait body has three forms: photo for non-premium users, video-only for premium
            // users at the limit, and photo or video for other premium users.
            qr = _qr switch
            {
                QrState.Scanned => (Strings.Photo_QrScannedTitle, Premium ? Strings.Video_QrScannedBody : Strings.Photo_QrScannedBody),
                QrState.Uploading => (_qrVideo ? Strings.Video_QrUploadTitle : Strings.Photo_QrUploadTitle, Strings.Photo_QrUploadBody),
                QrState.Expired => (Strings.Photo_QrExpiredTitle, Strings.Photo_QrExpiredBody),
                _ => (Strings.Photo_QrWaitTitle, !Premium ? Strings.Photo_QrWaitBody : _photoLimit ? Strings.Video_QrWaitBodyOnly : Strings.Video_QrWaitBody),
            };
        }

        PhotoQrTitle.Text = qr.Title;
        PhotoQrBody.Text = qr.Body;

        // The pattern binds to _qr alone, so the timer runs while waiting or uploading, with a
        // code held and no refusal.
        var counts = !refuse && _photoCode != null && _qr is QrState.Wait or QrState.Uploading;
        PhotoTimer.Visibility = Visible(counts);
        if (_photoCode is { } code)
        {
            // Seconds are rounded up and never go below zero. For example, 89.2 s left shows 1:30,
            // and a code past its expiry shows 0:00. The text is refreshed even while the timer is
            // hidden.
            var seconds = Math.Max(0, (int)Math.Ceiling((code.ExpiresAt - DateTimeOffset.UtcNow).TotalSeconds));
            PhotoTimerText.Text = Strings.Format(Strings.Photo_Left,
                $"{seconds / 60}:{seconds % 60:d2}");
            // From 30 seconds down, the pill, its text and its icon turn amber.
            var hurry = seconds <= 30;
            PhotoTimer.Background = hurry
                ? new SolidColorBrush(Color.FromArgb(0x29, 0xFF, 0x9F, 0x0A))
                : (Brush)FindResource("SessionPill");
            PhotoTimerText.SetResourceReference(TextBlock.ForegroundProperty, hurry ? "AmberInk" : "SessionPillText");
            PhotoTimerIcon.SetResourceReference(Shape.StrokeProperty, hurry ? "AmberInk" : "SessionPillText");
        }

        PhotoQrBar.Visibility = Visible(!refuse && _qr == QrState.Uploading);
        // Uses the same percent-to-width scaling as the posting bar, with _qrProgress clamped to
        // 0–100.
        PhotoQrBarFill.Width = Math.Clamp(_qrProgress, 0, 100) / 100d * Math.Max(0, PhotoQrBar.ActualWidth);

        PhotoNewCode.Visibility = Visible(!refuse && _qr == QrState.Expired);
        PhotoNewCode.Content = Strings.Photo_NewCode;
    }

    /// <summary>
    /// The video branch runs first and the photo branch second, so when both flags are set a loaded
    /// photo tile replaces the video frame.
    /// </summary>
    private void FillMyPhoto(FriendsState state)
    {
        FriendsMePhoto.Visibility = Visible(state.MyPhoto || state.MyVideo);
        FriendsMePlay.Visibility = Visible(state.MyVideo);
        FillMyOpeners(state);
        // Clearing the cached frame and its flag when no video is up means a later video is
        // fetched fresh.
        if (!state.MyVideo)
        {
            _myVideoFrame = null;
            _myVideoAsked = false;
        }
        else
        {
            FriendsMePhoto.Background = _myVideoFrame is { } frame
                ? new ImageBrush(frame) { Stretch = Stretch.UniformToFill }
                : (Brush)FindResource("IconSpecialBg");
            // Asks at most once until the fetch fails or the video goes away, because the flag is
            // set before the fetch starts.
            if (_myVideoFrame == null && !_myVideoAsked && Photos is { } liveVideo && state.MyUid is { } oneVideo)
            {
                _myVideoAsked = true;
                _ = FetchMyVideoFrameAsync(liveVideo, oneVideo);
            }
        }

        if (!state.MyPhoto)
        {
            _myPhoto = null;
            _myPhotoAsked = false;
            return;
        }

        if (_myPhoto is { } mine)
        {
            // When the cached photo gives no 52-pixel tile, the placeholder brush is shown.
            FriendsMePhoto.Background = Preview(mine, 52) is {} tile
                ? new ImageBrush(tile) { Stretch = Stretch.UniformToFill }
                : (Brush)FindResource("IconSpecialBg");
            return;
        }

        // The photo fetch is started only once, and only while the photo service and my uid are
        // both available.
        if (!_myPhotoAsked && Photos is { } live && state.MyUid is { } me)
        {
            _myPhotoAsked = true;
            _ = FetchMyPhotoAsync(live, me);
        }
    }

    /// <summary>Fetches my own photograph and repaints the top cell once it arrives.</summary>
    private async Task FetchMyPhotoAsync(IPhotoStatuses photos, string me)
    {
        try
        {
            // A null result leaves the asked flag set, so no new fetch happens until MyPhoto turns
            // false.
            _myPhoto = await photos.OpenAsync(me);
        }
        catch (Exception exn) when (exn is FriendsException or ShareException or HttpRequestException)
        {
            // Only these exception kinds are caught; any other escapes into the discarded task.
            _myPhotoAsked = false; // asked again on the next pass
            return;
        }

        // Repaints from the current friends state, not from the state at the time of the call.
        if (_friends is { } refreshed)
        {
            FillMyPhoto(refreshed);
        }
    }

    /// <summary>Fetches my own video into a temporary file and takes its first frame for the top cell.</summary>
    private async Task FetchMyVideoFrameAsync(IPhotoStatuses photos, string me)
    {
        // Each fetch gets its own uniquely named temporary file, so concurrent fetches cannot
        // collide.
        var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{Guid.NewGuid():N}.mp4");
        try
        {
            // When the save reports false, the frame is null and the asked flag stays set, so it
            // is not retried while the video stays up.
            _myVideoFrame = await photos.SaveVideoAsync(me, file) ? await VideoFile.FirstFrameAsync(file, 52) : null;
        }
        catch (Exception exn) when (exn is FriendsException or ShareException or HttpRequestException or IOException)
        {
            _myVideoAsked = false;
            return;
        }
        finally
        {
            // The temporary file is deleted on success, on caught failures and on any other
            // exception.
            TryDelete(file);
        }

        if (_friends is { } refreshed && _myVideoFrame != null)
        {
            FillMyPhoto(refreshed);
        }
    }

    /// <summary>The top cell opens my own photograph in the big view.</summary>
    private void OnFriendsMePhoto(object sender, RoutedEventArgs e)
    {
        // Nothing opens until my uid is known.
        if (_friends?.MyUid is not { } mine)
        {
            return;
        }

        // Comments open first when there are any; otherwise the openers, when there are any.
        _commentsOpen = _friends.Connected && _friends.Comments.Count > 0;
        // Both flags are recomputed on every click, so at most one side panel opens, and comments
        // take priority.
        _openersOpen = !_commentsOpen && _friends.Connected && _friends.Openers.Count > 0;
        _ = OpenPhotoViewerAsync(mine);
    }

    /// <summary>Open the friend's photo in the photo viewer.</summary>
    private void OnFriendsViewPhoto(object sender, RoutedEventArgs e)
    {
        if (_friendPicked is { } uid)
        {
            _ = OpenPhotoViewerAsync(uid);
        }
    }

    /// <summary>
    /// The friend's media thumbnail: served from the cache while its timestamp matches, else asked for and
    /// returned as an asking marker without an image until it arrives. A failed ask forgets its marker, so the
    /// next pass asks again.
    /// </summary>
    private MediaPreview? PreviewOf(FriendInfo friend)
    {
        // A cached entry is reused only for the same status time. An asking marker with a matching
        // time is returned too, which stops a second fetch starting.
        if (_mediaPreviews.TryGetValue(friend.Uid, out var kept) && kept.At == friend.StatusAt)
        {
            return kept;
        }

        // Without the photo service nothing is cached, so a later pass tries again.
        if (Photos is not { } live)
        {
            return null;
        }

        var asking = new MediaPreview(friend.StatusAt, null, null);
        // The marker is stored before the fetch starts, so the fetch can tell whether it is still
        // the latest ask.
        _mediaPreviews[friend.Uid] = asking;
        _ = FetchPreviewAsync(live, friend.Uid, asking);
        return asking;
    }

    private async Task FetchPreviewAsync(IPhotoStatuses photos, string uid, MediaPreview asking)
    {
        MediaThumb? thumb;
        try
        {
            thumb = await photos.ThumbAsync(uid);
        }
        catch (Exception exn) when (exn is FriendsException or ShareException or HttpRequestException)
        {
            // Removes the entry only if it is still this ask's marker, so a newer ask is not
            // discarded.
            if (_mediaPreviews.GetValueOrDefault(uid) == asking)
            {
                _mediaPreviews.Remove(uid);
            }

            return;
        }

        // Only the latest ask for this friend settles the cache.
        if (_mediaPreviews.GetValueOrDefault(uid) != asking || thumb is not { } settled)
        {
            // A null thumb leaves the marker in place without an image, so no new fetch happens
            // until the friend's status time changes.
            return;
        }

        // The record copy keeps the marker's time and adds the image, decoded at 168 pixels, and
        // the video length.
        _mediaPreviews[uid] = asking with { Image = PhotoFile.Decode(settled.Image, 168), Seconds = settled.Seconds };

        FillNowFriends();
        // The friends tab is refilled only when it is on screen; the now-friends view is always
        // refilled.
        if (_mode == IslandMode.Expanded && _tab == IslandTab.Friends)
        {
            FillFriendsTab();
        }
    }

    private void OnMediaThumbHover(object sender, MouseEventArgs e)
    {
        // Reads IsMouseOver instead of the event kind, so the same handler serves both mouse
        // entering and mouse leaving.
        var scale = FriendsViewPhoto.IsMouseOver ? 1.06 : 1d;
        // With motion off, a null animation removes any running one, so the direct assignment
        // below takes effect.
        var motion = Motion.Enabled ? Motion.To(scale, FoldMs, Motion.EaseOut) : null;
        _thumbZoom.BeginAnimation(ScaleTransform.ScaleXProperty, motion);
        _thumbZoom.BeginAnimation(ScaleTransform.ScaleYProperty, motion);
        if (motion == null)
        {
            _thumbZoom.ScaleX = _thumbZoom.ScaleY = scale;
        }
    }
}
