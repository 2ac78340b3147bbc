/*
 * Builds the incense-room parts of the island window: member rows with an inline kick
 * confirmation, the room code pane, and the snapshot stage with its flash, button and result pill.
 * It also handles kicking, leaving or deleting a room, and Escape. Rows and overlays are rebuilt
 * rather than edited in place: handlers set room fields such as _rmKickAsk, _rmMenu or
 * _rmConfirmDelete, then call FillRoomColumn or FillRoomOverlay to redraw. Snapshot state lives in
 * _rmShot. SnapRoom sets it, EndRoomShot clears it (from the timer or from SaveRoomShot), and
 * PaintRoomSnap repaints the button and pill from it. PaintRoomSnap does nothing until
 * BuildStageBox has created the controls it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Threading;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Incense;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>
    /// Builds one member card. Its first row has three columns: avatar, name plus status line, and
    /// an optional kick button. A kick question is added below the row when _rmKickAsk equals this
    /// member's uid.
    /// </summary>
    private FrameworkElement BuildPersonRow(IncensePerson person)
    {
        var name = IncPersonName(person.Uid);
        var shortName = IncPersonName(person.Uid, nickname: false);
        // Null when none of this member's sticks in _rmSticks is burning now. The status line then
        // shows the stick count and how long ago they last lit, instead of the minutes left.
        var burning = _rmSticks.FirstOrDefault(s => s.Uid == person.Uid
            && IncenseScene.IsBurning(s, IncNow, _incBurn));
        // The singular string is used only for exactly one stick. A count of 0 or 2 or more goes
        // through the formatted plural.
        var sticks = person.Sticks == 1
            ? Strings.Incense_Sticks1
            : IncFormat(Strings.Incense_SticksN, person.Sticks);
        var detail = burning == null
            ? IncFormat(Strings.Incense_LastAgo, sticks, IncAgo(IncNow - person.LastAt))
            : IncFormat(Strings.Incense_BurningLeft,
                IncenseScene.MinutesLeft(burning.LitAt, IncNow, _incBurn));

        var row = new Grid { Height = 44, Margin = new Thickness(6, 0, 4, 0) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var avatar = IncAvatar(person.Uid, 26);
        avatar.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(avatar);

        var title = new StackPanel { Orientation = Orientation.Horizontal };
        var nameText = IncText(name, 12.5, FontWeights.SemiBold,
            Theme.Brush(WindowResources.TextPrimary), trim: true);
        // The admin's name gets a narrower cap so the admin tag still fits beside it on the same
        // line.
        nameText.MaxWidth = person.Uid == _rmAdmin ? 150 : 220;
        title.Children.Add(nameText);
        if (person.Uid == _rmAdmin)
        {
            var tag = IncTag(Strings.Incense_Admin);
            tag.Margin = new Thickness(6, 0, 0, 0);
            title.Children.Add(tag);
        }

        var subline = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 1, 0, 0),
        };
        if (burning != null)
        {
            subline.Children.Add(IncenseStage.Ember(new Thickness(0, 0, 6, 0)));
        }

        subline.Children.Add(IncText(detail, 11.5, fill: Theme.Brush(WindowResources.TextSecondary),
            trim: true));

        var body = new StackPanel { Margin = new Thickness(9, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        body.Children.Add(title);
        body.Children.Add(subline);
        Grid.SetColumn(body, 1);
        row.Children.Add(body);

        // The kick button appears only when the current user is the room admin, and never on the
        // admin's own row.
        if (_rmAdmin == _rmMe && person.Uid != _rmMe)
        {
            // Clicking does not kick anyone yet. It records the uid in _rmKickAsk and redraws the
            // column, so this row's rebuild shows the confirmation. Because this is a single
            // field, only one member can be asked about at a time.
            var kick = IncIconButton(Icons.Remove, Strings.Incense_Kick + "  " + shortName,
                () => { _rmKickAsk = person.Uid; FillRoomColumn(slide: false); },
                size: 28, iconSize: 14);
            Grid.SetColumn(kick, 2);
            row.Children.Add(kick);
        }

        var page = new StackPanel();
        page.Children.Add(row);
        var asking = _rmKickAsk == person.Uid;
        if (asking)
        {
            // The question uses only the text before the first space, so "Ana Silva" becomes
            // "Ana". A name without spaces is used whole.
            var first = shortName.Split(' ')[0];
            // The left margin of 41 equals the row margin 6 plus the avatar 26 plus the body
            // margin 9. This lines the question up under the member's name.
            var ask = new StackPanel
            {
                Margin = new Thickness(41, 0, PillTop, PillTop),
            };
            ask.Children.Add(IncText(IncFormat(Strings.Incense_KickQuestion, first),
                12, FontWeights.Bold, Theme.Brush(WindowResources.TextPrimary)));
            var explain = IncText(Strings.Incense_KickBody, 12, fill: Theme.Brush(WindowResources.TextSecondary));
            explain.TextWrapping = TextWrapping.Wrap;
            explain.Margin = new Thickness(0, 4, 0, 0);
            ask.Children.Add(explain);
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 6, 0, 0),
            };
            actions.Children.Add(IncButton(Strings.Incense_Cancel, () =>
            {
                _rmKickAsk = null; FillRoomColumn(slide: false);
            }, Theme.Brush(WindowResources.TextSecondary), small: true));
            // The task is discarded, so nothing waits for the kick here. KickAsync catches the
            // share and friends errors itself.
            var confirm = IncDanger(Strings.Incense_Kick, () => _ = KickAsync(person.Uid), small: true);
            confirm.Margin = new Thickness(6, 0, 0, 0);
            actions.Children.Add(confirm);
            ask.Children.Add(actions);
            page.Children.Add(ask);
        }

        var card = new Border
        {
            CornerRadius = new CornerRadius(12),
            Child = page,
            Focusable = true,
            Background = Brushes.Transparent,
        };
        // The card can take keyboard focus, but its focus visual style is replaced by the null
        // resource.
        card.SetResourceReference(FocusVisualStyleProperty, WindowResources.NullResource);
        if (asking)
        {
            card.SetResourceReference(Border.BackgroundProperty, WindowResources.MenuItemHoverBackground);
        }

        // Screen readers hear the name, the admin label when it applies, and the status detail,
        // joined with full-width commas.
        AutomationProperties.SetName(card,
            name + (person.Uid == _rmAdmin ? "，" + Strings.Incense_Admin : "") + "，" + detail);
        return card;
    }

    /// <summary>危险操作按钮：白字配危险底色。</summary>
    private Button IncDanger(string text, Action click, bool small = false)
    {
        // Starts from a normal small button and reskins it. The cast below relies on IncButton's
        // content being a StackPanel; any other content type would throw an InvalidCastException.
        var b = IncButton(text, click, Theme.Brush(WindowResources.TextSecondary), small: small);
        b.SetResourceReference(Control.BackgroundProperty, WindowResources.DangerSkinBrush);
        // Black with alpha 36 of 255 gives a faint dark edge on the danger background.
        b.BorderBrush = new SolidColorBrush(Color.FromArgb(36, 0, 0, 0));
        foreach (var label in ((StackPanel)b.Content!).Children.OfType<TextBlock>())
        {
            label.Foreground = Brushes.White;
        }

        return b;
    }

    /// <summary>把成员移出房间。</summary>
    private async Task KickAsync(string uid)
    {
        // Without a share service, or in demo mode, the call returns at once and changes nothing.
        if (_share == null || _incDemo)
        {
            return;
        }

        try
        {
            // Share and friends exceptions are swallowed with no message. Any other exception
            // faults the returned task.
            await _share.KickFromIncenseRoomAsync(_rmCode!, uid, CancellationToken.None);
        }
        catch (Exception ex) when (ex is ShareException or FriendsException)
        {
        }
    }

    /// <summary>
    /// Shows the formatted room code in a large box, then a link box, then a note whose wording
    /// differs for the admin. The frame's back action returns to the Wishes pane.
    /// </summary>
    private Grid BuildCodePane()
    {
        var code = IncenseCodes.Format(_rmCode!);
        var body = new StackPanel { Margin = new Thickness(12, 2, 12, 12) };
        body.Children.Add(IncCodeBox(code, 20, WindowResources.SwitchThumbBrush));
        var link = IncLinkBox(code, WindowResources.SwitchThumbBrush, ZoneGap);
        link.Margin = new Thickness(0, 8, 0, 8);
        body.Children.Add(link);
        var note = IncText(
            _rmAdmin == _rmMe ? Strings.Incense_CodeNoteAdmin : Strings.Incense_CodeNote,
            11.5, fill: Theme.Brush(WindowResources.TextSecondary));
        note.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(note);

        return BuildPanelFrame(Strings.Incense_CodeTitle, null, () =>
            SetRoomPane(IncensePane.Wishes), body);
    }

    /// <summary>退出或结束房间。</summary>
    private async Task FinishRoomAsync(bool delete)
    {
        // Same guard as KickAsync: no share service or demo mode means nothing happens.
        if (_share == null || _incDemo)
        {
            return;
        }

        // The code is read once, before any await, so both the server call and the later list
        // cleanup use the same value.
        var code = _rmCode!;
        try
        {
            // The live room socket is closed before the request. On failure, the catch block
            // reopens it with ConnectRoom.
            CloseRoomSocket();
            if (delete)
            {
                await _share.DeleteIncenseRoomAsync(code, CancellationToken.None);
            }
            else
            {
                await _share.LeaveIncenseRoomAsync(code, CancellationToken.None);
            }

            _rmConfirmDelete = null;
            // Cached rooms are matched by formatted code, so a room stored in formatted form is
            // dropped. A null list is skipped.
            _incRooms?.RemoveAll(r => r.Code == IncenseCodes.Format(code));
            IncGo(IncenseScreen.List);
        }
        catch (Exception ex) when (ex is ShareException or FriendsException)
        {
            // On failure the user stays in the room: the delete confirmation is cleared, the
            // overlay is redrawn and the socket reconnects.
            _rmConfirmDelete = null;
            FillRoomOverlay();
            ConnectRoom();
        }
    }

    /// <summary>返回键逐层后退；返回 false 让窗口真的收回去。</summary>
    private bool IncenseEscape()
    {
        // Escape is handled here only while the incense panel is visible and showing the Room
        // screen.
        if (IncensePanel.Visibility != Visibility.Visible || _incScreen != IncenseScreen.Room)
        {
            return false;
        }

        // Each press peels off one layer, in this order: menu, delete confirmation, kick question,
        // then any pane other than Wishes. Returning true means the press was consumed.
        if (_rmMenu)
        {
            _rmMenu = false;
            FillRoomOverlay();
        }
        else if (_rmConfirmDelete != null)
        {
            _rmConfirmDelete = null;
            FillRoomOverlay();
        }
        else if (_rmKickAsk != null)
        {
            _rmKickAsk = null;
            FillRoomColumn(slide: false);
        }
        else if (_rmPane != IncensePane.Wishes)
        {
            SetRoomPane(IncensePane.Wishes);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stacks four layers in a 320-wide grid: the stage, a white flash overlay that starts
    /// invisible and ignores the mouse, the snap button at top right, and the result pill at bottom
    /// centre. Each call replaces the controls stored in the fields.
    /// </summary>
    private Grid BuildStageBox(IncenseStage stage)
    {
        var box = new Grid { Width = 320 };
        box.Children.Add(stage);
        _rmSnapFlash = new Border
        {
            CornerRadius = new CornerRadius(20),
            Background = Brushes.White,
            Opacity = 0,
            IsHitTestVisible = false,
        };
        box.Children.Add(_rmSnapFlash);
        _rmSnapIcon = new Path { Width = 15, Height = 15, Stretch = Stretch.Uniform,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round };
        _rmSnapButton = new Button
        {
            Style = (Style)FindResource(WindowResources.IslandIconButtonStyle),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 8, 8, 0),
            Content = _rmSnapIcon,
            ToolTip = Strings.Incense_Snap,
        };
        _rmSnapButton.Click += (_, _) => SnapRoom();
        // The button's background depends on IsMouseOver, so it is repainted on both enter and
        // leave.
        _rmSnapButton.MouseEnter += (_, _) => PaintRoomSnap();
        _rmSnapButton.MouseLeave += (_, _) => PaintRoomSnap();
        box.Children.Add(_rmSnapButton);
        _rmSnapPill = new Border
        {
            Height = 28,
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(PillTop, 0, 6, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, NowFriendsExtraHeight),
            Visibility = Visibility.Collapsed,
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 14, ShadowDepth = 4, Direction = 270,
                Opacity = 0.22, Color = Colors.Black,
            },
        };
        _rmSnapPill.SetResourceReference(Border.BackgroundProperty, WindowResources.SwitchThumbBrush);
        box.Children.Add(_rmSnapPill);

        return box;
    }

    private void PaintRoomSnap()
    {
        // This is a no-op until BuildStageBox has created all three controls.
        if (_rmSnapButton == null || _rmSnapIcon == null || _rmSnapPill == null)
        {
            return;
        }

        // "Done" requires a shot that also reached the clipboard. After a failed copy, the button
        // keeps the snap icon while the pill reports the failure.
        var done = _rmShot is { Copied: true };
        var dark = IslandDark();
        _rmSnapButton.IsEnabled = !_rmLoading;
        _rmSnapButton.Opacity = _rmLoading ? 0.4 : 1;
        // Background priority: the done colour first, then the dark-theme hover or normal colour,
        // then the light-theme hover or normal colour.
        _rmSnapButton.Background = done ? SnapDone
            : dark ? (_rmSnapButton.IsMouseOver ? ShotNightHover : ShotNight)
            : _rmSnapButton.IsMouseOver ? SnapDayHover : SnapDay;
        _rmSnapIcon.Stroke = done || dark ? SnapWhite : SnapInk;
        _rmSnapIcon.Data = (Geometry)FindResource(done ? Icons.Check : Icons.Snap);
        _rmSnapIcon.StrokeThickness = done ? 3 : 2.1;
        _rmSnapIcon.Width = _rmSnapIcon.Height = done ? 14 : 15;
        AutomationProperties.SetName(_rmSnapButton,
            done ? Strings.Incense_SnapCopied : Strings.Incense_Snap);

        // The pill shows whenever a shot exists, whether or not the copy worked. Its contents are
        // rebuilt on every paint.
        _rmSnapPill.Visibility = _rmShot == null ? Visibility.Collapsed : Visibility.Visible;
        if (_rmShot is not { } shot)
        {
            _rmSnapPill.Child = null;
            return;
        }

        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        if (shot.Copied)
        {
            var check = IncIcon(Icons.Check, 13, 3, Theme.Brush(WindowResources.ActionDoneBrush));
            check.Margin = new Thickness(0, 0, 6, 0);
            panel.Children.Add(check);
        }

        panel.Children.Add(IncText(
            shot.Copied ? Strings.Incense_SnapCopied : Strings.Snap_CopyFailed,
            12, FontWeights.SemiBold, Theme.Brush(WindowResources.TextPrimary)));
        var separator = IncText(Strings.Snap_Sep, 12, fill: Theme.Brush(WindowResources.TextSecondary));
        separator.Margin = new Thickness(6, 0, 6, 0);
        panel.Children.Add(separator);
        var save = IncButton(Strings.Snap_Save, SaveRoomShot,
            Theme.Brush(WindowResources.TextSecondary), small: true);
        save.Height = 22;
        save.Padding = new Thickness(8, 0, 8, 0);
        save.SetResourceReference(Control.BackgroundProperty, WindowResources.MenuItemHoverBackground);
        panel.Children.Add(save);
        _rmSnapPill.Child = panel;
    }

    private void SnapRoom()
    {
        // Snapping is refused while the room is loading or before a stage exists.
        if (_rmLoading || _rmStage == null)
        {
            return;
        }

        // The picture is placed on the clipboard in two forms: a bitmap flattened onto white via
        // SetImage, and the raw PNG bytes under the "PNG" format name.
        var picture = DrawRoomPicture();
        var png = GardenPicture.Png(picture);
        var copied = true;
        var data = new DataObject();
        data.SetImage(GardenPicture.OnWhite(picture));
        data.SetData("PNG", new System.IO.MemoryStream(png));
        copied = Clipboard.ClipboardRetry.TrySet(data);
        // The PNG bytes and a file name built from the room name and the current local time are
        // kept, so SaveRoomShot can write the picture later.
        _rmShot = (png, IncenseScene.PictureFileName(_rmName, DateTime.Now), copied);
        // The flash jumps to opacity 0.9 at once and drops to 0 after 120 ms. It is skipped when
        // motion is disabled.
        if (Motion.Enabled && _rmSnapFlash != null)
        {
            var flash = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames =
                {
                    new DiscreteDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                    new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(120))),
                },
            };
            _rmSnapFlash.BeginAnimation(OpacityProperty, flash);
        }

        // The pill timer is created on first use, then stopped and started. A second snap within
        // SnapshotPillFor therefore restarts the full countdown instead of the earlier one ending
        // the new pill early.
        PaintRoomSnap();
        (_rmShotTimer ??= new DispatcherTimer(SnapshotPillFor,
            DispatcherPriority.Normal, (_, _) => EndRoomShot(), Dispatcher)).Stop();
        _rmShotTimer.Start();
    }

    private void EndRoomShot()
    {
        // The timer is stopped because a DispatcherTimer keeps firing every interval until
        // stopped.
        _rmShotTimer?.Stop();
        _rmShot = null;
        PaintRoomSnap();
    }

    private void SaveRoomShot()
    {
        // Nothing happens when no shot is pending, for example after the timer has already cleared
        // it.
        if (_rmShot is not { } shot)
        {
            return;
        }

        // The shot was captured in a local first, because EndRoomShot clears _rmShot and hides the
        // pill before the picture is saved.
        EndRoomShot();
        SavePicture(shot.Png, shot.FileName, Strings.Incense_SnapSaveTitle);
    }
}
