/*
 * Builds the sidebar's friends pane from the `_friends` snapshot, rebuilding it in full on every
 * refresh. `FillFriendsTab` is the entry point: it picks the selected friend, creates one row
 * button per friend and fills the detail column, banner, sticker tray and notes. Clicking a row
 * only changes `_friendPicked` and calls `FillFriendsTab` again. Status posting moves through the
 * `StatusPost` states in `ShowPost`, with dispatcher timers that time out or fade the result. Sent
 * and invite notes use their own restartable timers and share one note slot, in which an invite
 * result takes precedence.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Island;

/// <summary>The sidebar's friends pane: a rail of faces and one selected
/// friend's status beside it.</summary>
internal sealed partial class IslandWindow
{
    private void FillFriendsTab()
    {
        var state = _friends;
        // A null state counts as signed out, so the empty view shows its sign-in text.
        var signedIn = state is { SignedIn: true };
        var friends = state?.List ?? Array.Empty<FriendInfo>();

        FriendsIslandEmpty.Visibility = Visible(!signedIn || friends.Count == 0);
        FriendsIslandList.Visibility = Visible(signedIn && friends.Count > 0);
        FriendsIslandEmptyPet.Source = signedIn ? PetFaces.Sticker(PetFaces.Current.Skin.Id, "wave") : null;
        FriendsIslandEmptyPet.Visibility = Visible(signedIn);
        FriendsIslandEmptyTitle.Text = signedIn ? Strings.Friends_EmptyTitle : Strings.Friends_IslandSignInTitle;
        FriendsIslandEmptyBody.Text = signedIn ? Strings.Friends_IslandEmptyBody : Strings.Friends_IslandSignInBody;
        FriendsIslandEmptyAction.Content = signedIn ? Strings.Friends_InviteTitle : Strings.Friends_OpenSettings;
        // Subscribers learn whether any rows are shown, even when the method returns early just
        // below.
        FriendsWatched?.Invoke(signedIn && friends.Count > 0);

        // Everything below needs a signed-in state with at least one friend.
        if (state is null || !signedIn || friends.Count == 0) return;

        FriendsMeAvatar.Avatar = state.MyAvatar;
        FriendsMeAvatar.NameText = state.MyName;
        FriendsMeAvatar.Seed = state.MyUid;

        // The placeholder string goes on `Tag`, and it changes while my own photo or video is
        // posted.
        FriendsStatusBox.Tag = state.MyPhoto || state.MyVideo
            ? Strings.Photo_Placeholder
            : Strings.Friends_StatusPlaceholder;
        AutomationProperties.SetName(FriendsStatusBox, Strings.Friends_YourStatus);
        // The box is only overwritten when it lacks focus, so a refresh never replaces text the
        // user is typing.
        if (!FriendsStatusBox.IsKeyboardFocused) FriendsStatusBox.Text = state.MyStatus ?? string.Empty;
        FillStatusPost();
        FillMyPhoto(state);
        FriendsClearStatus.ToolTip = Strings.Friends_ClearStatus;
        AutomationProperties.SetName(FriendsClearStatus, Strings.Friends_ClearStatus);
        AutomationProperties.SetName(FriendsIslandInvite, Strings.Friends_InviteTitle);
        FriendsIslandInvite.ToolTip = Strings.Friends_InviteTitle;

        FriendsIslandCap.Text = Strings.FriendsCount(state.Premium, friends.Count);

        var byFreshest = state.ByNewestStatus.ToList();
        // The selection survives a refresh only if that friend is still listed; otherwise it falls
        // back to the first entry in newest-status order.
        _friendPicked = byFreshest.Any(f => f.Uid == _friendPicked) ? _friendPicked! : byFreshest[0].Uid;
        // This runs before the rows are built, so the selected friend's row gets no unread dot.
        _unread.Remove(_friendPicked);

        FriendsIslandRows.Children.Clear();
        foreach (var f in byFreshest)
        {
            var row = FriendRow(state, f);
            // A friend with a garden gets a cell that stacks the row and its visit pot in one
            // grid; `FriendRow` leaves 28 units of right margin for the pot.
            if (f.Garden is { } garden)
            {
                var cell = new Grid();
                cell.Children.Add(row);
                cell.Children.Add(VisitPot(f, garden, state.IsMuted(f.Uid)));
                FriendsIslandRows.Children.Add(cell);
            }
            else FriendsIslandRows.Children.Add(row);
        }

        // `_friendPicked` was just set to a uid taken from `byFreshest`, so this lookup always
        // finds a match.
        var first = byFreshest.First(f => f.Uid == _friendPicked);
        var name = first.Name ?? Strings.Friends_Unnamed;
        FriendsSelAvatar.Avatar = first.Avatar;
        FriendsSelAvatar.NameText = name;
        FriendsSelAvatar.Seed = first.Uid;
        FriendsSelDot.Visibility = Visible(state.IsActive(first.Uid));
        FriendsSelName.Text = name;
        FriendsSendFileButton.Content = Strings.Friends_SendFile;
        // A file can be sent only while connected and to a friend who is not muted.
        FriendsSendFileButton.IsEnabled = state.Connected && !state.IsMuted(first.Uid);

        FriendsSelStatus.Text = state.IsMuted(first.Uid) ? Strings.Friends_Muted : StatusLine(first, full: true);

        // A muted friend's media thumbnail is hidden, matching the muted text shown in place of
        // their status.
        FillMediaThumb(first, (first.Photo || first.Video) && !state.IsMuted(first.Uid));
        FillFriendsGardenButton(first);

        // `_slowUntil` slows sending only until that instant has passed; a null or past value
        // means sending is not slowed.
        var slowingDown = _slowUntil is { } until && DateTimeOffset.UtcNow < until;
        FriendsIslandBanner.Visibility = Visible(slowingDown || !state.Connected);
        // When sending is slowed and the pane is also offline, the slow-down message takes
        // precedence in both text and tint.
        FriendsIslandBannerText.Text = slowingDown ? Strings.Friends_SlowDown : Strings.Friends_IslandOffline;
        FriendsIslandBanner.Background = new SolidColorBrush(slowingDown
            ? Color.FromArgb(0x29, 0xFF, 0x9F, 0x0A)
            : Color.FromArgb(0x24, 0xFF, 0x45, 0x3A));
        FriendsIslandBannerText.Foreground = new SolidColorBrush(slowingDown
            ? Color.FromRgb(0xFF, 0x9F, 0x0A)
            : Color.FromRgb(0xFF, 0x6B, 0x61));

        var pet = PetFaces.Current.Skin;
        FriendsTrayLabel.Text = Strings.Format(Strings.Friends_TrayLabel, pet.Name);
        FillSentNote();
        FriendsTray.Children.Clear();
        foreach (var face in PetFaces.StickerFaces)
            FriendsTray.Children.Add(StickerTile(pet.Id, face, enabled: !slowingDown && state.Connected));
        FillPhotoPane();
    }

    /// <summary>The corner glyph that says a row is a photo, not a pet text.</summary>
    private System.Windows.Shapes.Shape MediaMark(bool video, double size)
    {
        // The glyph is chosen between video and camera, and its right margin separates it from the
        // status text that follows.
        var p = new System.Windows.Shapes.Path
        {
            Style = (Style)FindResource(GlassChrome.GlyphPath),
            Data = (Geometry)FindResource(video ? IconStyle.VideoGlyph : IconStyle.CameraGlyph),
            Width = size,
            Height = size,
            Margin = new Thickness(0, 0, 4, 0)
        };
        // A resource reference rather than a fixed brush, so the stroke follows palette changes.
        p.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, IslandPalette.Line);
        return p;
    }

    /// <summary>One tap-friendly row: avatar with presence, their name, and what they set.</summary>
    private Button FriendRow(FriendsState state, FriendInfo friend)
    {
        var name = friend.Name ?? Strings.Friends_Unnamed;
        // A muted friend's row is drawn at 0.55 opacity, and the muted text replaces their status.
        var muted = state.IsMuted(friend.Uid);
        var face = new Grid { Margin = new Thickness(0, 0, 9, 0) };
        face.Children.Add(new AvatarView { Avatar = friend.Avatar, NameText = name, Seed = friend.Uid, Size = NotchHeight });
        // Presence goes at the bottom-right and unread at the top-right; the negative margins make
        // both dots overhang the avatar.
        if (state.IsActive(friend.Uid))
            face.Children.Add(Dot(9, IslandPalette.Accent, new Thickness(0, 0, -2, -2),
                HorizontalAlignment.Right, VerticalAlignment.Bottom));
        if (_unread.Contains(friend.Uid))
            face.Children.Add(Dot(9, IslandPalette.VividRed, new Thickness(0, -2, -2, 0),
                HorizontalAlignment.Right, VerticalAlignment.Top));

        var time = new TextBlock
        {
            Text = When(friend),
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, friend.Garden is null ? 0 : 28, 0)
        };
        time.SetResourceReference(TextBlock.ForegroundProperty, GlassChrome.Muted);

        var who = new TextBlock
        {
            Text = name,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        who.SetResourceReference(TextBlock.ForegroundProperty, IslandPalette.Text);

        var kindRow = new StackPanel { Orientation = Orientation.Horizontal };
        if ((friend.Photo || friend.Video) && !muted)
            kindRow.Children.Add(MediaMark(friend.Video, 11));
        kindRow.Children.Add(new TextBlock
        {
            Text = muted ? Strings.Friends_Muted : StatusLine(friend),
            FontSize = 11.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        ((TextBlock)kindRow.Children[^1]).SetResourceReference(TextBlock.ForegroundProperty, GlassChrome.Muted);

        var content = new DockPanel();
        content.Children.Add(face);
        // The docked children are added first, so the last child (the name and status stack) fills
        // the space left between them.
        content.Children.Add(time);
        content.Children.Add(new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children = { who, kindRow }
        });
        DockPanel.SetDock(face, Dock.Left);
        DockPanel.SetDock(time, Dock.Right);

        var picked = friend.Uid == _friendPicked;
        var row = new Button
        {
            Style = (Style)FindResource(IconStyle.IconButton),
            Margin = new Thickness(0, 0, 0, 2),
            Content = content,
            Opacity = muted ? 0.55 : 1
        };
        // The selected row uses the hover brush; other rows get an explicit transparent
        // background.
        if (picked) row.SetResourceReference(Control.BackgroundProperty, GlassChrome.Hover);
        else row.Background = System.Windows.Media.Brushes.Transparent;
        AutomationProperties.SetName(row, name);
        AutomationProperties.SetItemStatus(row, picked ? Strings.State_Selected : string.Empty);
        // Clicking a row rebuilds the whole pane around the new selection.
        row.Click += (_, _) => { _friendPicked = friend.Uid; FillFriendsTab(); };
        return row;
    }

    /// <summary>One sticker in the tray: the friend's pet making the face,
    /// captioned in words rather than color alone.</summary>
    private Button StickerTile(string pet, string face, bool enabled)
    {
        // The caption is used for the label, tooltip, accessible name and sent toast, so the
        // sticker never depends on its image alone.
        var caption = Strings.Sticker(face);
        var label = new TextBlock { Text = caption, FontSize = 11, FontWeight = FontWeights.SemiBold, HorizontalAlignment = HorizontalAlignment.Center };
        label.SetResourceReference(TextBlock.ForegroundProperty, IslandPalette.Text);
        var tile = new Button
        {
            Style = (Style)FindResource(IconStyle.TileButton),
            Height = 80,
            Margin = new Thickness(0, 0, 8, 8),
            IsEnabled = enabled,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new ScaleTransform(1, 1),
            Content = new StackPanel
            {
                Children =
                {
                    new Image { Source = PetFaces.Sticker(pet, face), Height = 46, Margin = new Thickness(0, 0, 0, 3) },
                    label
                }
            },
            ToolTip = caption
        };
        AutomationProperties.SetName(tile, Strings.Format(Strings.Friends_SendSticker, caption));
        // The handler is async, so the `catch` keeps any failure in this sequence from escaping
        // it.
        tile.Click += async (_, _) =>
        {
            try
            {
                // The recipient is whichever friend is selected when the click happens, not when
                // the tile was built.
                StickerSendRequested?.Invoke(_friendPicked!, face);
                HideIsland(IslandWindow.IslandOutcome.None);
                // The scale spring runs only when `Motion.Spring` returns an animation; if it
                // returns null, the tile does not move.
                var spring = Motion.Spring(1.28, stiffness: 360, damping: 18);
                if (spring is not null)
                    tile.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, spring);
                await Task.Delay(170);
                ShowToast(ToastKind.Sticker, Strings.Format(Strings.Island_SentStickerDot, caption), string.Empty);
                await Task.Delay(1280);
            }
            catch { }
        };
        return tile;
    }

    /// <summary>Flash where each sent message landed; the banner would say where
    /// the eye isn't.</summary>
    private void ShowSentNote(string to, string text, string kind)
    {
        // Only the latest note is kept; a newer send replaces the previous one.
        _sentNote = (to, text, kind);
        // One timer is created lazily and reused. The constructor starts it, and the
        // `Stop`/`Start` below restarts the 4-second window on each send.
        if (_sentTimer is null)
        {
            _sentTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(4),
                System.Windows.Threading.DispatcherPriority.Normal, (_, _) =>
                {
                    _sentTimer.Stop();
                    _sentNote = null;
                    FillSentNote();
                }, Dispatcher);
        }
        _sentTimer.Stop();
        _sentTimer.Start();
    }

    private void FillSentNote()
    {
        (string? text, string? kind) = _inviteNote is { } invite
            ? (invite.Text, invite.Copied
                ? GlassChrome.Accent
                : IslandPalette.VividOrange)
            : _sentNote is { } s && s.To == _friendPicked
                ? (s.Text, s.Kind)
                : (null, null);
        FriendsSentNote.Visibility = Visible(text is not null);
        if (text is null) return;
        FriendsSentText.Text = text;
        // `kind` is non-null here because it is only null together with `text`.
        PaintNote(FriendsSentNote, FriendsSentText, kind!);
    }

    private static void PaintNote(System.Windows.Controls.Border note, TextBlock text, string kind)
    {
        // The accent kind gets fixed brushes. Every other kind uses the hover background, with
        // muted text only for the vivid-red kind; for example, the vivid-orange invite failure
        // gets normal text.
        if (kind == GlassChrome.Accent)
        {
            note.Background = new SolidColorBrush(Color.FromArgb(41, 48, 209, 88));
            text.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
            return;
        }
        note.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, GlassChrome.Hover);
        text.SetResourceReference(TextBlock.ForegroundProperty, kind == IslandPalette.VividRed ? GlassChrome.Muted : IslandPalette.Text);
    }

    /// <summary>The copy button's answer. Copying lives on the roster, so
    /// that is where the note belongs — and a first invite has no roster to
    /// live on. Elsewhere it becomes a toast: echoing it into the Friends
    /// note would rearrange the sidebar while you type.</summary>
    public void ShowInviteResult(bool copied)
    {
        var text = copied ? Strings.Friends_InviteCopied : Strings.Friends_Failed;
        // When the roster is not in view, the result goes to a toast and `_inviteNote` is left
        // unchanged.
        if (_mode != IslandMode.Expanded || _tab != IslandTab.Friends)
        {
            ShowToast(ToastKind.Copied, text);
            return;
        }
        _inviteNote = (text, copied);
        if (_inviteTimer is null)
        {
            // The timer follows the same restart pattern as the sent note, with a 2.2-second
            // window.
            _inviteTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(2200),
                System.Windows.Threading.DispatcherPriority.Normal, (_, _) =>
                {
                    _inviteTimer.Stop();
                    _inviteNote = null;
                    FillInviteNote();
                }, Dispatcher);
        }
        _inviteTimer.Stop();
        _inviteTimer.Start();
        FillInviteNote();
    }

    private void FillInviteNote()
    {
        // Refreshes the shared note slot, where `FillSentNote` shows the invite result on the
        // roster.
        FillSentNote();
        // "Alone" is true when there is no friend list or it is empty, including a null
        // `_friends`; the result then shows in the empty view's note.
        var alone = _inviteNote is not null && _friends?.List is not { Count: > 0 };
        FriendsEmptyNote.Visibility = Visible(alone);
        if (alone)
        {
            FriendsEmptyNoteText.Text = _inviteNote!.Value.Text;
            PaintNote(FriendsEmptyNote, FriendsEmptyNoteText,
                _inviteNote.Value.Copied ? GlassChrome.Accent : IslandPalette.VividOrange);
        }
    }

    /// <summary>
    /// Builds the small presence and unread dots: filled with the given brush resource and ringed
    /// with a 2-unit border stroke.
    /// </summary>
    private FrameworkElement Dot(double size, string brush, Thickness margin, HorizontalAlignment h, VerticalAlignment v)
    {
        var dot = new System.Windows.Shapes.Ellipse { Width = size, Height = size, StrokeThickness = 2, Margin = margin,
            HorizontalAlignment = h, VerticalAlignment = v };
        dot.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, brush);
        dot.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, GlassChrome.Border);
        return dot;
    }

    private static string Posted(FriendInfo friend) => friend.Video
        ? Strings.Video_Posted
        : Strings.Photo_Posted;

    /// <summary>
    /// Text status is used when there is no photo or video, or `HasStatus` is false; otherwise the
    /// posted label is used. With `full`, the time from `When` is appended after the separator.
    /// </summary>
    private static string StatusLine(FriendInfo friend, bool full = false)
    {
        if (!(friend.Photo || friend.Video) || !friend.HasStatus)
            return friend.Status is { Length: > 0 } s
                ? (full ? s + Strings.S_DotSeparator + When(friend) : s)
                : Strings.Friends_NoStatus;
        return full ? Posted(friend) + Strings.S_DotSeparator + When(friend) : Posted(friend);
    }

    private static string When(FriendInfo friend)
        => friend.HasStatus && friend.StatusAt is { } at ? Ago(at) : string.Empty;

    private void OnFriendsPanelPress(object sender, System.Windows.Input.MouseButtonEventArgs e)
        => SetBookmarkFocus(true);

    /// <summary>Enter posts; Escape puts the box back to what everyone else sees.</summary>
    private void OnFriendsStatusKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            // `Handled` stops the key from reaching anything else once posting or reverting has
            // taken place.
            PostTypedStatus();
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.Escape)
        {
            // Escape restores the last known status, clears any posting indicator and drops focus.
            FriendsStatusBox.Text = _friends?.MyStatus ?? string.Empty;
            ShowPost(StatusPost.None);
            System.Windows.Input.Keyboard.ClearFocus();
            e.Handled = true;
        }
    }

    private void OnFriendsPost(object sender, RoutedEventArgs e) => PostTypedStatus();

    private void PostTypedStatus()
    {
        // Surrounding whitespace is trimmed before comparison and posting. Clearing focus lets the
        // next refresh write the confirmed status back into the box.
        PostStatus(FriendsStatusBox.Text.Trim());
        System.Windows.Input.Keyboard.ClearFocus();
    }

    private void OnFriendsStatusTyped(object sender, TextChangedEventArgs e)
    {
        // Editing after a successful post removes the Posted mark. The focus check keeps
        // programmatic text changes from clearing it.
        if (_statusPost == StatusPost.Posted && FriendsStatusBox.IsKeyboardFocused) ShowPost(StatusPost.None);
        FillStatusPost();
    }

    private void OnFriendsStatusFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        => FillStatusPost();

    private void OnFriendsClearStatus(object sender, RoutedEventArgs e)
    {
        FriendsStatusBox.Text = string.Empty;
        PostStatus(string.Empty);
    }

    private void OnFriendsPostRetry(object sender, RoutedEventArgs e)
    {
        // A retry only runs from the Failed state, and it resends the text that failed, not what
        // is in the box now.
        if (_statusPost == StatusPost.Failed) PostStatus(_postText);
    }

    internal void PostStatus(string text)
    {
        var state = _friends;
        if (state is null) return;
        // An unchanged status is skipped, with two exceptions. An empty post still goes through
        // while my photo or video is set, and nothing is skipped after a failure, so a retry of
        // the same text is sent.
        if (text == (state.MyStatus ?? string.Empty) && (!state.MyPhoto && !state.MyVideo || text.Length != 0)
            && _statusPost != StatusPost.Failed)
        {
            ShowPost(StatusPost.None);
            return;   // nothing to say, so saying nothing
        }

        _postText = text;
        // `_postFrom` records the status as it was before this attempt.
        _postFrom = state.MyStatus ?? string.Empty;
        // When offline, the post fails at once and `StatusRequested` is not raised.
        if (!state.Connected) { ShowPost(StatusPost.Failed); return; }

        ShowPost(StatusPost.Posting);
        StatusRequested?.Invoke(text);
    }

    private void ShowPost(StatusPost post)
    {
        _statusPost = post;
        // Any earlier timeout or fade timer is stopped first, so a stale tick cannot override the
        // new state.
        _postTimer?.Stop();

        TimeSpan? after = post switch
        {
            StatusPost.Posting => PostTimeout,
            StatusPost.Posted => PostedFor,
            _ => null
        };
        // Posting times out after `PostTimeout` and Posted clears after `PostedFor`; other states
        // get no timer. This `DispatcherTimer` constructor starts the timer immediately.
        if (after is { } t)
        {
            _postTimer = new System.Windows.Threading.DispatcherTimer(t,
                System.Windows.Threading.DispatcherPriority.Normal,
                (_, _) =>
                {
                    _postTimer.Stop();
                    // If the post is still pending when the timer fires, it becomes Failed; a
                    // finished Posted state returns to None.
                    ShowPost(_statusPost == StatusPost.Posting ? StatusPost.Failed : StatusPost.None);
                }, Dispatcher);
        }

        FillStatusPost();
        if (post != StatusPost.Posted) return;

        // Posted glows for a moment, then stops asking for anything.
        var glow = new SolidColorBrush(Color.FromRgb(0x30, 0xD1, 0x58));
        FriendsStatusField.BorderBrush = glow;
        // The glow fades to transparent over 1200 ms only when motion is enabled; otherwise the
        // border keeps the full color.
        if (Motion.Enabled)
            glow.BeginAnimation(SolidColorBrush.ColorProperty,
                new ColorAnimation(Color.FromArgb(0, 0x30, 0xD1, 0x58), Motion.Ms(1200))
                { EasingFunction = Motion.EaseOut });
    }
}
