/*
 * Handles bookmark cards on the island and the drop-target strip that opens during drags. In the
 * list view, _bmPressed holds the pressed card. Moving past the system drag threshold starts an
 * OLE drag, releasing without moving opens the card, and Enter, Delete and a context menu offer
 * the same actions. During a drag, FillBookmarkZone picks which zones show and how they are
 * spaced, and FillBookmarkStrip swaps the strip under them between personal cards, tool cards and
 * folder or LAN-peer targets. TrackBookmarkDrag runs on each drag event; it hit-tests the pointer
 * to set the target flags, the highlighted cell and edge auto-scroll, and uses _crossing and
 * _stripShown to keep state between events.
 */
using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.App.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DragDropEffects = System.Windows.DragDropEffects;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// 文件快捷入口（Bookmark）在岛上的操作：卡片本身可点开、可拖出、有右键菜单；
/// 拖拽时岛上展开目标条，可把东西放进文件夹或发给局域网里的电脑。
/// </summary>
internal sealed partial class IslandWindow
{
    // ===== 列表态入口操作 =====

    private void OnBmCardMove(object sender, MouseEventArgs e)
    {
        // 按下后移动超过系统拖拽阈值才开始拖拽
        if (_bmPressed is not { Bookmark: { } b } card || e.LeftButton != MouseButtonState.Pressed) return;
        // The offset is measured from _bmPressPoint in window coordinates, and the method returns
        // only while both axes stay under their system minimums. For example, with both thresholds
        // at 4, a move of (3, 2) is still a press, while (5, 0) starts a drag.
        var d = e.GetPosition(this) - _bmPressPoint;
        if (Math.Abs(d.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(d.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        // Clearing the press here means OnBmCardUp, which acts only while _bmPressed is set,
        // cannot also open the card for this press, and later move events cannot start a second
        // drag.
        _bmPressed = null;
        // Existence is checked at drag time. A missing path still drags the bookmark Id, but
        // without a file-drop list, so outside targets receive no file and completion is not
        // reported.
        var present = File.Exists(b.Path) || Directory.Exists(b.Path);
        var data = new DataObject();
        data.SetData(BookmarkDragFormat.Name, b.Id);   // 带上入口 Id
        if (present) data.SetFileDropList(new System.Collections.Specialized.StringCollection { b.Path });
        // _dragging is set and the collapse and hover timers are stopped so the island stays open
        // through the blocking DoDragDrop call. The finally block undoes all of this.
        _dragging = true;
        _collapseTimer.Stop();
        _hoverDwell.Stop();
        // 有预览图就让预览跟着指针走，否则用图标加名称
        if (_dragGhost == null) _dragGhost = new DragGhostWindow();
        if (card.Preview is { } art)
            _dragGhost.Begin(new[] { art });
        else
            _dragGhost.Begin(Icons.Get(b.IsDirectory ? "Folder" : "File"), card.Name);
        var src = (DependencyObject)sender;
        // The handler is kept in a variable so that the same delegate can be removed in finally.
        // It forwards every GiveFeedback event to the ghost so the ghost can follow the pointer.
        GiveFeedbackEventHandler feedbackHandler = (_, args) => _dragGhost.Feedback(args);
        DragDrop.AddGiveFeedbackHandler(src, feedbackHandler);
        try
        {
            // DoDragDrop blocks until the drop or cancel. Only Copy is offered, and any effect
            // other than None on a present path counts as a completed "bookmark" activity.
            var fx = DragDrop.DoDragDrop(src, data, DragDropEffects.Copy);
            if (fx != DragDropEffects.None && present) ActivityCompleted?.Invoke("bookmark");
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // 目标窗口拒收时 OLE 会抛异常：这里兜住，只提示不崩进程，收起交给后面的 finally。
            ShowFeedback(Strings.Clip_DragFailed, true);
        }
        finally
        {
            // Cleanup runs on success, on the caught COMException and on any other exception, so
            // the handler, the ghost and the _dragging flag never outlive the drag.
            DragDrop.RemoveGiveFeedbackHandler(src, feedbackHandler);
            _dragGhost.End();
            _dragging = false;
            CollapseUnlessHeld();
        }
    }

    private void OnBmCardUp(object sender, MouseButtonEventArgs e)
    {
        // 按下后没挪动就是点击：列表态下就是打开（和右键菜单里的「打开」同一件事）
        if (_bmPressed is not { } card) return;
        // The press is cleared before opening, so a stray second button-up does nothing.
        _bmPressed = null;
        OpenBookmark(card);
    }

    /// <summary>
    /// 离开卡片时左键已经松开，就放弃这次按下。
    /// </summary>
    private void OnBmCardLeave(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed) _bmPressed = null;
    }

    private void OnBmCardKey(object sender, KeyEventArgs e)
    {
        // The OriginalSource check ignores keys that bubble up from child elements, so only the
        // focused card itself reacts. The Tag must carry a BmCard that has a bookmark.
        if (sender is not FrameworkElement { Tag: BmCard { Bookmark: { } b } card }
            || !ReferenceEquals(e.OriginalSource, sender)) return;
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            OpenBookmark(card);
        }
        else if (e.Key == Key.Delete)
        {
            e.Handled = true;
            // Delete removes the bookmark by Id. When _bookmarks is null, nothing happens.
            _bookmarks?.Remove(b.Id);
        }
    }

    private void OnBmCardMenu(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: BmCard { Bookmark: { } b } card } target) return;
        e.Handled = true;
        // 「移动到」列出除当前所在外的所有文件夹；已在文件夹里的还可以移回「不分文件夹」
        var moves = _bookmarks?.Folders.Where(f => f.Id != b.FolderId)
                .Select(f => (f.Name, (Action)(() => _bookmarks?.Move(b.Id, f.Id))))
                .ToList()
            ?? [];
        // An "unsorted" move is offered only for a bookmark that is in a folder. A bookmark that
        // is already unsorted, with no folders, ends up with an empty list.
        if (b.FolderId != null) moves.Add((Strings.Bm_Unsorted, () => _bookmarks?.Move(b.Id, null)));
        // A missing card gets Remove as its only item. Other cards get Open, Show in folder and
        // Copy path, and Move to and Remove are added below after the menu has opened.
        IReadOnlyList<(string Header, Action Run)> head = card.Missing
            ? [(Strings.Bm_Remove, () => _bookmarks?.Remove(b.Id))]
            : [(Strings.Bm_Open, () => OpenBookmark(card)),
               (Strings.Bm_ShowInFolder, () => ShowInFolder(b.Path)),
               (Strings.Bm_CopyPath, () => CopyToClipboard(b.Path, null))];
        // ShowMenu opens the menu and returns it, so items added afterwards appear in the open
        // menu.
        var menu = ShowMenu(target, head);
        if (!card.Missing)
        {
            // The submenu is disabled when there is nowhere to move, for example an unsorted
            // bookmark while no folders exist.
            var moveTo = new MenuItem { Header = Strings.Bm_MoveTo, IsEnabled = moves.Count > 0 };
            foreach (var (header, act) in moves)
            {
                var sub = new MenuItem { Header = header };
                sub.Click += (_, _) => act();
                moveTo.Items.Add(sub);
            }
            menu.Items.Add(moveTo);
            var remove = new MenuItem { Header = Strings.Bm_Remove, Tag = "CloseCircle" };
            remove.Click += (_, _) => _bookmarks?.Remove(b.Id);
            menu.Items.Add(remove);
        }
    }

    private ContextMenu ShowMenu(FrameworkElement target, IReadOnlyList<(string Header, Action Run)> items)
    {
        // MousePoint places the menu at the cursor instead of at the card's edge.
        var menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.MousePoint };
        ThemeManager.UsePopupColors(menu.Resources, Resources, true);
        foreach (var (header, act) in items)
        {
            var mi = new MenuItem { Header = header };
            mi.Click += (_, _) => act();
            menu.Items.Add(mi);
        }
        // 菜单开着时岛保持展开；关上后再按常规路径决定是否收起。
        _bmDialog = true;
        menu.Closed += (_, _) => { _bmDialog = false; CollapseUnlessHeld(); };
        menu.IsOpen = true;
        return menu;
    }

    // ===== 折叠态目标条 =====

    /// <summary>
    /// 格子上的复制：写剪贴板（监视器忽略这次自我写入），
    /// 成功就在按钮上闪一下绿勾；失败就提示失败。
    /// </summary>
    private void OnBmCopy(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the card, so one handler serves every cell.
        if (sender is not Button b || b.Tag is not BmCard { Bookmark: { } k }) return;
        var data = new DataObject();
        data.SetFileDropList(new System.Collections.Specialized.StringCollection { k.Path });
        // Grid copy writes a file-drop list, so pasting copies the file itself. The menu's Copy
        // path passes the plain path string with no button, so a success there shows no tick.
        CopyToClipboard(data, b);
    }

    /// <summary>写剪贴板成功才露绿钩、失败就明说，不做假的成功。</summary>
    private void CopyToClipboard(object data, Button button)
    {
        // The own-write notice goes out before the write. ClipboardWriteCompleted receives the
        // result whether or not the write succeeded.
        _monitor?.IgnoreOwnWrite();
        var ok = ClipboardRetry.TrySet(data);
        ClipboardWriteCompleted(ok);
        if (ok && button != null) CopyTick.Show(button, GreenInk);
        else if (!ok) ShowFeedback(Strings.Clip_CopyFailed, true);
    }

    private void OnBmRemove(object sender, RoutedEventArgs e)
    {
        // Removal by Id does nothing when the sender has no bookmark card or _bookmarks is null.
        if (sender is FrameworkElement { Tag: BmCard { Bookmark: { } b } }) _bookmarks?.Remove(b.Id);
    }

    // ===== 通用动作 =====

    private void OpenBookmark(BmCard card)
    {
        // 打开前现场核一次路径是否还在
        if (card.Missing is not false || card.Bookmark is not { } b) return;
        // The path may have vanished since the card was built. Dropping its _bmMeta entry and
        // rebuilding refreshes the card state, and nothing is launched.
        if (!File.Exists(b.Path) && !Directory.Exists(b.Path))
        {
            _bmMeta.Remove(b.Path);          // 卡片状态由这张表派生：去掉记录后重建
            RebuildBookmarks(false);
            return;
        }
        try
        {
            // With UseShellExecute the shell opens the path in its associated program, or a folder
            // in Explorer. Only the three listed exception types are caught; any other exception
            // propagates.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(b.Path) { UseShellExecute = true });
            ActivityCompleted?.Invoke("openBookmark");
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        {
            // 打不开就在岛上提示，不弹消息框
            ShowFeedback(Strings.Format(Strings.Bm_OpenFailed, card.Name), true);
        }
    }

    private void ShowInFolder(string path)
    {
        // The quoted "/select," argument asks Explorer to open the parent folder with the item
        // selected. The failure message names the parent directory, or the path itself when
        // GetDirectoryName returns null, for example for a drive root.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true }); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        { ShowFeedback(Strings.Format(Strings.Bm_OpenFailed, System.IO.Path.GetDirectoryName(path) ?? path), true); }
    }

    // ===== 目标条 =====

    /// <summary>
    /// 右侧区布局：按当前拖拽的内容决定哪些区显示，并按前面是否有区排好间距。
    /// </summary>
    private void FillBookmarkZone()
    {
        // Outside an upload hover, or during a cloud drag, the cloud column takes full star width.
        // Otherwise it shrinks to zero.
        var calm = !_uploadHover || _dragCloud;               // 空闲或云盘活动
        var showLan = _uploadHover && _dragLan && LanAvailable;
        var showBookmark = _bookmarks != null && (!_uploadHover || _dragBookmark);
        CloudColumn.Width = calm ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        BookmarkColumn.Width = showBookmark ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        BookmarkZone.Visibility = Visible(showBookmark);
        var showFriend = _uploadHover && _dragFriend;
        var showPersonal = PersonalZoneShown;
        var showTools = ToolsZoneShown;
        // Each zone gets a 12 left margin only if some zone before it in the order cloud, LAN,
        // friend, personal, tools, edit, bookmark is visible. For example, on a LAN-only drag,
        // calm is false and showLan is true, so the LAN zone gets 0 and the friend zone gets 12.
        ToolsZone.Margin = new Thickness(calm || showLan || showFriend || showPersonal ? 12 : 0, 0, 0, 0);
        LanZone.Margin = new Thickness(calm ? 12 : 0, 0, 0, 0);
        FriendZone.Margin = new Thickness(calm || showLan ? 12 : 0, 0, 0, 0);
        PersonalZone.Margin = new Thickness(calm || showLan || showFriend ? 12 : 0, 0, 0, 0);
        EditZone.Margin = new Thickness(calm || showLan || showFriend || showPersonal || showTools ? 12 : 0, 0, 0, 0);
        BookmarkZone.Margin = new Thickness(calm || showLan || showFriend || showPersonal || showTools || EditZoneShown ? 12 : 0, 0, 0, 0);
        // 列表锁住时入口区显示锁面
        var locked = BookmarksLocked;
        // Target cells appear only during an upload hover with a bookmark drag that is over the
        // bookmark target.
        var showTargets = _uploadHover && _dragBookmark && _bmTarget;
        BookmarkOpenContent.Visibility = Visible(!locked);
        BookmarkLockedContent.Visibility = Visible(locked);
        ZoneState(BookmarkZone, BookmarkFill, BookmarkFrame, BookmarkLockedFill, BookmarkIcon, locked, showTargets);
        FillBookmarkStrip();
    }

    /// <summary>
    /// 目标条：按当前打开的条切换个人卡片、工具卡片或目标格子，并在首次出现时播放入场动效。
    /// 文字超长时区域让出高度。
    /// </summary>
    private void FillBookmarkStrip()
    {
        // Height rule: any open strip uses DropStripHeight; otherwise overlong text uses
        // TooLongDropHeight; otherwise the normal Drop height applies. The zones row also shrinks
        // from 150 to 120 for overlong text.
        var strip = StripOpen;
        // 有条开着时用带条的高度
        DropView.Height = strip != DropStrip.None ? DropStripHeight
            : TextTooLong ? TooLongDropHeight : Dims[IslandView.Drop].Height;
        Zones.Height = TextTooLong ? 120 : 150;
        PersonalCards.Visibility = Visible(strip == DropStrip.Personal);
        ToolsCardsScroll.Visibility = Visible(strip == DropStrip.Tools);
        // The target scroller stays visible for None as well as for Bookmarks and LAN, so a
        // closing strip can still fade out.
        BookmarkStripScroll.Visibility = Visible(strip is not (DropStrip.Personal or DropStrip.Tools));
        if (strip == DropStrip.Tools)
        {
            // The change flag is computed before _stripShown is updated, so FillToolsStrip learns
            // whether the tools strip has just opened. The highlighted cell is cleared first.
            var toolsChanged = strip != _stripShown;
            _stripShown = strip;
            SetHot(null, null);
            FillToolsStrip(toolsChanged);
            return;
        }
        if (strip == DropStrip.Personal)
        {
            var personalChanged = strip != _stripShown;
            _stripShown = strip;
            SetHot(null, null);
            FillPersonalStrip(personalChanged);
            return;
        }
        // The Bookmarks case assumes _bookmarks is set. LAN yields one target per peer, with the
        // peer's address as subtitle and the peer attached. Any other strip yields null, which
        // closes the strip.
        var targets = strip switch
        {
            DropStrip.Bookmarks => BookmarkStripTargets(_bookmarks!),
            DropStrip.Lan => Peers.Select(p => new BmTarget(null, p.Name, p.EndPoint.Address.ToString(),
                (Brush)FindResource("CBaccent"), Icons.Get("Desktop"), p)).ToList(),
            _ => null
        };
        // An unchanged strip returns early. The LAN strip is the exception: it compares peer Ids
        // in order, so [A, B] becoming [A, B, C] falls through and rebinds.
        if (strip == _stripShown
            && (strip != DropStrip.Lan
                || (BookmarkTargets.ItemsSource is IEnumerable<BmTarget> shown
                    && shown.Select(t => t.Peer?.Id).SequenceEqual(targets!.Select(t => t.Peer?.Id))))) return;   // 相同就不重播
        // wasShown is true only in that LAN rebind case, which refreshes the cells without
        // replaying the entrance.
        var wasShown = strip == _stripShown;
        _stripShown = strip;
        SetHot(null, null);
        if (targets == null)
        {
            // Closing stops strip scrolling and fades opacity to 0 over 200. The strip collapses
            // only if it is still closed when the fade ends, so a strip reopened mid-fade stays
            // visible.
            SetStripScroll(0);
            var fade = Motion.To(0, 200, Motion.EaseOut);
            fade.Completed += (_, _) => { if (_stripShown == DropStrip.None) BookmarkStrip.Visibility = Visibility.Collapsed; };
            BookmarkStrip.BeginAnimation(OpacityProperty, fade);
            return;
        }
        BookmarkTargets.ItemsSource = targets;
        BookmarkDropLabel.Text = strip == DropStrip.Lan ? Strings.Lan_DropOnPc : Strings.Bm_DropOnFolder;
        // The scroll hint appears from four targets up and is blank otherwise.
        BookmarkScrollHint.Text = targets.Count >= 4 ? Strings.Bm_ScrollMore : "";
        if (wasShown) return;          // 条已经开着时不再启动入场动效
        BookmarkStripScroll.ScrollToHorizontalOffset(0);   // 新目标从头开始显示
        BookmarkStrip.Visibility = Visibility.Visible;
        RiseIn(BookmarkStrip, 8, 400);
        // Item containers exist only after layout, so the staggering waits for Loaded priority.
        // Cell i starts 35 × i later; the third cell starts at 70.
        _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
        {
            for (var i = 0; i < BookmarkTargets.Items.Count; i++)
                if (BookmarkTargets.ItemContainerGenerator.ContainerFromIndex(i) is UIElement cell)
                    TargetIn(cell, i * 35);
        });
    }

    /// <summary>
    /// 目标带的内容：有文件夹就每个文件夹一张卡；没有文件夹时至少留一张「不分文件夹」，
    /// 让带上总有一个落点。
    /// </summary>
    private System.Collections.Generic.List<BmTarget> BookmarkStripTargets(BookmarkBook book)
    {
        // Each folder becomes one card, in book order, showing its item count. With no folders, a
        // single unsorted card counts the bookmarks whose folder is null.
        if (book.Folders.Count != 0)
            return book.Folders.Select(f => new BmTarget(f, f.Name, ItemCount(book.CountIn(f.Id)),
                FolderBrush(f), Icons.Get("Folder"), null)).ToList();
        return [new BmTarget(null, Strings.Bm_Unsorted, ItemCount(book.CountIn(null)),
            (Brush)FindResource("CBaccent"), Icons.Get("Download"), null)];
    }

    /// <summary>
    /// 目标格子入场：从右侧略小处滑入、放大并淡入，按弹簧曲线落位。
    /// </summary>
    private static void TargetIn(UIElement cell, double delay)
    {
        // Fresh transforms replace whatever the cell had before. The centred origin makes the
        // scale shrink toward the middle.
        var x = new TranslateTransform(24, 0);
        var scale = new ScaleTransform(0.92, 0.92);
        cell.RenderTransformOrigin = new Point(0.5, 0.5);
        cell.RenderTransform = new TransformGroup { Children = { scale, x } };
        if (Motion.Enabled) cell.Opacity = 0;    // 系统动效关闭时直接保持不透明
        // With motion off, the opacity animation runs from 1 to 1, so the cell stays opaque. All
        // four animations share the 500 duration, the spring curve and the delay, so they settle
        // together.
        cell.BeginAnimation(OpacityProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 500, Motion.SpringIsland, delay));
        x.BeginAnimation(TranslateTransform.XProperty, Motion.FromTo(24, 0, 500, Motion.SpringIsland, delay));
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(0.92, 1, 500, Motion.SpringIsland, delay));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(0.92, 1, 500, Motion.SpringIsland, delay));
    }

    /// <summary>
    /// 拖拽经过区域和目标条时更新命中的区、高亮的格子，以及靠近边缘时的自动滚动。
    /// </summary>
    private void TrackBookmarkDrag(DragEventArgs e)
    {
        // 上传进行中不处理拖拽命中
        if (_uploadProgress != null) return;
        // 条开着且指针在区域下方，就算落在条上
        var onStrip = _stripShown != DropStrip.None && e.GetPosition(Zones).Y > Zones.ActualHeight;
        // A pointer above the top of the zones row counts as outside the zones.
        var inZones = e.GetPosition(Zones).Y >= 0;
        // Within the zones and off the strip, the strip comes from the zone under the pointer. On
        // the strip or above the zones, the current strip stays.
        var under = inZones && !onStrip ? StripUnder(e) : _stripShown;
        // 进入新区时记下时刻和移动方向；朝下移动且未到切换时长就保留当前条
        var pos = e.GetPosition(Zones);
        // _crossing is reset only when the strip under the pointer changes, so Since measures time
        // spent in the current zone. HeadingDown returns true for a move of (2, 1) but false for
        // (4, 1).
        if (under != _crossing.Strip) _crossing = (under, Environment.TickCount64, HeadingDown(pos - _dragLast));
        _dragLast = pos;
        // While the pointer heads down toward an open strip across another zone, for less than
        // StripSwitchMs, the event returns before any flag changes.
        if (_crossing.HeadingDown && KeepStrip(_stripShown, under, Environment.TickCount64 - _crossing.Since)) return;
        // Each test only checks that the pointer is at or past a zone's left edge. The chain
        // therefore tests bookmark first and each later test excludes earlier hits, so the first
        // passed zone in that order wins.
        var hitBookmark = inZones && BookmarkZone.IsVisible && e.GetPosition(BookmarkZone).X >= 0;
        var hitEdit = inZones && !onStrip && !hitBookmark && EditZone.IsVisible && e.GetPosition(EditZone).X >= 0;
        if (_dragEdit && hitEdit != _editTarget) { _editTarget = hitEdit; Render(); }   // 编辑命中只改自己的状态
        var hitTools = inZones && !hitBookmark && !hitEdit && ToolsZone.IsVisible && e.GetPosition(ToolsZone).X >= 0;
        var toolsOn = ToolsZoneShown && (onStrip ? _stripShown == DropStrip.Tools : hitTools);
        // Becoming the tools target clears every other target flag and the tool highlight, then
        // renders once.
        if (toolsOn != _toolsTarget) { _toolsTarget = toolsOn; _toolsHot = -1; if (toolsOn) _bmTarget = _lanStrip = _personalTarget = _friendTarget = _editTarget = false; Render(); }
        var hitPersonal = inZones && !hitTools && !hitBookmark && !hitEdit && PersonalZone.IsVisible && e.GetPosition(PersonalZone).X >= 0;
        var hitFriend = inZones && !hitTools && !hitBookmark && !hitPersonal && !hitEdit && FriendZone.IsVisible && e.GetPosition(FriendZone).X >= 0;
        var hitLan = inZones && !hitTools && !hitBookmark && !hitPersonal && !hitFriend && !hitEdit && LanZone.IsVisible && e.GetPosition(LanZone).X >= 0;
        var personalOn = _dragPersonal && (onStrip ? _stripShown == DropStrip.Personal : hitPersonal);
        if (personalOn != _personalTarget) { _personalTarget = personalOn; _personalHot = PersonalCard.None; Render(); }
        // On the tools strip, cell tracking is delegated entirely. Elsewhere, the tools strip's
        // scrolling and its highlight are reset.
        if (_stripShown == DropStrip.Tools && onStrip) { TrackToolsCards(e); return; }
        if (ReferenceEquals(_scrolling, ToolsCardsScroll)) SetStripScroll(0);
        if (_toolsHot != -1) { _toolsHot = -1; Render(); }
        // TrackPersonalCards returns true when it handled the event. If it did not, the personal
        // highlight is cleared.
        if (_stripShown == DropStrip.Personal && onStrip && TrackPersonalCards(e)) return;
        if (_personalHot != PersonalCard.None) { _personalHot = PersonalCard.None; Render(); }
        if (_dragFriend && !onStrip && hitFriend != _friendTarget) { _friendTarget = hitFriend; Render(); }
        var bmOn = _dragBookmark && (onStrip ? _stripShown == DropStrip.Bookmarks : hitBookmark);
        var lanOn = _dragLan && (onStrip ? _stripShown == DropStrip.Lan : hitLan);
        // Both flags are updated together so a change needs only one Render.
        if (bmOn != _bmTarget || lanOn != _lanStrip) { _bmTarget = bmOn; _lanStrip = lanOn; Render(); }
        // Off the strip, no cell is hot. The zones row auto-scrolls when it can scroll and the
        // pointer is within 40 of an edge. For example, with a width of 600 and x at 580, the
        // direction is 1.
        if (_stripShown == DropStrip.None || !onStrip)
        {
            SetHot(null, null);
            var x1 = e.GetPosition(ZonesScroll).X;
            SetStripScroll(inZones && !onStrip && ZonesScroll.ScrollableWidth > 0
                ? (x1 < 40 ? -1 : x1 > ZonesScroll.ActualWidth - 40 ? 1 : 0) : 0,
                ZonesScroll);
            return;
        }
        BmTarget? hot = null;
        FrameworkElement? hotCell = null;
        // Only realized containers are tested, and the first cell containing the pointer wins.
        foreach (var item in BookmarkTargets.Items)
            if (BookmarkTargets.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement cell)
            {
                var p = e.GetPosition(cell);
                if (p.X >= 0 && p.Y >= 0 && p.X <= cell.ActualWidth && p.Y <= cell.ActualHeight)
                { hotCell = cell; hot = (BmTarget)item; break; }
            }
        SetHot(hot, hotCell);
        var x = e.GetPosition(BookmarkStripScroll).X;
        // The same 40-wide edge bands drive the strip's own scrolling.
        SetStripScroll(x < 40 ? -1 : x > BookmarkStripScroll.ActualWidth - 40 ? 1 : 0);
    }

    /// <summary>
    /// 「朝下」：向下移动超过 0.5，且向下分量的三倍不小于水平分量。
    /// </summary>
    internal static bool HeadingDown(Vector move) => move.Y > 0.5 && move.Y * 3 >= Math.Abs(move.X);

    /// <summary>有条开着、指针下是别的区且停留未到切换时长时，保留当前条。</summary>
    internal static bool KeepStrip(DropStrip shown, DropStrip under, long restedMs) =>
        shown != DropStrip.None && under != shown && restedMs < StripSwitchMs;

    /// <summary>拖拽时指针下是哪个区的条。</summary>
    private DropStrip StripUnder(DragEventArgs e)
    {
        // A zone counts only while it is visible and the pointer's X, relative to that zone, is
        // within its width according to BookmarkMath.Over.
        static bool On(FrameworkElement z, DragEventArgs e) =>
            z.IsVisible && BookmarkMath.Over(e.GetPosition(z).X, 0, z.ActualWidth);
        // Bookmark is tested first. Edit and friend zones have no strip and map to None, as does a
        // pointer over no zone.
        if (On(BookmarkZone, e)) return DropStrip.Bookmarks;
        if (On(EditZone, e)) return DropStrip.None;   // 编辑区不用通用目标条
        if (On(ToolsZone, e)) return DropStrip.Tools;
        if (On(PersonalZone, e)) return DropStrip.Personal;
        if (On(FriendZone, e)) return DropStrip.None;
        return On(LanZone, e) ? DropStrip.Lan : DropStrip.None;
    }
}
