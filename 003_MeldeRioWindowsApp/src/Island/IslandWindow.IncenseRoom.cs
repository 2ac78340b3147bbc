/*
 * Runs the join form and the live room view of the incense feature inside the island window.
 * JoinRoomAsync checks the typed code and asks the share client to join. OpenRoom then resets
 * every per-room field, builds the view and connects a room socket. Socket events are posted to
 * the dispatcher and passed to OnRoomMessage, which updates the shared _rm fields and either
 * rebuilds the room or refreshes parts of it. BuildRoom creates the containers that FillRoomHead,
 * FillRoomColumn and RefreshRoom fill, so those helpers do nothing until it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using MeldeRio.Windows.App.Incense;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>
    /// Builds the form from the current join text, busy flag and last failure. While the user
    /// types, only the Preview closure updates parts of it in place.
    /// </summary>
    private UIElement BuildJoinScreen()
    {
        var square = new StackPanel();
        square.Children.Add(BuildFormHead(Strings.Incense_Join));

        var input = new DockPanel { Margin = new Thickness(0, PillTop, 0, 0) };
        // These are declared before the field so Preview can capture them. They stay null until
        // they are built below, which is why Preview checks each one.
        Button? go = null;
        TextBlock? hint = null;
        Border? refused = null;
        void Preview()
        {
            // Any edit hides the refusal box, in step with the text callback clearing the stored
            // failure.
            if (refused != null) refused.Visibility = Visibility.Collapsed;
            // The button is enabled only for non-blank text while no join is running. For example,
            // "  " trims to length 0 and keeps it disabled.
            if (go != null) go.IsEnabled = _incJoinText.Trim().Length > 0 && !_incBusy;
            if (hint != null) FillJoinHint(hint);
        }
        Task JoinAct() => JoinRoomAsync();
        // The text callback keeps _incJoinText in sync and clears the last failure. The submit
        // callback runs the same join as the button.
        var (field, box) = IncField(Strings.Incense_JoinPlaceholder, CommentMax, 38, text =>
        {
            _incJoinText = text;
            _incJoinFailure = null;
            Preview();
        }, () => JoinAct(), _incJoinText);
        // While a join is running the input is disabled too, and the button shows the joining
        // label.
        box.IsEnabled = !_incBusy;
        go = IncButton(_incBusy ? Strings.Incense_Joining : Strings.Incense_JoinButton, () => JoinAct(), "");
        go.Margin = new Thickness(8, 0, 0, 0);
        go.IsEnabled = _incJoinText.Trim().Length > 0 && !_incBusy;
        DockPanel.SetDock(go, Dock.Right);
        input.Children.Add(go);
        // The button is added first and docked right, so the field, added last, fills the
        // remaining width.
        input.Children.Add(field);
        square.Children.Add(input);

        hint = IncText(string.Empty, 11.5, null, PrimaryText(), false);
        hint.Margin = new Thickness(0, 8, 0, 0);
        FillJoinHint(hint);
        square.Children.Add(hint);
        // The refusal box exists only when the last attempt failed. The third tuple element is
        // passed through as IncMessage's last argument.
        if (_incJoinFailure is { } refusal)
        {
            refused = IncMessage(refusal.Title, refusal.Sub, refusal.Admin);
            refused.Margin = new Thickness(0, 8, 0, 0);
            square.Children.Add(refused);
        }

        var note = IncText(Strings.Incense_JoinNote, 11.5, null, PrimaryText(), false);
        note.TextWrapping = TextWrapping.Wrap;
        note.Margin = new Thickness(0, 8, 0, 0);
        square.Children.Add(note);
        return square;
    }

    /// <summary>解出来了才露出它是哪间房：码是写成「6-8-9」给人念的。</summary>
    private void FillJoinHint(TextBlock hint)
    {
        // The hint appears only when the text is a link, parses to a code and no failure is
        // pending. Otherwise it collapses with empty text. Parse runs once to test and once more
        // to format.
        var look = IncenseCodes.IsLink(_incJoinText) && IncenseCodes.Parse(_incJoinText) != null
            && _incJoinFailure == null;
        hint.Text = look ? IncFormat(Strings.Incense_LinkOk,
            IncenseCodes.Format(IncenseCodes.Parse(_incJoinText)!)) : string.Empty;
        hint.Visibility = look ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Returns silently while busy, in demo mode, without a share client, or on blank text. Text
    /// that does not parse records a local failure without calling the service.
    /// </summary>
    private async Task JoinRoomAsync()
    {
        if (_incBusy || _share is null || _incDemo || _incJoinText.Trim().Length == 0) return;
        if (IncenseCodes.Parse(_incJoinText) is not { } code)
        {
            _incJoinFailure = (Strings.Incense_ErrBad, Strings.Incense_ErrBadSub, false);
            RenderIncense();
            return;
        }
        // The busy flag is set and the screen re-rendered before the await, so the form shows the
        // joining state and the guard above ignores repeat joins.
        _incBusy = true;
        _incJoinFailure = null;
        RenderIncense();
        try
        {
            // This join cannot be cancelled from here. On success the busy flag is cleared before
            // OpenRoom, so the room starts from a non-busy state.
            var (roomCode, name) = await _share.JoinIncenseRoomAsync(code, CancellationToken.None);
            _incBusy = false;
            OpenRoom(roomCode, name);
            return;
        }
        catch (Exception ex) when (ex is ShareException or FriendsException)
        {
            // Only ShareException and FriendsException are caught and turned into a visible
            // failure. Other exception types are not caught here.
            var (title, sub) = IncFailure(ex);
            // The admin flag is true only when the friends error equals one of the two "already"
            // strings.
            var admin = ex is FriendsException f
                && (f.Error == Strings.Share_IncenseAlready || f.Error == Strings.Share_IncenseAlreadySelf);
            _incJoinFailure = (title, sub, admin);
        }
        // Reached only after a caught failure, because success returns early.
        _incBusy = false;
        RenderIncense();
    }

    /// <summary>
    /// Resets every per-room field before building, so nothing carries over from a previous room.
    /// Spaces are stripped from the code, so "12 34" becomes "1234". The room starts in the loading
    /// state until the hello message fills it.
    /// </summary>
    private void OpenRoom(string code, string name)
    {
        // The old socket is dropped first. Its handlers compare against _rmSocket, so any late
        // events it raises are ignored.
        CloseRoomSocket();
        _rmCode = code.Replace(" ", string.Empty, StringComparison.Ordinal);
        _rmName = name;
        _rmAdmin = string.Empty;
        _rmMe = string.Empty;
        _rmSticks.Clear();
        _rmPeople.Clear();
        _rmLoading = true;
        _rmOffline = false;
        _rmPane = IncensePane.Wishes;
        _rmMenu = false;
        _rmConfirmDelete = null;
        _rmKickAsk = null;
        _rmDraft = null;
        _rmShot = null;
        _rmUnseen = 0;
        _rmLitUntil = null;
        _incBanner = null;
        _incScreen = IncenseScreen.Room;
        BuildRoom();
        ConnectRoom();
    }

    /// <summary>连上房里的火：第一封里就是这间房此刻的样子，往后只有灭和点。</summary>
    private void ConnectRoom()
    {
        // Does nothing in demo mode, without a share client or origin, or when a socket already
        // exists, so a second call cannot open a second connection.
        if (_incDemo || _share is null || _shareOrigin is null || _rmSocket != null) return;
        var socket = new IncenseRoomSocket(_share, _shareOrigin, _rmCode!, TimeProvider.System);
        // Events are posted to the Dispatcher. The identity check runs there, so messages from a
        // socket that was replaced or closed in the meantime are dropped.
        socket.Received += message => Dispatcher.BeginInvoke(() =>
        {
            if (ReferenceEquals(socket, _rmSocket)) OnRoomMessage(message);
        });
        socket.ConnectionChanged += up => Dispatcher.BeginInvoke(() =>
        {
            // Acts only on a real change. _rmOffline equal to up means the stored flag is stale,
            // for example offline true while the connection is now up. It then flips the flag and
            // refreshes without animation.
            if (ReferenceEquals(socket, _rmSocket) && _rmOffline == up)
            {
                _rmOffline = !up;
                RefreshRoom(false);
            }
        });
        // The socket is stored before Start, so events raised right away already pass the identity
        // check.
        _rmSocket = socket;
        socket.Start();
    }

    private void CloseRoomSocket()
    {
        // The field is cleared before disposing, so handlers already queued fail the identity
        // check. The dispose task is started and not awaited.
        var socket = _rmSocket;
        if (socket == null) return;
        _rmSocket = null;
        _ = socket.DisposeAsync().AsTask();
    }

    private void OnRoomMessage(RoomMessage message)
    {
        switch (message)
        {
            case RoomHello hello:
            {
                // 同一批香只刷新头和火，不整房重建。
                var jumping = _rmStage is { } && !_rmLoading
                    && _rmSticks.Select(s => s.Id).SequenceEqual(hello.Sticks.Select(s => s.Id));
                // Stores how far the server clock is from local UTC, then replaces all room data
                // with the hello's snapshot.
                _incSkew = hello.Now - DateTimeOffset.UtcNow;
                _incBurn = hello.Burn;
                _rmName = hello.Name;
                _rmAdmin = hello.Admin;
                _rmMe = hello.Me;
                _rmSticks.Clear();
                _rmSticks.AddRange(hello.Sticks);
                _rmPeople.Clear();
                // People are keyed by Uid, so a later entry with the same Uid overwrites an
                // earlier one.
                foreach (var p in hello.People) _rmPeople[p.Uid] = p;
                _rmLoading = false;
                _rmOffline = false;
                // The light path needs an existing stage, a finished load and the same stick ids
                // in the same order. Any other hello rebuilds the room.
                if (jumping) { FillRoomHead(); RefreshRoom(false); }
                else BuildRoom();
                break;
            }
            case RoomLit lit:
                AddStick(lit.Stick, lit.Person);
                break;
            case RoomRemoved removed:
                // A removal drops all of that person's sticks and their entry, and cancels a
                // pending kick prompt for them.
                _rmSticks.RemoveAll(s => s.Uid == removed.Uid);
                _rmPeople.Remove(removed.Uid);
                if (_rmKickAsk == removed.Uid) _rmKickAsk = null;
                BuildRoom();
                break;
            case RoomKicked:
                LeaveRoomWith(Strings.Incense_Kicked);
                break;
            case RoomGone:
                LeaveRoomWith(Strings.Incense_Gone);
                break;
        }
    }

    /// <summary>
    /// The person is always added or updated. The stick is inserted at the top only if its id is
    /// new, so a repeated lit event adds no second row. This refresh animates.
    /// </summary>
    private void AddStick(IncenseStick stick, IncensePerson withWho)
    {
        _rmPeople[withWho.Uid] = withWho;
        if (_rmSticks.All(s => s.Id != stick.Id))
        {
            _rmSticks.Insert(0, stick);
            AddWishRow(stick);
        }
        FillRoomHead();
        RefreshRoom(true);
        RefreshPeople();
    }

    /// <summary>被请走或这间房没了：回到房间列表，顶上留一条横幅。</summary>
    private void LeaveRoomWith(string title)
    {
        CloseRoomSocket();
        // The banner carries the current room name. The room is removed from the cached list by
        // matching the formatted form of the stored code, and the list reload is not awaited.
        _incBanner = (title, _rmName!);
        _incRooms?.RemoveAll(r => r.Code == IncenseCodes.Format(_rmCode!));
        _incScreen = IncenseScreen.List;
        _rmPane = IncensePane.Wishes;
        RenderIncense();
        LoadIncenseRoomsAsync();
    }

    /// <summary>
    /// Saves the draft from the live box first, so typed text survives the rebuild. The panel is
    /// then cleared and rebuilt from scratch.
    /// </summary>
    private void BuildRoom()
    {
        _rmDraft = _rmBox?.Text ?? _rmDraft;
        CloseOverlayParts();
        IncensePanel.Children.Clear();

        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(LyricRow) });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(PillTop) });
        root.RowDefinitions.Add(new RowDefinition());
        _rmHead = new Grid();
        root.Children.Add(_rmHead);
        var zones = new Grid();
        // The first column is 320 wide, matching the 320-wide stage placed in it.
        zones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
        zones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ZoneGap) });
        zones.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetRow(zones, 2);
        root.Children.Add(zones);
        var stage = new IncenseStage(320, 218, false);
        stage.SetEmptyText(Strings.Incense_CenserEmpty, Strings.Incense_CenserEmptySub);
        stage.SetDark(IslandDark());
        stage.StickPicked += HighlightWish;
        AutomationProperties.SetName(stage, _rmName!);
        _rmStage = stage;
        zones.Children.Add(BuildStageBox(stage));

        _rmColumn = new Grid();
        Grid.SetColumn(_rmColumn, 2);
        zones.Children.Add(_rmColumn);

        // The overlay spans all three rows, on top of both the head and the zones.
        _rmOverlay = new Grid { Margin = new Thickness(-4) };
        Grid.SetRowSpan(_rmOverlay, 3);
        root.Children.Add(_rmOverlay);

        IncensePanel.Children.Add(root);

        FillRoomHead();
        FillRoomColumn(false);
        RefreshRoom(false);
        FillRoomOverlay();
        PaintRoomSnap();
        // The stage animates only while _incShowing is true.
        stage.Running = _incShowing;
    }

    /// <summary>里间只该动在灭和第一次开烧上；节拍不进席位，不然每十秒整房的字就闪一下。</summary>
    private void RefreshRoom(bool animate)
    {
        var stage = _rmStage;
        if (stage == null) return;
        // The scene is worked out again on every call from the sticks, the current user, the
        // current time and the burn value.
        var scene = IncenseScene.Arrange(_rmSticks, _rmMe, IncNow, _incBurn);
        // Loading takes priority over offline for the status text.
        stage.SetState(_rmOffline, _rmLoading, _rmLoading ? Strings.Incense_Loading : _rmOffline ? Strings.Incense_Offline : null);
        stage.Show(scene, DescribeStick, Strings.Incense_You,
            scene.More > 0 ? IncFormat(Strings.Incense_MoreBurning, scene.More) : null,
            !_rmLoading && _rmSticks.Count == 0, animate);
        FillComposer(scene);
        // Updates the elapsed-time label of each stick that has a row. Sticks without a row are
        // skipped.
        foreach (var s in _rmSticks)
            if (_rmRows.TryGetValue(s.Id, out var row)) row.Time.Text = IncAgo(IncNow - s.LitAt);
    }

    /// <summary>人员栏开着、没有在问踢人、也没有人在里面打字时，才重画名单。</summary>
    private void RefreshPeople()
    {
        if (_rmPane == IncensePane.People && _rmKickAsk == null && _rmColumn?.IsKeyboardFocusWithin != true)
            FillRoomColumn(false);
    }

    /// <summary>
    /// The visible name prefers the person's own Name and falls back to IncPersonName. The
    /// minutes-left and accessibility texts always use IncPersonName.
    /// </summary>
    private StickLabel DescribeStick(IncenseScene.PlacedStick stick)
    {
        var name = IncPersonName(stick.Stick.Uid, true);
        _rmPeople.TryGetValue(stick.Stick.Uid, out var person);
        return new StickLabel(person?.Name ?? name, person?.Avatar, stick.Stick.Uid,
            name + "" + IncFormat(Strings.Incense_MinLeft, stick.MinutesLeft),
            IncFormat(Strings.Incense_StickAria, name, stick.MinutesLeft));
    }

    private void FillRoomHead()
    {
        var head = _rmHead;
        if (head == null) return;
        // The header is rebuilt in full on every call. Right-docked items are placed right to left
        // in the order they are added, and the title, added last, fills what is left.
        head.Children.Clear();

        var bar = new DockPanel();
        var back = IncIconButton("", Strings.Incense_Back, () => IncGo(IncenseScreen.List), LyricRow, 15);
        back.Margin = new Thickness(-6, 0, 6, 0);
        DockPanel.SetDock(back, Dock.Left);
        bar.Children.Add(back);

        var more = IncIconButton("", Strings.Incense_More, () =>
        {
            _rmMenu = !_rmMenu;
            FillRoomOverlay();
        }, LyricRow, 16);
        DockPanel.SetDock(more, Dock.Right);
        bar.Children.Add(more);

        var codeButton = IncButton(Strings.Incense_CodeButton,
            () => SetRoomPane(_rmPane == IncensePane.Code ? IncensePane.Wishes : IncensePane.Code), "", "", true, false);
        if (_rmPane == IncensePane.Code) codeButton.SetResourceReference(Control.BackgroundProperty, "");
        codeButton.Margin = new Thickness(6, 0, 6, 0);
        DockPanel.SetDock(codeButton, Dock.Right);
        bar.Children.Add(codeButton);

        // Shows a placeholder while loading, a zero label when nobody has lit, and otherwise the
        // people pill.
        if (_rmLoading)
        {
            var skeleton = IncFilled(6, null, "");
            skeleton.Width = 150;
            skeleton.Height = ZoneGap;
            DockPanel.SetDock(skeleton, Dock.Right);
            bar.Children.Add(skeleton);
        }
        else if (_rmPeople.Count == 0)
        {
            var zero = IncText(Strings.Incense_LitZero, ZoneGap, null, PrimaryText(), false);
            DockPanel.SetDock(zero, Dock.Right);
            bar.Children.Add(zero);
        }
        else
        {
            var faces = new StackPanel { Orientation = Orientation.Horizontal };
            var index = 0;
            // Shows up to three faces, most recent LastAt first. Each face after the first
            // overlaps the previous one by 6.
            foreach (var uid in _rmPeople.Values.OrderByDescending(p => p.LastAt).Take(3).Select(p => p.Uid))
            {
                var avatar = IncAvatar(uid, 20);
                avatar.VerticalAlignment = VerticalAlignment.Center;
                avatar.Margin = new Thickness(index++ == 0 ? 0 : -6, 0, 0, 0);
                faces.Children.Add(avatar);
            }
            var count = IncText(_rmPeople.Count == 1 ? Strings.Incense_Lit1 : IncFormat(Strings.Incense_LitN, _rmPeople.Count),
                12.5, FontWeights.SemiBold, "", false);
            count.Margin = new Thickness(8, 0, 0, 0);
            faces.Children.Add(count);

            var pill = new Button
            {
                Style = (Style)FindResource(""),
                Content = faces,
                Height = 28,
                Padding = new Thickness(4, 0, PillTop, 0),
            };
            if (_rmPane == IncensePane.People) pill.SetResourceReference(Control.BackgroundProperty, "");
            pill.Click += (_, _) => SetRoomPane(_rmPane == IncensePane.People ? IncensePane.Wishes : IncensePane.People);
            AutomationProperties.SetName(pill, count.Text);
            DockPanel.SetDock(pill, Dock.Right);
            bar.Children.Add(pill);
        }

        var title = new StackPanel { Orientation = Orientation.Horizontal };
        // Both ids start empty in OpenRoom. The length check stops two empty values from counting
        // as admin before the hello arrives.
        var isAdmin = _rmAdmin == _rmMe && _rmMe.Length > 0;
        var name = IncText(_rmName!, 14, FontWeights.Bold, "", true);
        // The name is narrowed from 310 to 240 to leave room for the admin tag.
        name.MaxWidth = isAdmin ? 240 : 310;
        title.Children.Add(name);
        if (isAdmin)
        {
            var tag = IncTag(Strings.Incense_Admin);
            tag.Margin = new Thickness(6, 0, 0, 0);
            title.Children.Add(tag);
        }
        bar.Children.Add(title);
        head.Children.Add(bar);
    }

    private void SetRoomPane(IncensePane pane)
    {
        // Switching pane closes the menu and any kick prompt. The column slides in only when the
        // new pane is not the wishes pane.
        _rmPeopleScroll = null;
        _rmPane = pane;
        _rmMenu = false;
        _rmKickAsk = null;
        FillRoomHead();
        FillRoomColumn(pane != IncensePane.Wishes);
        FillRoomOverlay();
        RefreshRoom(false);
    }

    private void FillRoomColumn(bool slide)
    {
        var column = _rmColumn;
        if (column == null) return;
        // The draft is read before the cached controls are cleared and set to null. The pane
        // builders are left to fill those fields again.
        var draft = _rmBox?.Text ?? _rmDraft;
        column.Children.Clear();
        _rmRows.Clear();
        _rmWishScroll = null;
        _rmWishList = null;
        _rmPill = null;
        _rmBox = null;
        _rmCount = null;
        _rmComposer = null;
        _rmWishEmpty = null;
        _rmDraft = draft;

        UIElement pane = _rmPane switch
        {
            IncensePane.People => BuildPeoplePane(),
            IncensePane.Code => BuildCodePane(),
            _ => BuildWishesPane(),
        };
        column.Children.Add(pane);
        // Only the people and code panes animate. With Motion off there is no slide, only a
        // shorter 150 ms fade.
        if (slide && _rmPane != IncensePane.Wishes && pane is FrameworkElement element)
        {
            if (Motion.Enabled)
            {
                var shift = new TranslateTransform(ZoneGap, 0);
                element.RenderTransform = shift;
                shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(ZoneGap, 0, TimeSpan.FromMilliseconds(260))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                });
            }
            element.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(Motion.Enabled ? 260 : 150)));
        }
    }
}
