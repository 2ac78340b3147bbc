/*
 * Builds a fixed-width snapshot image of the room's incense and recent wishes, and runs the flow
 * for sending files or text to other computers on the local network. StartLanPick filters the
 * dropped paths, stores them in _lanFiles and starts ZipForLanAsync for any folders, whose zips
 * are appended to that same list. The checkbox, row and select-all handlers edit _lanChosen, and
 * CanSend decides when the send button is enabled. OnLanSend starts one SendToAsync per chosen
 * peer; each one writes its status into a shared dictionary that is also held in _lanSends. EndLan
 * clears all of this state. Comparing the local cancel source with _lanZipCancel, and the local
 * dictionary with _lanSends, lets an older zip or send run notice that a newer pick or EndLan has
 * replaced it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldeRio.Windows.App.Incense;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Lan;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>把房間裡的香與願望畫成一張固定寬度的圖片。</summary>
    /// <returns>已凍結的圖片。</returns>
    private RenderTargetBitmap DrawRoomPicture()
    {
        // ColGap is the width of the gap column between the stage and the details, and ShotInset
        // is the board's left and right padding.
        const double ColGap = 16d;
        const double ShotInset = 20d;

        var stage = new IncenseStage(320, 218, true);
        var now = IncNow;
        var arrangement = IncenseScene.Arrange(_rmSticks, _rmMe, now, _incBurn);
        stage.SetDark(IslandDark());
        // A "more burning" caption is passed only when arrangement.More is positive; otherwise the
        // caption is null.
        stage.Show(arrangement, DescribeStick, string.Empty,
            arrangement.More > 0 ? IncFormat(Strings.Incense_MoreBurning, arrangement.More) : null, false, false);

        var stats = new DockPanel { Height = 24 };

        var icon = IncIcon(Icons.Listen, 18, 2, Foreground);
        icon.Margin = new Thickness(0, 0, 8, 0);
        DockPanel.SetDock(icon, Dock.Left);
        stats.Children.Add(icon);

        var when = IncText(DateTime.Now.ToString(Strings.Incense_SnapDate, CultureInfo.InvariantCulture), 12, null,
            Theme.Current.Muted, false);
        when.Margin = new Thickness(8, 0, 0, 0);
        DockPanel.SetDock(when, Dock.Right);
        stats.Children.Add(when);
        // The name is added last, so with DockPanel's default LastChildFill it takes the space
        // left between the icon on the left and the date on the right.
        stats.Children.Add(IncText(_rmName, 16, FontWeights.Bold, Foreground, true));

        // LastChildFill is off so the final wish tile keeps its natural height instead of
        // stretching; the footer is docked to the bottom first so that it stays under everything
        // docked to the top.
        var details = new DockPanel { LastChildFill = false };
        var foot = IncText(Strings.Incense_SnapFoot, 11, null, Theme.Current.Muted, false);
        foot.Margin = new Thickness(0, 8, 0, 0);
        DockPanel.SetDock(foot, Dock.Bottom);
        details.Children.Add(foot);

        // 最近點香的三個人
        var people = new StackPanel { Orientation = Orientation.Horizontal };
        people.Margin = new Thickness(0, 2, 0, 2);
        // packed counts the avatars already placed. Each avatar after the first gets a -6 margin
        // so they overlap; three 20-wide faces take 20+14+14 = 48.
        int packed = 0;
        foreach (var uid in _rmPeople.Values.OrderByDescending(p => p.LastAt).Take(3).Select(p => p.Uid))
        {
            var face = IncAvatar(uid, 20);
            face.VerticalAlignment = VerticalAlignment.Center;
            face.Margin = new Thickness(packed++ == 0 ? 0 : -6, 0, 0, 0);
            people.Children.Add(face);
        }

        // Only a count of exactly one uses the singular text; every other count, including zero,
        // is formatted into the plural text.
        var head = IncText(_rmPeople.Count == 1 ? Strings.Incense_Lit1 : IncFormat(Strings.Incense_LitN, _rmPeople.Count),
            13, FontWeights.Bold, Foreground, false);
        // The 8-pixel gap is added only when at least one avatar comes before the heading.
        head.Margin = new Thickness(packed > 0 ? 8 : 0, 0, 0, 0);
        people.Children.Add(head);
        DockPanel.SetDock(people, Dock.Top);
        details.Children.Add(people);

        foreach (var stick in IncenseScene.PictureWishes(_rmSticks, 3))
        {
            var line = BuildPictureWish(stick);
            DockPanel.SetDock(line, Dock.Top);
            details.Children.Add(line);
        }

        var grid = new Grid();
        // The three columns are a fixed 320 for the stage, a 16 gap, and a star column that gives
        // the details whatever width remains.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ColGap) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        stage.VerticalAlignment = VerticalAlignment.Top;
        grid.Children.Add(stage);
        Grid.SetColumn(details, 2);
        grid.Children.Add(details);

        var stack = new StackPanel();
        stats.Margin = new Thickness(0, 0, 0, ZoneGap);
        stack.Children.Add(stats);
        stack.Children.Add(grid);
        var board = new Border
        {
            Width = ShotWidth,
            CornerRadius = new CornerRadius(24),
            Padding = new Thickness(ShotInset, 18, ShotInset, 16),
            Child = stack,
        };
        // A resource reference lets the background follow the CardFill resource rather than a
        // fixed brush.
        board.SetResourceReference(Border.BackgroundProperty, nameof(IslandColors.CardFill));
        // 字體跟面板，而不是沿用系統預設
        TextElement.SetFontFamily(board, TextElement.GetFontFamily(IncensePanel));
        TextOptions.SetTextFormattingMode(board, TextFormattingMode.Ideal);
        // The board is not in any visual tree, so it must be measured and arranged by hand or it
        // renders at zero size. Infinite height yields its natural height, which is rounded up to
        // a whole number.
        board.Measure(new Size(ShotWidth, double.PositiveInfinity));
        var boardH = Math.Ceiling(board.DesiredSize.Height);
        board.Arrange(new Rect(0, 0, ShotWidth, boardH));
        board.UpdateLayout();
        // Height doubles the layout height, so a board 301 tall becomes 602 pixels; the width is
        // fixed at 1320 pixels. Freezing makes the bitmap immutable.
        var shot = new RenderTargetBitmap(1320, (int)(boardH * 2), ShotDpi, ShotDpi, PixelFormats.Pbgra32);
        shot.Render(board);
        shot.Freeze();
        return shot;
    }

    /// <summary>願望圖裡的一行：頭像、名字與願望。</summary>
    private Border BuildPictureWish(IncenseStick stick)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The auto column fits the avatar, and the star column bounds the text width so the wish
        // can wrap.
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var face = IncAvatar(stick.Uid, 22);
        face.Margin = new Thickness(0, 0, 8, 0);
        grid.Children.Add(face);
        var text = new StackPanel();
        var who = IncText(IncPersonName(stick.Uid, false), ZoneGap, FontWeights.Bold, Foreground, true);
        who.Margin = new Thickness(0, 0, 0, 1);
        text.Children.Add(who);
        var words = IncText(stick.Wish, 12.5, null, Foreground, false);
        words.TextWrapping = TextWrapping.Wrap;
        words.LineHeight = 17.5;
        text.Children.Add(words);
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        var tile = IncFilled(14, grid, IslandColors.CardFlat);
        tile.Padding = new Thickness(10, 8, 10, 8);
        // The top margin of 8 separates consecutive wish tiles.
        tile.Margin = new Thickness(0, 8, 0, 0);
        return tile;
    }

    public LanFileService LanFiles
    {
        // The setter is write-only; until it is called _lan is null and Peers is empty.
        set => _lan = value;
    }

    internal LanOfferWindow OfferCard => _offerCard;

    /// <summary>
    /// An empty array stands in for a missing service, so Count, All and Any still work.
    /// </summary>
    private IReadOnlyList<LanPeer> Peers => _lan?.Peers ?? Array.Empty<LanPeer>();

    /// <summary>區網上是否有可傳送的電腦。</summary>
    private bool LanAvailable => Peers.Count > 0;

    /// <summary>是否正在挑選要傳送的對象。</summary>
    private bool LanPicking => _lanFiles != null;

    /// <summary>
    /// The strip opens only when every condition holds at once, for example hovering during a drag
    /// with peers present and no upload in progress.
    /// </summary>
    private bool LanStripOpen => _uploadHover && _dragLan && LanAvailable && _lanStrip && !_bmTarget
                                 && _uploadProgress == null && !_lanOverLimit && !TextTooLong;

    private bool UserCardOpen => (_uploads?.IsOpen ?? false) || (_files?.IsOpen ?? false)
                                 || NoteOpen || HubOpen || PhoneOpen;

    public void LanPeersChanged()
    {
        // Re-renders only while the peer list can be visible.
        if (LanPicking || _uploadHover) Render();
    }

    /// <summary>開始挑選區網傳送對象；資料夾會先壓縮。指定對象時準備好就自動傳送。</summary>
    private void StartLanPick(IReadOnlyList<string> paths, LanPeer to = null)
    {
        var wide = paths.Where(File.Exists).ToList();
        var files = wide.Where(p => SizeOf(p) <= Plan.LanFileBytes).Take(LanFileService.MaxFiles).ToList();
        _lanSkipped = wide.Count - files.Count;
        _lanFolderFailed = 0;
        _lanFiles = files;
        _lanChosen.Clear();
        // Preselecting a peer turns on auto-send.
        if (to != null) _lanChosen.Add(to.Id);
        _lanAutoSend = to != null;
        _lanSends = null;
        _uploads?.Cancel();
        _files?.Cancel();
        _collapseTimer.Stop();
        // Stops zipping left from an earlier pick. That run then deletes its own zips.
        _lanZipCancel?.Cancel();
        _lanZipCancel = null;
        _lanZipping = null;
        var folders = paths.Where(Directory.Exists).ToList();
        // The zip task runs without being awaited. It appends to files, the same list held in
        // _lanFiles, and sets _lanZipping before its first await, so the SendWhenReady call below
        // waits for the zips.
        if (folders.Count > 0) _ = ZipForLanAsync(folders, files);
        Render();
        SendWhenReady();
    }

    private void SendWhenReady()
    {
        if (!_lanAutoSend || !CanSend()) return;
        // The flag is cleared first so that the automatic send fires at most once.
        _lanAutoSend = false;
        OnLanSend(this, new RoutedEventArgs());
    }

    /// <summary>把資料夾逐一壓縮成 ZIP 加入待傳檔案；空的或太大的資料夾會略過。</summary>
    private async Task ZipForLanAsync(List<string> folders, List<string> files)
    {
        // Each run owns its cancel source; comparing it with _lanZipCancel later shows whether
        // this run is still the current one.
        var cancel = new CancellationTokenSource();
        var zips = new List<string>();
        _lanZipCancel = cancel;
        _lanZips = zips;
        foreach (var folder in folders)
        {
            if (cancel.IsCancellationRequested) break;
            _lanZipping = FolderZip.Name(folder);
            _lanZipPercent = 0;
            Render();
            try
            {
                // Measure receives no token, so cancellation only takes effect through the check
                // that follows.
                var size = await Task.Run(() => FolderZip.Measure(folder, default), cancel.Token);
                if (cancel.IsCancellationRequested) break;
                // An empty folder counts as a failure, and an oversized one as skipped, like
                // oversized files.
                if (size.Files == 0) { _lanFolderFailed++; continue; }
                if (size.Bytes > Plan.LanFileBytes) { _lanSkipped++; continue; }
                var progress = new Progress<double>(v =>
                {
                    // Progress reported by a superseded run is ignored.
                    if (cancel != _lanZipCancel) return;
                    // v is a fraction; 0.456 becomes 45.
                    _lanZipPercent = (int)(v * 100);
                    FillLan();
                });
                var zip = await FolderZip.CreateAsync(folder, size.Bytes, progress, cancel.Token);
                zips.Add(zip);
                if (cancel.IsCancellationRequested) break;
                files.Add(zip);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) { _lanFolderFailed++; }
        }
        // A cancelled run deletes every zip it made. A run that is still current clears the
        // zipping state and retries the automatic send.
        if (cancel.IsCancellationRequested)
            zips.ForEach(FolderZip.Delete);
        else if (cancel == _lanZipCancel)
        {
            _lanZipping = null;
            Render();
            SendWhenReady();
        }
        // The field is cleared only if no newer run has already replaced it.
        if (cancel == _lanZipCancel) _lanZipCancel = null;
        cancel.Dispose();
    }

    /// <summary>讀不到大小時回傳 long.MaxValue。</summary>
    private static long SizeOf(string path)
    {
        // long.MaxValue makes an unreadable file fail the size limit in StartLanPick.
        try { return new FileInfo(path).Length; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return long.MaxValue; }
    }

    internal static long TotalSize(IEnumerable<string> files)
    {
        // Unreadable files are left out rather than counted as huge; files of 3 MB and 2 MB plus
        // one unreadable file sum to 5 MB.
        return files.Select(SizeOf).Where(n => n != long.MaxValue).Sum();
    }

    private void OnLanPeerClick(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox { Tag: LanPeerRow row } box) return;
        if (box.IsChecked == true) _lanChosen.Add(row.Peer.Id); else _lanChosen.Remove(row.Peer.Id);
        ShowPickButtons();
    }

    /// <summary>點一下行會切換是否選取。</summary>
    private void OnLanPeerRowClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: LanPeerRow row }) return;
        // Ignores hidden checkboxes, clicks that started on the checkbox itself (OnLanPeerClick
        // already handled those), and clicks made while a send is running.
        if (row.BoxVisibility != Visibility.Visible || e.OriginalSource is CheckBox || _lanSends != null) return;
        // Remove returns false when the peer was not chosen, so this line toggles the selection.
        if (!_lanChosen.Remove(row.Peer.Id)) _lanChosen.Add(row.Peer.Id);
        FillLan();
    }

    private void OnPickAll(object sender, RoutedEventArgs e)
    {
        var peers = Peers;
        // If every peer is already chosen the selection is cleared, otherwise all peers are added;
        // with no peers All is true, so it just clears.
        if (peers.All(p => _lanChosen.Contains(p.Id))) _lanChosen.Clear();
        else peers.ToList().ForEach(p => _lanChosen.Add(p.Id));
        FillLan();
    }

    private void ShowPickButtons()
    {
        var count = Peers.Count(p => _lanChosen.Contains(p.Id));
        // The count appears in the label only from two chosen peers up.
        LanSendButton.Content = count >= 2 ? Strings.Format(Strings.Lan_SendTo, count) : Strings.Lan_Send;
        LanSendButton.IsEnabled = CanSend();
        var peers = Peers;
        PickAllButton.Content = peers.Count > 0 && peers.All(p => _lanChosen.Contains(p.Id))
            ? Strings.Lan_ClearPick : Strings.Lan_SelectAll;
        PickAllButton.Visibility = Visible(_lanSends == null && peers.Count > 1);
    }

    /// <summary>
    /// Requires files or text, no zipping in progress, no send in progress, and at least one chosen
    /// peer that is still listed.
    /// </summary>
    private bool CanSend() => (_lanFiles is { Count: > 0 } || _lanText != null) && _lanZipping == null && _lanSends == null
                              && Peers.Any(p => _lanChosen.Contains(p.Id));

    /// <summary>傳送給所有選取的電腦；完成後短暫顯示結果。</summary>
    private async void OnLanSend(object sender, RoutedEventArgs e)
    {
        // The checks are repeated because the click can also come from SendWhenReady; _lanFiles
        // must be non-null even when sending text.
        if (!CanSend() || _lan is not { } lan || _lanFiles is not { } files) return;
        var peers = lan.Peers.Where(p => _lanChosen.Contains(p.Id)).ToList();
        // Each row starts as (peer, Waiting, not finished); the tuple's second item is the status
        // text and the third marks a final result.
        var sends = peers.ToDictionary(p => p.Id, p => (p, Strings.Lan_Waiting, false));
        var text = _lanText;
        if (text != null)
        {
            // The text path returns early, so the zip cleanup and result summary below are
            // skipped.
            _lanSends = sends;
            Render();
            await SendTextToPcsAsync(lan, peers, text, sends);
            return;
        }
        // The zips and total size are captured before awaiting, because EndLan may null these
        // fields during the send.
        var zips = _lanZips;
        var bytes = TotalSize(files);
        _lanSends = sends;
        Render();
        await Task.WhenAll(peers.Select(peer => SendToAsync(lan, peer, files, sends)));
        // Zips are deleted after every send ends, whatever the outcome.
        zips?.ForEach(FolderZip.Delete);
        // If EndLan or a newer send replaced _lanSends, the results are not shown.
        if (sends != _lanSends) return;
        var ok = sends.Values.Where(s => s.Item2 == Strings.Lan_Delivered).Select(s => s.p.Name).ToList();
        // The title is set only when every peer reports delivery: one peer gives its name, more
        // give a count. If 2 of 3 peers succeed the title stays null, but the celebration still
        // runs.
        _lanSentTitle = ok.Count == peers.Count
            ? ok.Count == 1 ? Strings.Format(Strings.Island_SentTo, ok[0]) : Strings.Format(Strings.Island_SentToMany, ok.Count)
            : null;
        _lanSentSize = Plan.Size(bytes);
        if (ok.Count > 0) CelebrateSend();
        // The timer is created once and reused; it calls EndLan after LanResultLinger.
        _lanDoneTimer ??= Timer(LanResultLinger, EndLan);
        _lanDoneTimer.Start();
    }

    /// <summary>傳給一台電腦，進度顯示在該行。</summary>
    private async Task SendToAsync(LanFileService lan, LanPeer peer,
        List<string> files, Dictionary<string, (LanPeer, string, bool)> sends)
    {
        // Progress 0.73 shows as "73%" and is not final.
        var progress = new Progress<double>(v => SetLanStatus(sends, peer.Id, $"{(int)(v * 100)}%", false));
        var result = await lan.SendAsync(peer, files, progress, CancellationToken.None);
        if (result == LanSendResult.Delivered) ActivityCompleted?.Invoke(Glyphs.LanDevice);
        SetLanStatus(sends, peer.Id, result switch
        {
            LanSendResult.Delivered => Strings.Lan_Delivered,
            LanSendResult.Declined => Strings.Lan_Declined,
            _ => Strings.Lan_Failed,
        }, true);
    }

    private void SetLanStatus(Dictionary<string, (LanPeer, string, bool)> sends, string id, string status, bool finished)
    {
        // Skips unknown ids, rows that already hold a final result (so late progress cannot
        // overwrite it), and unchanged text to avoid needless renders.
        if (!sends.TryGetValue(id, out var row) || row.Item3 || row.Item2 == status) return;
        sends[id] = (row.Item1, status, finished);
        // A stale dictionary is still updated, but it does not trigger a render.
        if (sends != _lanSends) return;
        Render();
    }

    private void OnLanCancel(object sender, RoutedEventArgs e) => EndLan();

    /// <summary>結束區網傳送並清掉狀態；有成功結果時留下短暫的提示。</summary>
    private void EndLan()
    {
        _lanDoneTimer?.Stop();
        // A success title moves into _sent with an expiry 2.6 seconds from now.
        if (_lanSentTitle is { } title)
        {
            _lanSentTitle = null;
            _sent = (title, _lanSentSize, DateTimeOffset.UtcNow + TimeSpan.FromSeconds(2.6));
        }
        _lanZipCancel?.Cancel();
        _lanZipCancel = null;
        _lanZipping = null;
        _lanAutoSend = false;
        // Zips are deleted here only when no send is running; otherwise OnLanSend deletes them
        // after the sends finish.
        if (_lanSends == null) _lanZips?.ForEach(FolderZip.Delete);
        _lanZips = null;
        _lanFiles = null;
        _lanText = null;
        _lanSends = null;
        _lanChosen.Clear();
        Render();
        CollapseUnlessHeld();
    }
}
