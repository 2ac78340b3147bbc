/*
 * Builds the picture tiles shown under a feedback message and renders the Friends page of the main
 * window. FeedbackThumb stacks a face, an optional upload cover, a status badge and a remove
 * button in one Grid, using Badge and RemoveTemplate for the small round parts. For the Friends
 * page, SetFriends stores the controller's state in _friendsState and redraws on every Changed
 * event. ShowFriends then renders the whole page from that state plus the _redeeming, _inviting
 * and _confirmRemove flags. BuildFriendRows rebuilds the list, and the row menu either calls the
 * controller or sets _confirmRemove and redraws.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// The Friends page and the picture tiles of a feedback message.
/// </summary>
internal sealed partial class MainWindow
{
    #region Feedback pictures

    /// <summary>
    /// Children draw in the order they are added: face, then cover, then badge, then remove button,
    /// so each later layer sits on top. While busy (sending), the remove button is left out and
    /// pictures without a Url are covered.
    /// </summary>
    private System.Windows.FrameworkElement FeedbackThumb(FeedbackPicture picture, bool busy)
    {
        var thumb = new Grid { Width = 64, Height = 64, Margin = new(0, 0, MapPad, 0), ToolTip = picture.Name };
        // A failed picture gets a 2-px alert border; any other picture gets a 1-px line border.
        var face = new Border { CornerRadius = new(MapPad), BorderThickness = new(picture.Failed ? 2 : 1) };
        face.SetResourceReference(Border.BorderBrushProperty, picture.Failed ? "CBAlertBrush" : "CBLine");
        // With a thumbnail, the face is filled with it, cropped to the square; without one, a
        // 20x20 picture icon sits on the hover background instead.
        if (picture.Thumb is { } thumbImage) face.Background = new ImageBrush(thumbImage) { Stretch = Stretch.UniformToFill };
        else
        {
            face.SetResourceReference(Border.BackgroundProperty, "CBHoverBrush");
            face.Child = new Path { Style = (Style)FindResource("CBIcon"), Data = (Geometry)FindResource("CBIconPicture"), Width = 20, Height = 20, HorizontalAlignment = HorizontalAlignment.Center };
            ((Path)face.Child).SetResourceReference(Shape.FillProperty, "CBSecondary");
        }
        thumb.Children.Add(face);

        // Only the picture equal to _feedbackUploading gets the dark overlay (alpha 140 of 255)
        // with a white spinner. Any other picture without a Url is faded behind the page brush at
        // 55% opacity.
        if (busy && picture.Url is null)    //Send pressed, this one still travelling
        {
            bool uploading = picture == _feedbackUploading;
            var cover = new Border { CornerRadius = new(MapPad) };
            if (uploading)
            {
                cover.Background = new SolidColorBrush(Color.FromArgb(140, 0, 0, 0));
                cover.Child = new Path { Style = (Style)FindResource("CBSpinner"), Margin = new(0), Width = 22, Height = 22, Stroke = Brushes.White, StrokeThickness = 2.5 };
            }
            else
            {
                cover.SetResourceReference(Border.BackgroundProperty, "CBPageBrush");
                cover.Opacity = 0.55;
            }
            thumb.Children.Add(cover);
        }

        // A badge appears once a picture has a Url (white check on the good brush) or has failed
        // (white text on the alert brush). Failed is tested first, so a picture with both shows
        // the failure text.
        if (picture.Url is not null || picture.Failed)
        {
            var mark = Badge(picture.Failed ? "CBAlertBrush" : "CBGood", HorizontalAlignment.Right, VerticalAlignment.Bottom);
            if (picture.Failed)
                mark.Child = new TextBlock { Text = Strings.Feedback_PictureNotSaved, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            else
                mark.Child = new Path { Style = (Style)FindResource("CBIcon"), Data = (Geometry)FindResource("CBIconCheck"), Width = 9, Height = 9, Fill = Brushes.White };
            thumb.Children.Add(mark);
        }

        // The margin of -5 on top and right pushes the 20x20 button past the tile's corner.
        if (!busy)
        {
            var remove = new Button { Width = 20, Height = 20, Margin = new(0, -5, -5, 0), Cursor = Cursors.Hand, Focusable = true, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, ToolTip = Strings.Feedback_RemovePicture, FocusVisualStyle = (Style)FindResource("CBFocusRing"), Template = RemoveTemplate() };
            // Joining the label with the picture name gives each remove button a distinct
            // screen-reader name when several tiles are shown.
            AutomationProperties.SetName(remove, Strings.Feedback_RemovePicture + Strings.QuotedSeparator + picture.Name);
            remove.Click += (_, _) =>
            {
                // Removing a picture also clears _feedbackDailyLimit before the status is redrawn.
                _feedbackPictures.Remove(picture);
                _feedbackDailyLimit = false;
                ShowFeedbackStatus();
                if (IsActive) FeedbackBox.Focus();  //the tile was under the mouse
            };
            thumb.Children.Add(remove);
        }
        return thumb;
    }

    private static Border Badge(string fill, HorizontalAlignment horizontal, VerticalAlignment vertical)
    {
        // A radius of 9 on an 18x18 box makes a circle. The -5 right and bottom margins let it
        // overhang the tile edge, and the 2-px ring in the page brush separates it from the image.
        var badge = new Border { Width = 18, Height = 18, CornerRadius = new(9), BorderThickness = new(2), Margin = new(0, 0, -5, -5), HorizontalAlignment = horizontal, VerticalAlignment = vertical };
        badge.SetResourceReference(Border.BackgroundProperty, fill);
        badge.SetResourceReference(Border.BorderBrushProperty, "CBPageBrush");
        return badge;
    }

    private static ControlTemplate RemoveTemplate()
    {
        // The Button template is built in code: a rounded border in the label brush with a
        // page-coloured ring, holding one cross-shaped Path.
        var face = new FrameworkElementFactory(typeof(Border));
        face.SetValue(Border.CornerRadiusProperty, new CornerRadius(MapPad));
        face.SetValue(Border.BorderThicknessProperty, new Thickness(2));
        face.SetResourceReference(Border.BackgroundProperty, "CBLabel");
        face.SetResourceReference(Border.BorderBrushProperty, "CBPageBrush");
        var cross = new FrameworkElementFactory(typeof(Path));
        // The geometry is a vertical and a horizontal stroke, each 7 units long, crossing at the
        // origin. Stretch.Fill scales the pair into the 8x8 box, and round caps soften the ends.
        cross.SetValue(Path.DataProperty, Geometry.Parse("M 0,-3.5 L 0,3.5 M -3.5,0 L 3.5,0 Z"));
        cross.SetValue(Shape.StretchProperty, Stretch.Fill);
        cross.SetValue(WidthProperty, 8.0);
        cross.SetValue(HeightProperty, 8.0);
        cross.SetValue(Shape.StrokeThicknessProperty, 1.6);
        cross.SetValue(Shape.StrokeStartLineCapProperty, PenLineCap.Round);
        cross.SetValue(Shape.StrokeEndLineCapProperty, PenLineCap.Round);
        cross.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        cross.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        cross.SetResourceReference(Shape.StrokeProperty, "CBPageBrush");
        face.AppendChild(cross);
        // Each call builds a new template, so each remove button gets its own.
        return new ControlTemplate(typeof(Button)) { VisualTree = face };
    }

    #endregion

    #region Friends page

    /// <summary>
    /// Both page methods raise the window and then only check a navigation button; the page shown
    /// is whatever follows from that button being checked.
    /// </summary>
    public void ShowAccountPage()
    {
        BringToFront();
        NavAccount.IsChecked = true;
    }

    public void ShowFriendsPage()
    {
        BringToFront();
        NavFriends.IsChecked = true;
    }

    public void SetFriends(FriendsController friends)
    {
        _friends = friends;
        // OnlyStoryListsChanged compares the previous state with the new one, so it must run
        // before _friendsState is replaced. When only story lists differ, just FillMePhone runs;
        // the row rebuild and FillWater are skipped.
        friends.Changed += state =>
        {
            bool statusesOnly = _friendsState.OnlyStoryListsChanged(state);
            _friendsState = state;
            FillMePhone();
            if (statusesOnly) return;
            ShowFriends();
            FillWater();
        };
        _friendsState = friends.State;
        // Every show or hide of the window calls WatchFriends, and the page is drawn once right
        // away from the controller's current state.
        IsVisibleChanged += (_, _) => WatchFriends();
        ShowFriends();
    }

    private void LocalizeFriends()
    {
        // The Friends nav button and page heading share one string.
        NavFriends.Content = FriendsHeading.Text = Strings.Nav_Friends;
        FriendsSubtitle.Text = Strings.Page_Friends;
        FriendsSignInTitle.Text = Strings.Friends_SignInTitle;
        FriendsSignInBody.Text = Strings.Friends_SignInBody;
        FriendsToAccountButton.Content = Strings.Friends_GoToAccount;
        FriendsOfflineText.Text = Strings.Friends_Offline;
        FriendsRetryButton.Content = Strings.Friends_Retry;
        FriendsCodeTitle.Text = Strings.Friends_CodeTitle;
        FriendsCodeHint.Text = Strings.Friends_CodeHint;
        AutomationProperties.SetName(FriendsCopyCodeButton, Strings.Friends_CopyCode);
        FriendsCopyCodeButton.ToolTip = Strings.Friends_CopyCode;
        FriendsCodeCopied.Text = Strings.Friends_Copied;
        FriendsRotateQuestion.Text = Strings.Friends_ChangeConfirm;
        FriendsRotateCancel.Content = Strings.Friends_Cancel;
        FriendsRotateButton.Content = FriendsRotateDo.Content = Strings.Friends_ChangeCode;
        FriendsRotated.Text = Strings.Friends_Changed;
        FriendsEnterTitle.Text = Strings.Friends_EnterTitle;
        FriendsAddText.Text = Strings.Friends_Add;
        AutomationProperties.SetName(FriendsCodeBox, Strings.Friends_EnterTitle);
        FriendsEnterHint.Text = Strings.Friends_EnterHint;
        FriendsRedeemPremium.Content = Strings.Friends_GetPremium;
        FriendsInviteTitle.Text = Strings.Friends_InviteTitle;
        FriendsInviteBody.Text = Strings.Friends_InviteBody;
        FriendsInviteText.Text = Strings.Friends_CopyInvite;
        FriendsEmptyInvite.Content = Strings.Friends_CopyInvite;
        FriendsInviteResultText.Text = Strings.Friends_InviteCopied;
        FriendsListTitle.Text = Strings.Friends_ListTitle;
        FriendsEmptyTitle.Text = Strings.Friends_EmptyTitle;
        FriendsEmptyBody.Text = Strings.Friends_EmptyBody;
        LabelRow(FriendsShowInviteCheck, FriendsShowInviteTitle, Strings.Friends_ShowInvite);
        FriendsShowInviteText.Text = Strings.Friends_ShowInviteHelp;
        LabelRow(FriendsShowActiveCheck, FriendsShowActiveTitle, Strings.Friends_ShowActive);
        FriendsShowActiveText.Text = Strings.Friends_ShowActiveHelp;
        // After the static texts, the sticker picker is rebuilt and the page redrawn, so the count
        // text and the rows also pick up the new language.
        FriendsEmptyPet.Source = PetFaces.Sticker("happy-blink", "lena");
        BuildStickerPicker();
        ShowFriends();
    }

    /// <summary>The page, from the state alone</summary>
    private void ShowFriends()
    {
        var state = _friendsState;
        // The Friends nav button mirrors the Account nav button's visibility. When signed out,
        // only the two panels swap and the rest is left as it was.
        NavFriends.Visibility = NavAccount.Visibility;
        FriendsSignedOut.Visibility = Visible(!state.SignedIn);
        FriendsOn.Visibility = Visible(state.SignedIn);
        if (!state.SignedIn) return;

        FriendsOfflineBar.Visibility = Visible(!state.Connected);
        // While no code has arrived, a loading text is shown, and copy and rotate stay disabled.
        FriendsCodeText.Text = state.Code ?? Strings.Friends_CodeLoading;
        FriendsCopyCodeButton.IsEnabled = FriendsRotateButton.IsEnabled = state.Code is not null;

        // Only non-premium accounts can be full, at 20 friends or more. For example, 20 friends
        // without premium disables the code box and Add button and turns the count amber (200,
        // 138, 44).
        bool full = !state.Premium && state.List.Count >= 20;
        FriendsCodeBox.IsEnabled = !full && !_redeeming;
        // Add is enabled only when the entry has exactly 8 characters once dashes are removed:
        // "ABCD-EFGH" gives 8 and enables it, "ABCD-EFG" gives 7 and does not.
        FriendsAddButton.IsEnabled = !full && !_redeeming && FriendsCodeBox.Text.Replace("-", "").Length == 8;
        FriendsAddSpinner.Visibility = Visible(_redeeming);
        FriendsInviteButton.IsEnabled = FriendsEmptyInvite.IsEnabled = !_inviting;
        FriendsInviteSpinner.Visibility = Visible(_inviting);

        FriendsCount.Text = Strings.FriendsCount(state.Premium, state.List.Count);
        FriendsCount.Foreground = full ? new SolidColorBrush(Color.FromRgb(200, 138, 44)) : (Brush)FindResource("CBSecondary");
        FriendsEmpty.Visibility = Visible(state.List.Count == 0);

        // _rendering is raised only around these programmatic checkbox writes, so code reacting to
        // the boxes can tell a redraw from a user click.
        _rendering = true;
        FriendsShowInviteCheck.IsChecked = state.ShowInvite;
        FriendsShowActiveCheck.IsChecked = state.ShowActive;
        _rendering = false;
        // The swatch uses the good brush when active status is shown and the alert brush when it
        // is not.
        FriendsShowActiveSwatch.Fill = state.ShowActive ? (Brush)FindResource("CBGood") : (Brush)FindResource("CBAlertBrush");
        BuildFriendRows(state);
    }

    /// <summary>The list, by the newest status, each row with a gear</summary>
    private void BuildFriendRows(Friends.FriendsState state)
    {
        // All rows are rebuilt on every call, in ByNewestStatus order. In each DockPanel the
        // avatar head docks left and the gear right, and the text stack takes the rest as the last
        // child.
        FriendsList.Children.Clear();
        foreach (var friend in state.ByNewestStatus)
        {
            string name = friend.Name ?? Strings.Friends_Unnamed;
            bool muted = state.IsMuted(friend.Uid);
            var avatar = new AvatarView { Avatar = friend.Avatar, NameText = name, Seed = friend.Uid, Size = 40.0 };
            var presence = new System.Windows.Shapes.Ellipse { Width = 11, Height = 11, Fill = (Brush)FindResource("CBGood"), Stroke = (Brush)FindResource("CBPageBrush"), StrokeThickness = 2.5, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new(0, 0, -3, -3), Visibility = Visible(state.IsActive(friend.Uid)), ToolTip = Strings.Friends_ActiveNow };
            AutomationProperties.SetName(presence, Strings.Friends_ActiveNow);
            //name row: the name, then the muted pill when muted
            var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
            nameRow.Children.Add(new TextBlock { Text = name, FontSize = 14.5, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("CBLabel") });
            if (muted)
                nameRow.Children.Add(new Border { Margin = new(6, 0, 0, 0), Padding = new(8, 1, 8, 1), CornerRadius = new(999), Background = (Brush)FindResource("CBHoverBrush"), VerticalAlignment = VerticalAlignment.Center, Child = new TextBlock { Text = Strings.Friends_Muted, FontSize = 11.5, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("CBSecondary") } });

            var more = new Button { Style = (Style)FindResource("CBRowGearStyle"), Content = "…", Tag = friend.Uid };
            AutomationProperties.SetName(more, Strings.Format(Strings.Friends_More, name));
            // The muted flag is captured from this render and decides whether the menu offers Mute
            // or Unmute; the next rebuild captures the fresh value.
            more.Click += (_, _) => OpenFriendMenu(more, friend.Uid, muted);
            // Muted friends are drawn at 60% opacity.
            var row = new DockPanel { Margin = new(20, MapPad, 14, MapPad), Opacity = muted ? 0.6 : 1.0 };
            var head = new Grid { Margin = new(0, 0, 14, 0) };
            head.Children.Add(avatar);
            head.Children.Add(presence);
            DockPanel.SetDock(head, Dock.Left);
            DockPanel.SetDock(more, Dock.Right);
            row.Children.Add(head);
            row.Children.Add(more);
            row.Children.Add(new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    nameRow,
                    new TextBlock { Text = StatusLine(friend), FontSize = 13, Foreground = (Brush)FindResource("CBSecondary"), TextTrimming = TextTrimming.CharacterEllipsis, Margin = new(0, 2, 0, 0) },
                },
            });
            FriendsList.Children.Add(new Border { BorderThickness = new(0, 1, 0, 0), BorderBrush = (Brush)FindResource("CBLine"), Child = row });
            // When this friend is the one chosen for removal, the confirmation is inserted
            // directly under its row.
            if (_confirmRemove == friend.Uid) FriendsList.Children.Add(RemoveConfirm(friend.Uid, name));
        }
    }

    /// <summary>
    /// With no status or no time, the line says there is no status. Otherwise it is a label (video,
    /// photo, or the status text), a separator and the age: under 1 minute "just now", under 1 hour
    /// whole minutes, else whole hours. For example, 95 minutes gives 1 hour and 59.9 minutes gives
    /// 59. The age is taken at render time and only changes on the next redraw.
    /// </summary>
    private static string StatusLine(FriendInfo friend) => friend switch
    {
        { HasStatus: false } or { StatusAt: null } => Strings.Friends_NoStatus,
        _ when friend.StatusAt is { } && DateTimeOffset.UtcNow - friend.StatusAt.Value is { } ago =>
            (friend.Video ? Strings.Video_Posted : friend.Photo ? Strings.Photo_Posted : friend.Status)
            + Strings.Separator
            + (ago < TimeSpan.FromMinutes(1) ? Strings.Friends_JustNow
               : ago < TimeSpan.FromHours(1) ? Strings.Format(Strings.Friends_Minutes, (int)ago.TotalMinutes)
               : Strings.Format(Strings.Friends_Hours, (int)ago.TotalHours)),
        _ => Strings.Friends_NoStatus,
    };

    private void OpenFriendMenu(Button anchor, string uid, bool muted)
    {
        // Mute asks the controller to flip the captured flag; when no controller is set, the click
        // does nothing.
        var mute = new MenuItem { Header = muted ? Strings.Friends_Unmute : Strings.Friends_Mute };
        mute.Click += (_, _) => _friends?.SetMuted(uid, !muted);
        var remove = new MenuItem { Header = Strings.Friends_Remove, Tag = "CBDangerMenuItem" };
        // Remove only records the friend in _confirmRemove and redraws, which puts the
        // confirmation row under that friend; nothing is removed yet.
        remove.Click += (_, _) => { _confirmRemove = uid; ShowFriends(); };
        // The custom placement sets the popup's right edge 12 px past the gear's right edge and
        // its top 4 px above the gear's bottom.
        var menu = new ContextMenu
        {
            Items = { mute, remove },
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Custom,
            HorizontalOffset = 0,
            VerticalOffset = 0,
            CustomPopupPlacementCallback = (popup, target, _) => [new(new(target.Width - popup.Width + 12, target.Height - 4), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal)],
        };
        // A new menu is built, attached to the gear and opened on every click, so it always
        // reflects the muted value passed in.
        anchor.ContextMenu = menu;
        anchor.ContextMenu.IsOpen = true;
    }

    #endregion
}
