/*
 * Fetches the incense room list from the share service and draws it as a header, an optional
 * notice banner and one clickable row per room. LoadIncenseRoomsAsync stores the rows, the server
 * clock offset and the burn value in window fields. On failure it keeps the previous rows and
 * raises _incListFailed, and it drops any result that arrives after _incEpoch has changed.
 * BuildRoomList reads those fields, shows the banner when _incBanner is set or the fetch failed,
 * and passes each room to BuildRoomRow. Each row uses the room's counts and the user's own lit
 * time to decide what it shows, and opens the room on click.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MeldeRio.Windows.App.Incense;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// 灵堂·房间列表：拉取列表（失败时沿用上一份并亮出告示条），逐行绘制房间。
/// </summary>
internal sealed partial class IslandWindow
{
    // ===== 网络动词 =====
    async Task LoadIncenseRoomsAsync()
    {
        if (_incDemo || _share is null) return;
        // The snapshot is taken before the await. Both the success path and the failure path
        // compare against it, so a late response changes neither the list nor the failure flag.
        var epoch = _incEpoch;
        try
        {
            var list = await _share.ListIncenseRoomsAsync(CancellationToken.None);
            if (epoch != _incEpoch) return;                  // Back / 换屏之后静默丢弃
            _incListAt = DateTimeOffset.UtcNow;
            _incRooms = [.. list.Rooms];
            // Server time minus local time. If the server reports a time 5 seconds ahead of the
            // local clock, the skew is +5 seconds.
            _incSkew = list.Now - DateTimeOffset.UtcNow;
            _incBurn = list.Burn;
            _incListFailed = false;
        }
        catch (Exception ex) when (ex is ShareException or Core.Share.FriendsException)
        {
            // 沿用上一份列表（或无）+ 顶部告示条——陈旧列表绝不假装是干净列表。
            if (epoch != _incEpoch) return;
            _incListFailed = true;
            // An empty list is created only when none was loaded before, so earlier rows stay on
            // screen under the banner.
            _incRooms ??= [];
        }
        // Redraws only while the list screen is showing, so a late load does not repaint another
        // screen.
        if (_incScreen == IncenseScreen.List) RenderIncense();
    }

    UIElement BuildRoomList()
    {
        var rooms = _incRooms ?? [];
        var root = new DockPanel();

        // 标题行：「灵堂」标题 + 房间数 + 主操作（创建 / 进入）。
        var bar = new DockPanel { Height = LyricRow, Margin = new Thickness(4, 0, 0, 8) };

        var create = IncButton(Strings.Incense_Create,
            () => IncGo(IncenseScreen.Create), IslandVisual.Brass, Ink.TextTertiary, enabled: true, padded: false);
        create.Margin = new Thickness(8, 0, 0, 0);
        // Both buttons dock right. Create is added first, so it takes the far right edge and join
        // sits to its left. The titles, added last, fill the remaining space.
        DockPanel.SetDock(create, Dock.Right);
        var join = IncButton(Strings.Incense_Join,
            () => IncGo(IncenseScreen.Join), Ink.Container, Ink.OnContainer, enabled: true, padded: false);
        DockPanel.SetDock(join, Dock.Right);
        bar.Children.Add(create);
        bar.Children.Add(join);

        var titles = new StackPanel { Orientation = Orientation.Horizontal };
        titles.Children.Add(IncText(Strings.Incense_Rooms, 14, FontWeights.Bold, Ink.TextPrimary));
        var count = IncText(rooms.Count.ToString(CultureInfo.CurrentCulture),
                            14, FontWeights.SemiBold, Ink.TextSecondary);
        count.Margin = new Thickness(8, 0, 0, 0);
        titles.Children.Add(count);
        bar.Children.Add(titles);

        DockPanel.SetDock(bar, Dock.Top);
        root.Children.Add(bar);

        if (_incBanner is not null || _incListFailed)
        {
            // An explicit banner takes precedence. Otherwise the failure flag shows the default
            // offline title and subtitle.
            var (title, sub) = _incBanner ?? (Strings.Incense_ErrOff, Strings.Incense_ErrOffSub);
            var body = new DockPanel();
            var close = IncIconButton(Glyphs.Cancel, Strings.Incense_Close, () =>
            {
                // Clears both sources, or the banner would come back on the next redraw.
                _incBanner = null;
                _incListFailed = false;
                RenderIncense();
            }, LyricRow, 13);
            DockPanel.SetDock(close, Dock.Right);
            body.Children.Add(close);
            var warn = IncIcon(Glyphs.Warning, 15, 2.2, Ink.TextSecondary);
            warn.Margin = new Thickness(0, 0, PillTop, 0);
            DockPanel.SetDock(warn, Dock.Left);
            body.Children.Add(warn);
            var text = new TextBlock { FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center,
                                       TextTrimming = TextTrimming.CharacterEllipsis };
            text.SetResourceReference(TextBlock.ForegroundProperty, Ink.TextPrimary);
            text.Inlines.Add(new Run(title) { FontWeight = FontWeights.Bold });
            var subRun = new Run(Ink.Sep + sub);
            subRun.SetResourceReference(TextElement.ForegroundProperty, Ink.TextSecondary);
            text.Inlines.Add(subRun);
            body.Children.Add(text);

            var banner = IncFilled(ZoneGap, body, Ink.Tray);
            banner.MinHeight = 38;
            banner.Padding = new Thickness(ZoneGap, 0, 4, 0);
            banner.Margin = new Thickness(0, 0, 0, 8);
            DockPanel.SetDock(banner, Dock.Top);
            root.Children.Add(banner);
        }

        var stack = new StackPanel();
        foreach (var room in rooms)
            stack.Children.Add(BuildRoomRow(room));
        // As the last child of the dock panel, the scroll area fills the height left under the
        // header and the banner.
        root.Children.Add(IncScroll(stack, IncScrollStyle));
        return root;
    }

    /// 一间房一行：38px 盒 + 房名 + 管理员标签 + 「N 人 · 烧着烟香：N 支」
    /// 副标题，点击进入这间房。
    Button BuildRoomRow(IncenseRoomRow room)
    {
        // A count of one picks the singular text and any other count the formatted one. Zero
        // burning sticks picks the nothing-burning text instead of a count.
        var subtitle = (room.People == 1 ? Strings.Incense_People1 : IncFormat(Strings.Incense_PeopleN, room.People))
            + Ink.Sep
            + (room.Burning > 0 ? IncFormat(Strings.Incense_BurningN, room.Burning) : Strings.Incense_NothingBurning);

        var box = new Grid { Width = 38, Height = 38 };
        var floor = IncFilled(ZoneGap, null, Ink.Tray);
        box.Children.Add(floor);
        var glyph = IncIcon(Glyphs.Incense, 22, 1.9, Ink.TextSecondary);
        glyph.HorizontalAlignment = HorizontalAlignment.Center;
        if (room.Burning > 0)
        {
            glyph.Stroke = new SolidColorBrush(Color.FromRgb(195, 140, 54));
            var ember = IncenseStage.Ember(new Thickness(0, 9, 0, 0));
            ember.HorizontalAlignment = HorizontalAlignment.Center;
            ember.VerticalAlignment = VerticalAlignment.Top;
            // The ember is added before the glyph, so the glyph draws on top of it in the grid.
            box.Children.Add(ember);
        }
        box.Children.Add(glyph);

        var inner = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition(),
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
            },
        };
        inner.Children.Add(box);
        // Wraps only the user's lit time in a temporary stick so IsBurning can judge it against
        // the current time and the burn setting. The result is false when the user has lit nothing
        // in this room.
        var mine = room.MineLitAt is { } lit
            && IncenseScene.IsBurning(new IncenseStick(0, "", lit, null), IncNow, _incBurn);
        var texts = new StackPanel { Orientation = Orientation.Horizontal };
        var nameBlock = IncText(room.Name, 13, FontWeights.Bold, Ink.TextPrimary, trim: true);
        // Leaves space for the tag and the pill. An admin room where the user's stick is burning
        // gets 520 − 76 − 150 = 294, and a plain room gets 520.
        nameBlock.MaxWidth = 520 - (room.Admin ? 76 : 0) - (mine ? 150 : 0);
        texts.Children.Add(nameBlock);
        if (room.Admin)
        {
            var tag = IncTag(Strings.Incense_Admin);
            tag.Margin = new Thickness(6, 0, 0, 0);
            texts.Children.Add(tag);
        }
        var textsBox = new StackPanel { Margin = new Thickness(ZoneGap, 0, ZoneGap, 0),
                                        VerticalAlignment = VerticalAlignment.Center };
        textsBox.Children.Add(texts);
        var sub = IncText(subtitle, ZoneGap, null, Ink.TextSecondary, trim: true);
        sub.Margin = new Thickness(0, 2, 0, 0);
        textsBox.Children.Add(sub);
        Grid.SetColumn(textsBox, 1);
        inner.Children.Add(textsBox);

        // 我为这间房烧着香 → 标题后一个常驻胶囊（余烬 + 还剩 N 分）。
        if (room.MineLitAt is { } myLit && IncenseScene.IsBurning(new IncenseStick(0, "", myLit, null), IncNow, _incBurn))
        {
            // Placed in column 2, between the texts and the arrow. Its minutes come from the same
            // lit time and burn setting as the check above.
            var pill = new StackPanel { Orientation = Orientation.Horizontal };
            pill.Children.Add(IncenseStage.Ember(new Thickness(0, 0, 6, 0)));
            pill.Children.Add(IncText(IncFormat(Strings.Incense_Yours, IncenseScene.MinutesLeft(myLit, IncNow, _incBurn)),
                                      11.5, FontWeights.SemiBold, Ink.TextPrimary));
            var chip = IncFilled(11, pill, Ink.Tray);
            chip.Height = 22;
            chip.Padding = new Thickness(9, 0, 9, 0);
            chip.Margin = new Thickness(0, 0, 8, 0);
            chip.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(chip, 2);
            inner.Children.Add(chip);
        }

        var arrow = IncIcon(Glyphs.ChevronRight, 14, 2.2, Ink.TextSecondary);
        Grid.SetColumn(arrow, 3);
        inner.Children.Add(arrow);

        var button = new Button
        {
            Style = (Style)FindResource("IslandRowHoverBtn"),
            Content = inner,
            Height = 50,
            Padding = new Thickness(6, 0, PillTop, 0),   // 整行内缩 6pt
            Margin = new Thickness(0, 0, 0, 2),
        };
        // Screen readers get the name, the subtitle and, for admin rooms, the admin label as one
        // string.
        AutomationProperties.SetName(button, room.Name + Strings.Desk_NamePause + subtitle
            + (room.Admin ? Strings.Desk_NamePause + Strings.Incense_Admin : ""));
        // The click handler captures only this row's code and name.
        var code = room.Code;
        var name = room.Name;
        button.Click += (_, _) => OpenRoom(code, name);
        return button;
    }
}
