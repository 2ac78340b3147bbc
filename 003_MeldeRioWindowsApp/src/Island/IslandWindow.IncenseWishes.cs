/*
 * Builds the incense room's wishes screen: a scrolling card of wish rows with an empty hint and an
 * unseen-count pill, plus a bottom bar that holds either the wish input or a burn-progress bar.
 * Rows come from _rmSticks and are indexed by stick id in _rmRows. AddWishRow puts new rows on
 * top, and it counts them as unseen when the list is scrolled away from the top. LightStickAsync
 * sends the wish, then ShowJustLit opens a short window that BuildBurningBar reads.
 * BuildWishesPane must run first, because the other methods return early while its fields are
 * null. BuildPanelFrame and BuildPeoplePane build the separate people panel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MeldeRio.Windows.App.Incense;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    // 心愿屏：列表卡片（含空提示与"新心愿"胶囊）+ 底栏。
    private Grid BuildWishesPane()
    {
        // Three rows: the list card fills the top row, an 8px gap follows, and the composer sits
        // in a fixed 34px bottom row. The card stays in row 0 by default.
        var pane = new Grid();
        pane.RowDefinitions.Add(new RowDefinition());
        pane.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });
        pane.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
        var card = new Grid();
        card.Children.Add(IncFilled(18, null, "IncCardBrush"));
        _rmWishList = new StackPanel { Margin = new Thickness(6) };
        // Rows for existing sticks follow the order of _rmSticks, and none of them animates in.
        foreach (var stick in _rmSticks)
            _rmWishList.Children.Add(BuildWishRow(stick, isNew: false));
        var scroll = IncScroll(_rmWishList, IncScrollStyle);
        // Coming within 4px of the top counts as having seen the new rows. AddWishRow uses the
        // same 4px threshold to decide whether the reader is scrolled away.
        scroll.ScrollChanged += (_, e) =>
        {
            if (e.VerticalOffset <= 4 && _rmUnseen > 0)
            {
                _rmUnseen = 0;
                SyncPill();
            }
        };
        _rmWishScroll = scroll;
        card.Children.Add(scroll);
        // While loading, the hint text is blank, so "no wishes" cannot show before the data
        // arrives.
        _rmWishEmpty = IncText(_rmLoading ? string.Empty : Strings.Incense_WishEmpty, 12, null, "IncTextTertiaryBrush");
        _rmWishEmpty.TextWrapping = TextWrapping.Wrap;
        _rmWishEmpty.TextAlignment = TextAlignment.Center;
        _rmWishEmpty.Margin = new Thickness(20, 0, 20, 0);
        _rmWishEmpty.HorizontalAlignment = HorizontalAlignment.Center;
        // The hint is visible only when there are no sticks, and AddWishRow collapses it when the
        // first row arrives.
        _rmWishEmpty.Visibility = _rmSticks.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        card.Children.Add(_rmWishEmpty);
        var pillContent = new StackPanel { Orientation = Orientation.Horizontal };
        Path arrow = IncIcon("ArrowUp", 12, 2.6, "IncPillTextBrush");
        arrow.Margin = new Thickness(0, 0, 5, 0);
        pillContent.Children.Add(arrow);
        // SyncPill reaches this label as Children[1], so the arrow must stay first and the text
        // second.
        pillContent.Children.Add(IncText(string.Empty, 11.5, FontWeights.Bold, "IncPillTextBrush"));
        // The pill starts collapsed and is aligned to the top of the card, so it floats over the
        // list.
        _rmPill = new Button
        {
            Style = (Style)FindResource("IncCapsule"),
            Height = 26,
            Padding = new Thickness(10, 0, 10, 0),
            Content = pillContent,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 8, 0, 0),
            Visibility = Visibility.Collapsed,
        };
        // Resetting the count here updates the pill at once rather than waiting for the scroll
        // event.
        _rmPill.Click += (_, _) =>
        {
            _rmWishScroll?.ScrollToTop();
            _rmUnseen = 0;
            SyncPill();
        };
        card.Children.Add(_rmPill);
        pane.Children.Add(card);
        // The composer starts as an empty placeholder in row 2, and FillComposer fills it later.
        _rmComposer = new Grid();
        Grid.SetRow(_rmComposer, 2);
        pane.Children.Add(_rmComposer);
        return pane;
    }

    private void SyncPill()
    {
        // This does nothing until BuildWishesPane has created the pill. The label text is
        // reformatted even when the pill is hidden.
        if (_rmPill is not { } pill) return;
        pill.Visibility = _rmUnseen > 0 ? Visibility.Visible : Visibility.Collapsed;
        ((TextBlock)((StackPanel)pill.Content).Children[1]).Text = IncFormat(Strings.Incense_NewN, _rmUnseen);
    }

    // 一条心愿：头像 · 名字（无心愿时附"已点香"）· 时间；有心愿时下方为心愿正文。
    private FrameworkElement BuildWishRow(IncenseStick stick, bool isNew)
    {
        // A bare stick has no wish text. It gets an 18px avatar instead of 22, 4px vertical
        // padding instead of 6, a 150px name cap instead of 200, and the "lit" label in place of a
        // body.
        var bare = string.IsNullOrEmpty(stick.Wish);
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var avatar = IncAvatar(stick.Uid, bare ? 18 : 22);
        avatar.Margin = new Thickness(0, 1, 8, 0);
        grid.Children.Add(avatar);
        var head = new DockPanel();
        // The age is measured against IncNow. The label is stored with the row in _rmRows.
        var ago = IncText(IncAgo(IncNow - stick.LitAt), 11, null, "IncTextTertiaryBrush");
        ago.Margin = new Thickness(6, 0, 0, 0);
        // The age is docked right before the names are added, so the names, as the last child,
        // take the remaining width.
        DockPanel.SetDock(ago, Dock.Right);
        head.Children.Add(ago);
        var names = new StackPanel { Orientation = Orientation.Horizontal };
        // The current user's name uses IncMeBrush, and everyone else's uses the secondary brush.
        var name = IncText(IncPersonName(stick.Uid, true), 12, FontWeights.Bold,
            stick.Uid == _rmMe ? "IncMeBrush" : "IncTextSecondaryBrush", true);
        name.MaxWidth = bare ? 150 : 200;
        names.Children.Add(name);
        if (bare)
        {
            var lit = IncText(Strings.Incense_LitText, 12, null, "IncTextTertiaryBrush");
            lit.Margin = new Thickness(5, 0, 0, 0);
            names.Children.Add(lit);
        }
        head.Children.Add(names);
        var body = new StackPanel();
        body.Children.Add(head);
        if (!bare)
        {
            var wish = IncText(stick.Wish, 12.5, null, "IncTextSecondaryBrush");
            wish.TextWrapping = TextWrapping.Wrap;
            wish.Margin = new Thickness(0, 1, 0, 0);
            wish.LineHeight = 17.25;
            body.Children.Add(wish);
        }
        Grid.SetColumn(body, 1);
        grid.Children.Add(body);
        var row = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(6, bare ? 4 : 6, 6, bare ? 4 : 6),
            Margin = new Thickness(0, 0, 0, 2),
            Child = grid,
            Focusable = true,
            Background = Brushes.Transparent,
        };
        // Rows are focusable and get a focus visual, so keyboard users can reach each one.
        row.SetResourceReference(FocusVisualStyleProperty, "IncFocusVisual");
        row.MouseEnter += (_, _) => row.SetResourceReference(Border.BackgroundProperty, "IncRowNewBrush");
        // Leaving the row resets the background to transparent, which also clears a highlight set
        // by HighlightWish.
        row.MouseLeave += (_, _) => row.Background = Brushes.Transparent;
        // The screen-reader name reads as "name, “wish”, age", or as "name, lit text, age" for a
        // bare stick.
        AutomationProperties.SetName(row, IncPersonName(stick.Uid, true) + ", "
            + (bare ? Strings.Incense_LitText : "“" + stick.Wish + "”") + ", " + ago.Text);
        // The indexer overwrites an earlier entry, so a rebuilt row replaces the old one for the
        // same stick id.
        _rmRows[stick.Id] = (row, ago);
        return row;
    }

    private void AddWishRow(IncenseStick stick)
    {
        // This does nothing before the pane exists.
        if (_rmWishList is null || _rmWishScroll is null) return;
        if (_rmWishEmpty is not null) _rmWishEmpty.Visibility = Visibility.Collapsed;
        var row = BuildWishRow(stick, isNew: true);
        // Parked means the reader is more than 4px down. The extent is recorded before the insert
        // so its growth can be measured.
        var parked = _rmWishScroll.VerticalOffset > 4;
        var oldHeight = _rmWishScroll.ExtentHeight;
        _rmWishList.Children.Insert(0, row);
        if (parked)
        {
            _rmWishScroll.UpdateLayout();
            // Forcing layout makes ExtentHeight include the new row. The offset then moves by that
            // growth so the visible rows stay still. For example, offset 120 with the extent going
            // from 500 to 560 becomes offset 180.
            _rmWishScroll.ScrollToVerticalOffset(_rmWishScroll.VerticalOffset + _rmWishScroll.ExtentHeight - oldHeight);
            _rmUnseen++;
            SyncPill();
        }
        else
        {
            // At the top the row is revealed rather than counted. The height grows only when
            // motion is enabled.
            if (Motion.Enabled)
            {
                // Measuring at the list's width with unbounded height gives the row's natural
                // height before it has been laid out.
                row.Measure(new Size(_rmWishList.ActualWidth, double.PositiveInfinity));
                var target = row.DesiredSize.Height;
                // FillBehavior.Stop removes the animated Height when it ends, so the row returns
                // to automatic sizing.
                row.BeginAnimation(HeightProperty, new DoubleAnimation(0, target, TimeSpan.FromMilliseconds(260))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                    FillBehavior = FillBehavior.Stop,
                });
            }
            // The fade always runs: 260ms with motion and 200ms without. The default fill holds
            // opacity at 1.
            row.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(Motion.Enabled ? 260 : 200)));
        }
    }

    // 点过香的人：滚到其条目、边线闪色一瞬；没点过香的只切回心愿列表。
    private void HighlightWish(string? uid)
    {
        // The view switches to the wishes pane even when the person has no stick.
        if (_rmPane != IncensePane.Wishes) SetRoomPane(IncensePane.Wishes);
        // The first stick in _rmSticks order with this uid is used. Its row must also be
        // registered in _rmRows.
        if (_rmSticks.FirstOrDefault(s => s.Uid == uid) is { } hit && _rmRows.TryGetValue(hit.Id, out var r)
            && r.Item1 is Border row)
        {
            row.BringIntoView();
            row.SetResourceReference(Border.BackgroundProperty, "IncRowNewBrush");
            row.BorderBrush = new SolidColorBrush(FlashBlue);
            row.BorderThickness = new Thickness(1.5);
            // This runs on the dispatcher, so the row is touched on the UI thread. After 2.6s the
            // background and border thickness are cleared, and the brush is left in place but
            // invisible at zero width.
            _ = Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(2600);
                row.Background = Brushes.Transparent;
                row.BorderThickness = new Thickness(0);
            });
        }
    }

    // 底栏：我已上香 → 燃烧条；未上香 → 仪式框 + "点香"（离线/读取中置灰）。
    private void FillComposer(IncenseScene.Arrangement scene)
    {
        // This does nothing before the pane exists.
        if (_rmComposer is null) return;
        // Once the user's own stick exists and loading is done, the burning bar replaces the
        // input. Nulling _rmBox, _rmCount and _rmDraft means the input is rebuilt from scratch if
        // it comes back.
        if (!_rmLoading && scene.Mine is not null)
        {
            _rmDraft = null; _rmBox = null; _rmCount = null;
            _rmComposer.Children.Clear();
            _rmComposer.ColumnDefinitions.Clear();
            _rmComposer.Children.Add(BuildBurningBar(scene.Mine));
            return;
        }
        // The input is built only while _rmBox is null. Later calls only refresh the enabled state
        // and placeholder, so typed text survives refreshes.
        if (_rmBox is null)
        {
            _rmComposer.Children.Clear();
            _rmComposer.ColumnDefinitions.Clear();
            _rmComposer.ColumnDefinitions.Add(new ColumnDefinition());
            _rmComposer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _rmCount = IncText(string.Empty, 11, FontWeights.SemiBold, "IncTextTertiaryBrush");
            // The limit of 80 passed here is the same figure that SyncWishCount displays. Editing
            // updates the counter, and submitting lights a stick just as the button does.
            var (field, box) = IncField(Strings.Incense_WishPlaceholder, 80, 34, _ => SyncWishCount(),
                () => _ = LightStickAsync(), _rmDraft, _rmCount);
            field.Padding = new Thickness(10, 0, 10, 0);
            _rmComposer.Children.Add(field);
            // The button reads "light again" when the user already appears among the sticks.
            var lit = _rmSticks.Any(s => s.Uid == _rmMe);
            var button = IncButton(lit ? Strings.Incense_LightAgain : Strings.Incense_Light, () => _ = LightStickAsync(),
                "IncAccentBrush", "IncCapsulePrimaryButton", false);
            button.Padding = new Thickness(14, 0, 14, 0);
            button.Margin = new Thickness(8, 0, 0, 0);
            Grid.SetColumn(button, 1);
            _rmComposer.Children.Add(button);
            _rmBox = box;
            SyncWishCount();
        }
        // Every composer child is disabled while offline or loading. Tag carries the placeholder
        // string, which switches to the offline wording.
        var interactive = !_rmOffline && !_rmLoading;
        foreach (UIElement child in _rmComposer.Children) child.IsEnabled = interactive;
        if (_rmBox is not null) _rmBox.Tag = _rmOffline ? Strings.Incense_OffPlaceholder : Strings.Incense_WishPlaceholder;
    }

    private void SyncWishCount()
    {
        // This does nothing when the input is not shown.
        if (_rmBox is not { } box || _rmCount is not { } count) return;
        var n = box.Text.Length;
        // For example, 0 characters shows nothing, 75 shows "75/80" in a fixed RGB color, and 80
        // or more uses the accent brush.
        count.Text = n == 0 ? string.Empty : $"{n}/80";
        if (n >= 80) count.SetResourceReference(TextBlock.ForegroundProperty, "IncAccentBrush");
        else if (n >= 70) count.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x9F, 0x0A));
        else count.SetResourceReference(TextBlock.ForegroundProperty, "IncTextTertiaryBrush");
    }

    // 燃烧条：剩余时间的进度 + 状态文字；刚点上时满格并显示"已点香"。
    private Grid BuildBurningBar(IncenseScene.PlacedStick mine)
    {
        var now = IncNow;
        // Remaining time is LitAt plus the burn length minus now, and progress is its fraction
        // clamped to 0..1. With a 30-minute burn lit 12 minutes ago, 18 minutes are left, progress
        // is 0.6, and the fill is 189.6 of 316px.
        var left = mine.Stick.LitAt + _incBurn - now;
        var progress = Math.Clamp(left / _incBurn, 0, 1);
        // Just-lit holds while UtcNow is before _rmLitUntil. During it the bar is full, shows a
        // check mark, and the label gives the total burn minutes.
        var justLit = _rmLitUntil is { } until && DateTimeOffset.UtcNow < until;
        // Under one minute left, including negative values, shows the almost-out text. Otherwise
        // the label uses the scene's MinutesLeft.
        var almostOut = left.TotalMinutes < 1;
        var label = justLit
            ? IncFormat(Strings.Incense_LitNow, (int)_incBurn.TotalMinutes)
            : almostOut ? Strings.Incense_AlmostOut : IncFormat(Strings.Incense_BurnsOut, mine.MinutesLeft);
        var bar = new Grid { Height = 34 };
        // The 316×34 clip with radius 17 rounds the fill's ends. Its width matches the 316px that
        // the fill is scaled against.
        bar.Clip = new RectangleGeometry(new Rect(0, 0, 316, 34), 17, 17);
        bar.Children.Add(IncFilled(17, null, "IncCardBrush"));
        var fill = IncFilled(17, null, "IncRowNewBrush");
        fill.Width = 316 * (justLit ? 1 : progress);
        fill.HorizontalAlignment = HorizontalAlignment.Left;
        bar.Children.Add(fill);
        var text = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        if (justLit)
        {
            Path check = IncIcon("Check", 14, 3, "IncLitTextBrush");
            check.Margin = new Thickness(0, 0, 8, 0);
            text.Children.Add(check);
        }
        else
        {
            text.Children.Add(IncenseStage.Ember(new Thickness(0, 0, 8, 0)));
        }
        text.Children.Add(IncText(label, 12.5, FontWeights.SemiBold, justLit ? "IncLitTextBrush" : "IncTextTertiaryBrush"));
        bar.Children.Add(text);
        bar.ToolTip = Strings.Incense_BurnTip;
        // The accessible name joins the light label, the status and the tip.
        AutomationProperties.SetName(bar, Strings.Incense_Light + ", " + label + ". " + Strings.Incense_BurnTip);
        return bar;
    }

    private async Task LightStickAsync()
    {
        var box = _rmBox;
        // Nothing happens without an input box, while offline or loading, without a share client,
        // or in demo mode.
        if (box is null || _rmOffline || _rmLoading || _share is null || _incDemo) return;
        // An empty trimmed wish is sent as null, which lights a bare stick.
        var wish = box.Text.Trim();
        // The room code is captured before the await. The check after it drops the result if the
        // user left the room screen or switched rooms in the meantime.
        var code = _rmCode;
        // Disabling the box blocks repeat submits. It is re-enabled here only on a handled share
        // or friends failure.
        box.IsEnabled = false;
        try
        {
            var (stick, person) = await _share.LightIncenseAsync(code, wish.Length == 0 ? null : wish, CancellationToken.None);
            if (_incScreen != IncenseScreen.Room || _rmCode != code) return;
            // The just-lit window is set before the new stick is added.
            ShowJustLit();
            AddStick(stick, person);
        }
        catch (Exception e) when (e is ShareException or FriendsException)
        {
            box.IsEnabled = true;
        }
    }

    private void ShowJustLit()
    {
        // The window lasts 1.5s, and the refresh comes after 1.6s, once the window has expired, so
        // the bar redraws in its normal burning state.
        _rmLitUntil = DateTimeOffset.UtcNow.AddSeconds(1.5);
        _ = Dispatcher.InvokeAsync(async () =>
        {
            await Task.Delay(1600);
            RefreshRoom(true);
        });
    }

    // 面板帧：标题（可带计数）与收起键。
    private Grid BuildPanelFrame(string title, string? count, Action close, UIElement content)
    {
        // The frame has a card background, a 38px header docked to the top, and the content as the
        // last DockPanel child, which fills the rest.
        var grid = new Grid();
        grid.Children.Add(IncFilled(18, null, "IncCardBrush"));
        var layout = new DockPanel();
        var head = new DockPanel { Height = 38, Margin = new Thickness(12, 0, 4, 0) };
        // The chevron button on the right calls the close action.
        var back = IncIconButton("ChevronLeft", Strings.Incense_Close, close, 26, 12);
        DockPanel.SetDock(back, Dock.Right);
        head.Children.Add(back);
        var titles = new StackPanel { Orientation = Orientation.Horizontal };
        titles.Children.Add(IncText(title, 13, FontWeights.Bold, "IncTextSecondaryBrush"));
        if (count is not null)
        {
            var countLabel = IncText(count, 13, FontWeights.SemiBold, "IncTextTertiaryBrush");
            countLabel.Margin = new Thickness(6, 0, 0, 0);
            titles.Children.Add(countLabel);
        }
        head.Children.Add(titles);
        DockPanel.SetDock(head, Dock.Top);
        layout.Children.Add(head);
        layout.Children.Add(content);
        grid.Children.Add(layout);
        return grid;
    }

    // 人员面板：点过香的人，最近活动的在最前。
    private Grid BuildPeoplePane()
    {
        var list = new StackPanel { Margin = new Thickness(6, 0, 6, 8) };
        // The person with the latest LastAt comes first.
        foreach (var p in _rmPeople.Values.OrderByDescending(p => p.LastAt))
            list.Children.Add(BuildPersonRow(p));
        var scroll = IncScroll(list, IncScrollStyle);
        // 重建时保留原滚动位置。
        var place = _rmPeopleScroll?.VerticalOffset ?? 0;
        // The offset is read from the old viewer before _rmPeopleScroll is replaced, and it is
        // applied on Loaded, once the new viewer has content to scroll.
        scroll.Loaded += (_, _) => scroll.ScrollToVerticalOffset(place);
        _rmPeopleScroll = scroll;
        // The header count is the number of people, formatted for the current culture, and closing
        // returns to the wishes pane.
        return BuildPanelFrame(Strings.Incense_PeopleTitle, _rmPeople.Count.ToString(CultureInfo.CurrentCulture),
            () => SetRoomPane(IncensePane.Wishes), scroll);
    }
}
