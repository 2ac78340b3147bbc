/*
 * Builds the two incense-room creation screens and runs the room creation itself.
 * BuildCreateScreen reads _incCreateName, _incBusy and _incError to draw a name field, suggested
 * names, an optional error line and the Cancel and Create buttons. Both the Create button and a
 * callback passed to the field call CreateRoomAsync. That method marks the window busy and
 * redraws, then asks the share service for a new room. On success it stores the code and name in
 * _incCreated and switches _incScreen to the created screen before redrawing again.
 * BuildCreatedScreen reads _incCreated to show the room code, a link box and an enter button that
 * calls OpenRoom.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>灵堂·新起房间。</summary>
internal sealed partial class IslandWindow
{
    /// <summary>「新起房间」—— 房名输入 + 推荐名 + 取消 / 创建房间。</summary>
    UIElement BuildCreateScreen()
    {
        var body = new StackPanel();
        body.Children.Add(BuildFormHead(Strings.Incense_CreateTitle));

        // The counter counts untrimmed characters. A name of two spaces shows 2, while Create
        // stays disabled because its trimmed length is 0.
        var counter = IncText(_incCreateName.Length + Strings.Incense_UnitNameCount,
                              11, FontWeights.SemiBold, Ink.TextSecondary);
        // Declared before the field so the field's text handler can reach the Create button, which
        // is built further down. Until then the handler's null check skips the enable update.
        Button? go = null;
        var (fieldBox, input) = IncField(Strings.Incense_NamePlaceholder, 40, 38, text =>
        {
            _incCreateName = text;
            counter.Text = text.Length + Strings.Incense_UnitNameCount;
            // Enabled only for a non-blank name while no creation is in flight, the same rule that
            // sets the button's first state below.
            if (go is not null) go.IsEnabled = text.Trim().Length > 0 && !_incBusy;
        }, () => CreateRoomAsync(), _incCreateName, counter);
        input.IsEnabled = !_incBusy;
        fieldBox.Margin = new Thickness(0, PillTop, 0, 0);
        body.Children.Add(fieldBox);

        var suggest = new WrapPanel { Margin = new Thickness(0, PillTop, 0, 0) };
        var likely = IncText(Strings.Incense_Ideas, 11.5, FontWeights.SemiBold, Ink.TextSecondary);
        likely.Margin = new Thickness(0, 0, 6, 0);
        suggest.Children.Add(likely);
        // 推荐名点一下即填入（仍可改）。
        foreach (var idea in new[] { Strings.Incense_Idea1, Strings.Incense_Idea2, Strings.Incense_Idea3 })
        {
            // Each foreach iteration has its own idea variable, so every chip fills in its own
            // suggestion. It writes into the input box, so the name stays editable before
            // creating.
            var chip = IncButton(idea, () => input.Text = idea, Ink.Container, null, enabled: true, padded: false);
            chip.Height = 24;
            chip.Padding = new Thickness(9, 0, 9, 0);
            chip.Margin = new Thickness(0, 0, 6, 4);
            suggest.Children.Add(chip);
        }
        body.Children.Add(suggest);

        var note = IncText(Strings.Incense_CreateNote, 11.5, null, Ink.TextSecondary);
        note.TextWrapping = TextWrapping.Wrap;
        note.Margin = new Thickness(0, 6, 0, 0);
        body.Children.Add(note);

        if (_incError is { } error)
        {
            var line = IncMessage(error, "", alert: true);
            line.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(line);
        }

        var submit = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
                                      Margin = new Thickness(0, PillTop, 0, 0) };
        submit.Children.Add(IncButton(Strings.Incense_Cancel,
            () => IncGo(IncenseScreen.List), Ink.Container, null, enabled: true, padded: false));
        // Built disabled, then given its real state two lines down. While busy, the label switches
        // to the in-progress text.
        go = IncButton(_incBusy ? Strings.Incense_Creating : Strings.Incense_CreateButton,
            () => CreateRoomAsync(), IslandVisual.Brass, null, enabled: false, padded: false);
        go.Margin = new Thickness(8, 0, 0, 0);
        go.IsEnabled = _incCreateName.Trim().Length > 0 && !_incBusy;
        submit.Children.Add(go);
        body.Children.Add(submit);
        return body;
    }

    /// <summary>带后退箭头 + 放大大标题的表单头（创建 / 入房同款）。</summary>
    Grid BuildFormHead(string title)
    {
        var head = new Grid { MinHeight = LyricRow, ColumnDefinitions =
        {
            new ColumnDefinition { Width = GridLength.Auto },
            new ColumnDefinition(),
        }};
        var back = IncIconButton(Glyphs.ChevronLeft, Strings.Incense_Back,
                                 () => IncGo(IncenseScreen.List), LyricRow, 15);
        back.Margin = new Thickness(-6, 0, 6, 0);
        head.Children.Add(back);
        var t = IncText(title, 14, FontWeights.Bold, Ink.TextPrimary, trim: true);
        Grid.SetColumn(t, 1);
        head.Children.Add(t);
        return head;
    }

    /// <summary>创建确认页：绿钩 + 房名 + 房间码 + 链接框 + 进入房间。</summary>
    UIElement BuildCreatedScreen()
    {
        // Falls back to a default tuple when no result is stored, so the screen can still be
        // built.
        var (code, name, _) = _incCreated ?? ("", "", true);
        var body = new StackPanel();
        var ready = new Border { Width = 22, Height = 22, CornerRadius = new CornerRadius(11),
                                 Margin = new Thickness(0, 0, 8, 0) };
        ready.Child = IncIcon(Glyphs.Correct, 14, 3, IslandVisual.OnTrueWhite);
        ready.SetResourceReference(Border.BackgroundProperty, TrueColor.PaleGreen);
        ((Path)ready.Child).Stroke = Brushes.White;
        var readyRow = new DockPanel { MinHeight = LyricRow };
        DockPanel.SetDock(ready, Dock.Left);
        readyRow.Children.Add(ready);
        readyRow.Children.Add(IncText(IncFormat(Strings.Incense_Ready, name),
                                      14, FontWeights.Bold, Ink.TextPrimary, trim: true));
        body.Children.Add(readyRow);

        var readyHint = IncText(Strings.Incense_ReadySub, 11.5, null, Ink.TextSecondary);
        readyHint.TextWrapping = TextWrapping.Wrap;
        readyHint.Margin = new Thickness(0, 6, 0, PillTop);
        body.Children.Add(readyHint);

        body.Children.Add(IncCodeBox(code, 24, Ink.Tray));
        var link = IncLinkBox(code, Ink.Tray, 12.5);
        link.Margin = new Thickness(0, PillTop, 0, PillTop);
        body.Children.Add(link);

        var enter = IncButton(Strings.Incense_OpenRoom,
            () => OpenRoom(code, name), IslandVisual.Brass, Glyphs.ChevronRight, enabled: true, padded: true);
        enter.HorizontalAlignment = HorizontalAlignment.Right;
        body.Children.Add(enter);
        return body;
    }

    /// <summary>真起房：创建 → 取房间码 → 转到创建确认页。ShareException 走自己的文案。</summary>
    async Task CreateRoomAsync()
    {
        var name = _incCreateName.Trim();
        // Blank names, a request already running, a missing share service and demo mode all return
        // without touching any state.
        if (name.Length == 0 || _incBusy || _share is null || _incDemo) return;
        _incBusy = true;
        _incError = null;
        // Redraws before the await so the form shows the busy label and the locked field during
        // the request.
        RenderIncense();
        try
        {
            var (roomCode, roomName) = await _share.CreateIncenseRoomAsync(name, CancellationToken.None);
            _incCreated = (roomCode, roomName, true);
            _incScreen = IncenseScreen.Created;
        }
        catch (Exception ex) when (ex is ShareException or Core.Share.FriendsException)
        {
            // Only these two exception types become a message. The first item from IncFailure is
            // the error text that BuildCreateScreen shows.
            _incError = IncFailure(ex).Item1;
        }
        // Busy is cleared on both paths. The redraw shows either the created screen or the form
        // with its error.
        _incBusy = false;
        RenderIncense();
    }
}
