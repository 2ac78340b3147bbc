using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Share;
using DragEventArgs = System.Windows.DragEventArgs;

namespace MeldeRio.Windows.App.Island;

/// <summary>The "me" drop zone: its phone card (files to the paired phone) and story card (one picture
/// or video posted as the user's story, with undo and retry on the sent pill).</summary>
internal sealed partial class IslandWindow
{
    private string? _storyPath;
    private bool _storyVideo;

    /// <summary>Whether the drag can become a story: exactly one picture or video.</summary>
    private void ProbeStory(IReadOnlyList<string> paths)
    {
        // Both fields are cleared first, so a rejected drag never keeps the previous drag's story.
        _storyPath = null;
        _storyVideo = false;
        // The list pattern matches exactly one path; two or more files never become a story.
        if (paths is not [var path] || !File.Exists(path)) return;
        // The extension is lowercased so the lookup sees ".MP4" as ".mp4".
        var video = VideoNames.Contains(Path.GetExtension(path).ToLowerInvariant());
        // Anything that is not a video must also pass the image check.
        if (!video && !ImagePreparer.LooksLikeImage(path)) return;
        _storyPath = path;
        _storyVideo = video;
    }

    /// <summary>The zone's face: title and hint, or the sign-in line for a signed-out user.</summary>
    private void FillPersonalZone()
    {
        var shown = PersonalZoneShown;
        PersonalZone.Visibility = Visible(shown);
        PersonalColumn.Width = shown ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        PersonalTitle.Text = Strings.Personal_Title;
        PersonalHint.Text = PersonalSignedIn ? Strings.Personal_Hint : Strings.Personal_SignInShort;
        PersonalSignIn.Visibility = Visible(!PersonalSignedIn);
        PersonalSignInText.Text = Strings.Personal_SignIn;
        PersonalIcon.Data = PersonGlyph;
        PersonalSignInGlyph.Data = LockGlyph;
        ZoneState(PersonalZone, PersonalFill, PersonalFrame, PersonalLockedFill, PersonalIcon, !PersonalSignedIn,
            shown && _personalTarget && !_toolsTarget && !_bmTarget && !_editTarget);
    }

    /// <summary>The strip's two cards: the phone (ready or not paired) and the story (the dragged picture,
    /// premium for a video), lit under the pointer.</summary>
    private void FillPersonalStrip(bool fresh)
    {
        PersonalPhoneGlyph.Data = PhoneGlyph;
        PersonalPhoneTitle.Text = Strings.Personal_Phone;
        PersonalPhoneSub.Text = PhoneReady
            ? (_friends?.PhoneName is { Length: > 0 } name ? Strings.Format(Strings.Personal_PhoneReady, name) : Strings.Personal_PhoneReadyAny)
            : Strings.Personal_NoPhone;
        // A video without Premium shows the gold badge and gets no highlight or drop effect.
        var storyLocked = _storyVideo && !Premium;
        PersonalStoryTitle.Text = Strings.Personal_Story;
        PersonalStorySub.Text = _storyPath is null ? Strings.Personal_DropOnOne
            : _friends is { } state ? WithComments(Strings.Personal_StorySub, state) : Strings.Personal_StorySub;
        PersonalStoryGold.Visibility = Visible(storyLocked);
        PersonalStoryGoldText.Text = Strings.Personal_StoryPremium;
        PersonalStoryPlay.Visibility = Visible(_storyVideo);
        // Only pictures get a thumbnail; a video shows the play mark instead.
        PersonalStoryThumb.Fill = _storyPath is { } path && !_storyVideo && StoryThumb(path) is { } thumb
            ? new ImageBrush(thumb) { Stretch = Stretch.UniformToFill }
            : null;
        SetCellHighlight(PersonalPhoneCard, _personalHot == PersonalCard.Phone && PhoneReady);
        SetCellHighlight(PersonalStoryCard, _personalHot == PersonalCard.Story && _storyPath is not null && !storyLocked);
        PersonalPhoneCard.Opacity = PhoneReady ? 1 : 0.5;
        PersonalStoryCard.Opacity = _storyPath is not null ? 1 : 0.5;
        AutomationProperties.SetName(PersonalPhoneCard, PersonalPhoneTitle.Text + ", " + PersonalPhoneSub.Text);
        AutomationProperties.SetName(PersonalStoryCard, PersonalStoryTitle.Text + ", " + PersonalStorySub.Text);
        if (fresh)
        {
            BookmarkStrip.Visibility = Visibility.Visible;
            RiseIn(PersonalCards, 8, 300);
        }
    }

    private ImageSource? _storyThumb;
    private string? _storyThumbFor;

    private ImageSource? StoryThumb(string path)
    {
        // The cache is keyed by path, and a failed decode is cached as null too, so the same file
        // is not decoded again on every redraw.
        if (_storyThumbFor == path) return _storyThumb;
        // The key is set before decoding so that a throw still leaves this path cached, with a
        // null thumbnail.
        _storyThumbFor = path;
        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(path);
            // With only the width set, the decoder keeps the aspect ratio and holds a
            // 96-pixel-wide image rather than the full picture.
            image.DecodePixelWidth = 96;
            // OnLoad reads the whole file during EndInit, so the file is not kept open and decode
            // errors surface inside this try.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // Frozen, the image cannot change and can be shared across threads.
            image.Freeze();
            _storyThumb = image;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException or InvalidOperationException)
        {
            _storyThumb = null;
        }
        return _storyThumb;
    }

    /// <summary>Which personal card the drag is over; true while it is over one.</summary>
    private bool TrackPersonalCards(DragEventArgs e)
    {
        var hot = IsOverCard(e, PersonalPhoneCard) ? PersonalCard.Phone
            : IsOverCard(e, PersonalStoryCard) ? PersonalCard.Story
            : PersonalCard.None;
        // Drag-over fires repeatedly, so the window redraws only when the card under the pointer
        // changes.
        if (hot != _personalHot)
        {
            _personalHot = hot;
            Render();
        }
        // These conditions must match the highlight rules in FillPersonalStrip, or the cursor and
        // the lit card will disagree.
        e.Effects = hot switch
        {
            PersonalCard.Phone when PhoneReady => System.Windows.DragDropEffects.Copy,
            PersonalCard.Story when _storyPath is not null && (!_storyVideo || Premium) => System.Windows.DragDropEffects.Copy,
            _ => System.Windows.DragDropEffects.None,
        };
        e.Handled = true;
        return hot != PersonalCard.None;
    }

    /// <summary>Files dropped on the personal zone: onto the phone card they go to the phone, onto the
    /// story card one picture or video becomes the story.</summary>
    private void DropOnPersonal(IReadOnlyList<string> paths)
    {
        // The card is read before the drag state is reset below.
        var hot = _personalHot;
        _personalTarget = false;
        _personalHot = PersonalCard.None;
        // A signed-out drop asks for the account and sends nothing.
        if (!PersonalSignedIn)
        {
            AccountRequested?.Invoke();
            Render();
            return;
        }
        if (hot == PersonalCard.Story && _storyPath is { } story)
        {
            if (_storyVideo && !Premium)
            {
                RequestPremium();
                return;
            }
            _ = PostStoryAsync(story, _storyVideo, StoryThumb(story));
            return;
        }
        // Only the first path that still exists is sent; the rest are ignored.
        if (!PhoneReady || paths.FirstOrDefault(p => File.Exists(p) || Directory.Exists(p)) is not { } first)
        {
            Render();
            return;
        }
        _ = SendToPhoneAsync(first);
    }

    private async Task SendToPhoneAsync(string path)
    {
        if (_share is not { } share) return;
        _sendFile = path;
        _sendPercent = 0;
        _uploadFinished = false;
        _uploadProgress = (0, 1);
        Render();
        // Progress runs 0 to 1 and is shown as a percent, truncated: 0.375 gives 37.
        var (sent, failure) = await SendCoreAsync(share, path, new Progress<double>(v => { _sendPercent = (int)(v * 100); FillUpload(); }), null);
        _uploadProgress = null;
        _uploadFinished = true;
        if (sent is null)
        {
            ShowSent(failure ?? Strings.Upload_Failed, string.Empty);
            // The warning style lasts exactly as long as this pill.
            _sentWarnUntil = _sent?.Until;
            return;
        }
        PhoneFileSendRequested?.Invoke(sent.Code);
        ShowSent(Strings.Personal_Phone, sent.Name);
        CelebrateSend();
    }

    /// <summary>A text dropped on the phone card goes to the phone; true when it was taken there.</summary>
    private bool DropTextOnPersonal(string text)
    {
        // Returning false leaves the text to other handlers. Once the personal zone was the
        // target, it returns true even when nothing is sent.
        if (!_dragPersonal || !_personalTarget) return false;
        _personalTarget = false;
        var hot = _personalHot;
        _personalHot = PersonalCard.None;
        if (hot != PersonalCard.Phone || !PhoneReady || _share is not { } share)
        {
            Render();
            return true;
        }
        _ = SendTextToPhoneAsync(share, text);
        return true;
    }

    private async Task SendTextToPhoneAsync(ShareClient share, string text)
    {
        var (sent, failure) = await SendTextCoreAsync(share, text);
        if (sent is null)
        {
            ShowSent(failure ?? Strings.Upload_Failed, string.Empty);
            _sentWarnUntil = _sent?.Until;
            return;
        }
        PhoneFileSendRequested?.Invoke(sent.Code);
        ShowSent(Strings.Personal_Phone, Strings.Format(Strings.Text_Characters, Count(text.Length)));
        CelebrateSend();
    }

    /// <summary>Posts one picture or video as the user's story, with the sending ring; a failure keeps the
    /// arguments so the sent pill's retry posts again.</summary>
    private async Task PostStoryAsync(string path, bool video, ImageSource? thumb)
    {
        if (Photos is not { } photos) return;
        // A new post clears the retry, so the pill's retry cannot repost an older story.
        _storyRetry = null;
        _sendingStory = true;
        _storySentThumb = thumb;
        _sendPercent = 0;
        _uploadFinished = false;
        _uploadProgress = (0, 1);
        Render();
        var progress = new Progress<double>(v => { _sendPercent = (int)(v * 100); FillUpload(); });
        var small = PhotoFile.Thumb(thumb as BitmapSource);
        var ok = true;
        try
        {
            if (video) await photos.PostVideoAsync(path, small, progress, false);
            else await photos.PostAsync(await File.ReadAllBytesAsync(path), small, progress, false);
        }
        catch (Exception ex) when (ex is FriendsException or ShareException or HttpRequestException or IOException or TaskCanceledException)
        {
            // Only these exception types mark the post as failed; any other type is not caught
            // here.
            Log?.Warn("story", ex);
            ok = false;
        }
        _sendingStory = false;
        _uploadProgress = null;
        _uploadFinished = true;
        if (!ok)
        {
            _storyRetry = (path, video, thumb);
            ShowStory(StorySent.Failed);
            return;
        }
        ShowStory(StorySent.Posted);
        CelebrateSend();
    }

    /// <summary>The sent pill for a story: posted (with a few seconds to undo), removed, or failed (retry).</summary>
    private void ShowStory(StorySent state)
    {
        _storySent = state;
        var title = state switch
        {
            StorySent.Posted => Strings.Story_Posted,
            StorySent.Removed => Strings.Story_Removed,
            _ => Strings.Story_Failed,
        };
        // A posted pill stays 6 s and others stay 3 s. The 5 one-second undo ticks end about a
        // second before the posted pill leaves.
        var until = DateTimeOffset.UtcNow + (state == StorySent.Posted ? TimeSpan.FromSeconds(6) : TimeSpan.FromSeconds(3));
        _sent = (title, string.Empty, until);
        _sentWideUntil = until;
        _sentWidth = state == StorySent.Failed ? 320 : 290;
        _sentWarnUntil = state == StorySent.Failed ? until : null;
        // Any running countdown stops, so a removed or failed pill does not keep ticking. The
        // timer is created once and reused.
        _undoTimer?.Stop();
        if (state == StorySent.Posted)
        {
            _undoLeft = 5;
            _undoTimer ??= Timer(TimeSpan.FromSeconds(1), OnUndoTick);
            _undoTimer.Start();
        }
        Render();
    }
}
