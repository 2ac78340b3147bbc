using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>The friends state as the island holds it: what the controller hands in, what it offers
/// (tab, chips, personal zone), the friend pick and the story openers.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>The friends state changed: tab, chips, garden visit, comments and incense follow.</summary>
    public void SetFriends(FriendsState state)
    {
        _friends = state;
        _gardenDirty = true;
        // A text post is done once the state comes back with its text in place of the status it
        // was posted over (_postFrom); an empty post over an empty status clears the photo or video.
        var status = state.MyStatus ?? string.Empty;
        if (_statusPost == StatusPost.Posting && status == _postText && (status != _postFrom || !state.MyPhoto && !state.MyVideo))
            ShowPost(StatusPost.Posted);
        CheckStoryGone();
        if (_viewing is not null && ViewingMine) SyncOpenerRows(state.Openers);
        // Render fills the Now tab's chips and the friends tab (SyncClipboardTabs) before it sizes
        // the shell; a hidden island fills them when it next shows.
        if (_mode != IslandMode.Hidden) Render();
    }

    /// <summary>Routes an answer of the friends socket to the part of the island waiting for it.</summary>
    public void OnFriendsAnswer(FriendsMessage message)
    {
        // The socket refused a send as too fast: the tab shows the slow-down banner for a while.
        if (message is FriendsError { Code: FriendsError.Ratelimited })
        {
            _slowUntil = DateTimeOffset.UtcNow + SlowFor;
            if (_mode == IslandMode.Expanded && _tab == IslandTab.Friends) FillFriendsTab();
        }
        switch (message)
        {
            case PhotoCodeProgress progress:
                OnPhotoCode(progress);
                break;
            case CommentsLoaded or CommentAdded or CommentRemoved or CommentRefused:
                OnComments(message);
                break;
            case NudgeResult or FriendsError:
                OnNudgeAnswer(message);
                break;
        }
    }

    /// <summary>The friends tab is offered once the user is signed in to friends.</summary>
    private bool FriendsAvailable => _friends is { SignedIn: true };

    /// <summary>Showing a friend's garden instead of the user's own.</summary>
    private bool Visiting => _visit is not null;

    private bool PersonalSignedIn => _friends is { SignedIn: true };

    /// <summary>A phone is paired to this account.</summary>
    private bool PhoneReady => _friends is { SignedIn: true, Phone: true };

    /// <summary>The "me" drop zone (phone and story) shows while a signed-in user drags files.</summary>
    private bool PersonalZoneShown => PersonalSignedIn && _uploadHover && !_draggingText || _dragPersonal && _uploadHover;

    // ── Friend chips on the Now tab ──

    private bool NowFriendsShown => _view == IslandView.Expanded && _tab == IslandTab.Now && NowFriendsChips.Children.Count > 0;

    /// <summary>One chip per friend with a live status, newest first; a click opens their story or the tab.</summary>
    private void FillNowFriends()
    {
        NowFriendsChips.Children.Clear();
        if (_friends is not { SignedIn: true } state)
        {
            NowFriends.Visibility = Visibility.Collapsed;
            return;
        }
        foreach (var friend in state.ByNewestStatus.Where(f => !state.IsMuted(f.Uid) && !string.IsNullOrEmpty(f.Status)).Take(8))
        {
            var name = friend.Name ?? Strings.Friends_Unnamed;
            var chip = new Button
            {
                Padding = new Thickness(4, 2, 10, 2),
                Margin = new Thickness(0, 0, 6, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Content = Row(new AvatarView { Avatar = friend.Avatar, NameText = name, Seed = friend.Uid, Size = 22, Width = 22, Height = 22 },
                    IncText(friend.Status!, 11.5, null, PrimaryText(), true)),
                ToolTip = name,
            };
            chip.SetResourceReference(FrameworkElement.StyleProperty, "IslandRowHoverBtn");
            AutomationProperties.SetName(chip, name);
            var uid = friend.Uid;
            chip.Click += (_, e) =>
            {
                e.Handled = true;
                _friendPicked = uid;
                _tab = IslandTab.Friends;
                FriendsTab.IsChecked = true;
                Render();
            };
            NowFriendsChips.Children.Add(chip);
        }
        NowFriendsLabel.Text = Strings.Friends_ListTitle;
        NowFriends.Visibility = Visible(NowFriendsChips.Children.Count > 0);
    }

    // ── Story openers and the media thumbnail ──

    /// <summary>The user's own story: how many friends opened it, on the avatar.</summary>
    private void FillMyOpeners(FriendsState state)
    {
        var count = state.Openers.Count;
        FriendsMeOpeners.Visibility = Visible((state.MyPhoto || state.MyVideo) && count > 0);
        FriendsMeOpenersText.Text = Count(count);
    }

    /// <summary>Keeps the open openers list in step with the state: new viewers go on top and are counted
    /// as new until the list is scrolled there.</summary>
    private void SyncOpenerRows(IReadOnlyList<(FriendInfo Friend, DateTimeOffset At)> people)
    {
        if (!_openersShown) return;
        var known = _openerRows.Select(r => r.Uid).ToHashSet(StringComparer.Ordinal);
        var fresh = people.Where(p => !known.Contains(p.Friend.Uid)).ToList();
        for (var i = fresh.Count - 1; i >= 0; i--)
            _openerRows.Insert(0, ToRow(fresh[i]));
        var gone = _openerRows.Where(r => people.All(p => p.Friend.Uid != r.Uid)).ToList();
        foreach (var row in gone) _openerRows.Remove(row);
        if (fresh.Count > 0 && _openersScroller is { VerticalOffset: > 0 }) _openersNew += fresh.Count;
    }

    /// <summary>One viewer of the user's story, as the openers list shows it.</summary>
    private OpenerRow ToRow((FriendInfo Friend, DateTimeOffset At) opened)
    {
        var name = opened.Friend.Name ?? Strings.Friends_Unnamed;
        var when = Ago(opened.At);
        return new OpenerRow(opened.Friend.Uid, name, name.Length > 0 ? name[..1].ToUpperInvariant() : string.Empty,
            opened.Friend.Avatar ?? string.Empty, when, Strings.Format(Strings.Opened_Row, name, when));
    }

    /// <summary>The selected friend's story thumbnail: their picture or video frame, with its length.</summary>
    private void FillMediaThumb(FriendInfo friend, bool shown)
    {
        FriendsViewPhoto.Visibility = Visible(shown);
        if (!shown) return;
        var preview = PreviewOf(friend);
        FriendsViewPhotoImage.Background = preview?.Image is { } image
            ? new ImageBrush(image) { Stretch = Stretch.UniformToFill }
            : null;
        FriendsViewPhotoIcon.Visibility = Visible(preview?.Image is null);
        FriendsViewPhotoPlay.Visibility = Visible(friend.Video);
        FriendsViewPhotoLength.Visibility = Visible(friend.Video && preview?.Seconds is not null);
        FriendsViewPhotoLengthText.Text = preview?.Seconds is { } seconds ? Clock(seconds) : string.Empty;
        var label = friend.Video ? Strings.Opened_ThumbVideo : Strings.Opened_ThumbPhoto;
        FriendsViewPhoto.ToolTip = label;
        AutomationProperties.SetName(FriendsViewPhoto, label);
    }

    /// <summary>Comments asked for and not answered within a while count as failed.</summary>
    private async Task WaitOnComments(int token)
    {
        await Task.Delay(TimeSpan.FromSeconds(10));
        if (token != _commentsAsk || _commentsLoad != CommentsLoad.Loading) return;
        _commentsLoad = CommentsLoad.Failed;
        FillComments();
    }

    // ── Friend pick ──

    /// <summary>One friend in the pick: a check box with their face and name.</summary>
    private UIElement PickRow(FriendInfo friend)
    {
        var name = friend.Name ?? Strings.Friends_Unnamed;
        var box = new CheckBox
        {
            IsChecked = _friendChosen.Contains(friend.Uid),
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 3, 4, 3),
            Content = Row(new AvatarView { Avatar = friend.Avatar, NameText = name, Seed = friend.Uid, Size = 24, Width = 24, Height = 24 },
                IncText(name, 12.5, null, PrimaryText(), true)),
        };
        AutomationProperties.SetName(box, name);
        box.Click += (_, _) =>
        {
            if (box.IsChecked == true) _friendChosen.Add(friend.Uid);
            else _friendChosen.Remove(friend.Uid);
            FillFriendPick();
        };
        return box;
    }

    private void OnFriendPickCancel(object sender, RoutedEventArgs e) => EndFriendPick();

    private void EndFriendPick()
    {
        _friendFile = _friendText = null;
        _friendChosen.Clear();
        Render();
        CollapseUnlessHeld();
    }

    /// <summary>Uploads the picked file (or text) once, then hands its code to each chosen friend.</summary>
    private async void OnFriendPickSend(object sender, RoutedEventArgs e)
    {
        if (_share is not { } share) return;
        var to = Pickable.Where(f => _friendChosen.Contains(f.Uid)).Select(f => f.Uid).ToList();
        if (to.Count == 0) return;
        var (file, text) = (_friendFile, _friendText);
        _friendFile = _friendText = null;
        _friendChosen.Clear();
        _sendFile = file;
        _sendPercent = 0;
        _uploadFinished = false;
        _uploadProgress = (0, 1);
        Render();
        var (sent, failure) = text is not null
            ? await SendTextCoreAsync(share, text)
            : await SendCoreAsync(share, file!, new Progress<double>(v => { _sendPercent = (int)(v * 100); FillUpload(); }), null);
        _uploadProgress = null;
        _uploadFinished = true;
        if (sent is null)
        {
            ShowSent(failure ?? Strings.Upload_Failed, string.Empty);
            _sentWarnUntil = _sent?.Until;
            return;
        }
        foreach (var uid in to)
            FriendFileSendRequested?.Invoke(uid, sent.Code);
        ShowSentNote(to[0], text is not null ? Quoted(text, 20) : sent.Name, text is not null ? "text" : "file");
        ShowSent(Strings.FriendPick_Send, to.Count == 1 ? FriendFirstName(to[0]) : Count(to.Count));
        CelebrateSend();
    }

    /// <summary>The friends tab's "send a file" button: pick a file, then the pick with that friend ticked.</summary>
    private void OnFriendsSendFile(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Title = Strings.Friends_SendFile, CheckFileExists = true };
        if (dialog.ShowDialog(this) != true) return;
        StartFriendPick(dialog.FileName, _friendPicked);
    }
}
