using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    private async Task ShareTextAsync(string text)
    {
        // The share client is taken before the first await, so this send keeps using the same
        // client even if the field changes while it runs.
        var share = _share;
        Render();
        CollapseUnlessHeld();

        // A null file always comes with a failure message from SendTextCoreAsync; the fallback
        // only guards the type.
        var (file, failure) = await SendTextCoreAsync(share, text);
        if (file is null)
        {
            FilesCard().ShowSendFailed(Quoted(text, 20), failure ?? Strings.Upload_Failed);
            return;
        }

        // Whether the link made it onto the clipboard is kept so the files card can say so; the
        // send counts as done either way.
        var copied = ClipboardRetry.TrySet(file.Url.AbsoluteUri);
        _sentFiles.Add(file);
        FillSentBadge();
        ActivityCompleted?.Invoke(ActivityName.TextSent);
        ShowSent(Strings.Text_Ready, Strings.Format(Strings.Text_Characters, Count(text.Length)));
        CelebrateSend();

        FilesCard().ShowSent(file, copied);
    }

    private static async Task<(SentFile? File, string? Failure)> SendTextCoreAsync(ShareClient share, string text)
    {
        try
        {
            var file = await share.SendTextAsync(text);
            return (file, null);
        }
        catch (ShareException e)
        {
            // Only a 429 answer gets its own rate-limit message; every other share error reads as
            // a plain upload failure.
            return (null, e.StatusCode == HttpStatusCode.TooManyRequests
                ? Strings.Upload_RateLimited
                : Strings.Upload_Failed);
        }
        catch (CryptographicException)
        {
            // An encryption failure is reported like a failed upload. Any other exception is not
            // caught and reaches the caller.
            return (null, Strings.Upload_Failed);
        }
    }

    /// <summary>
    /// Opens the send bench for the text, with the given PC ticked and sent to at once when there is one.
    /// </summary>
    private void StartLanText(string text, LanPeer? to)
    {
        _lanText = text;
        // Every piece of state from an earlier bench is reset, so nothing carries over into this
        // one.
        _lanSkipped = _lanFolderFailed = default;
        _lanFiles = [];

        _lanChosen.Clear();
        if (to is not null) _lanChosen.Add(to.Id);
        // Auto-send is only on when a PC was given, so opening the bench with no target waits for
        // the user to choose.
        _lanAutoSend = to is not null;

        // A null send map marks the bench as not sending yet; SendTextToPcsAsync compares against
        // this field to tell whether its bench is still current.
        _lanSends = null;

        // A gesture supersedes anything still pending.
        _uploads?.Cancel();
        _files?.Cancel();
        _collapseTimer.Stop();

        Render();
        SendWhenReady();
    }

    /// <summary>
    /// Copies the text to every PC that was ticked. All of them run at once, each marking its own
    /// row the moment its answer lands.
    /// </summary>
    private async Task SendTextToPcsAsync(LanFileService lan, List<LanPeer> peers, string text,
        Dictionary<string, (LanPeer Peer, string Status, bool Tone)> sends)
    {
        // The sends run at the same time, and each row's status is set as soon as its own answer
        // arrives, not after all of them finish.
        var results = await Task.WhenAll(peers.Select(async peer =>
        {
            var result = await lan.SendTextAsync(peer, text);
            var status = result switch
            {
                LanSendResult.Delivered => Strings.Text_Copied,
                LanSendResult.Declined => Strings.Lan_Declined,
                _ => Strings.Lan_Failed,
            };
            SetLanStatus(sends, peer.Id, status, finished: true);
            return (peer, result);
        }));

        // The bench moved on meanwhile: the late rows have no card left to speak up for themselves.
        if (!ReferenceEquals(sends, _lanSends) && _lanSends is not null) return;

        // The activity and the success chime ride together: any PC that took it.
        if (results.Any(r => r is { result: LanSendResult.Delivered }))
        {
            ActivityCompleted?.Invoke(ActivityName.LanFileSent);
            CelebrateSend();
        }

        (string title, bool tone) message;
        // With exactly one PC, the title names it directly. The tone flag is true for a decline or
        // a failure, so the pill shows as a warning.
        if (results is [var solo])
        {
            message = solo.result switch
            {
                LanSendResult.Delivered => (Strings.Format(Strings.Text_CopiedBy, solo.peer.Name), false),
                LanSendResult.Declined => (Strings.Format(Strings.Text_DeclinedBy, solo.peer.Name), true),
                _ => (Strings.Format(Strings.Shot_SendFailed, solo.peer.Name), true),
            };
        }
        else
        {
            // With several PCs, the outcomes are mapped onto capture results so the shared title
            // builder can sum them up.
            message = CaptureSentTitle(results.Select(r => (
                new CaptureRecipient(r.peer.Id, r.peer.Name, true, r.peer.Avatar, false, false, false, null),
                r.result == LanSendResult.Delivered ? CaptureOutcome.Delivered
                : r.result == LanSendResult.Declined ? CaptureOutcome.Declined
                : CaptureOutcome.Failed)).ToList(), null, null);
        }
        // The confirmation pill shows for 2.6 seconds.
        _sent = (message.title, Quoted(text, 14), DateTimeOffset.UtcNow + TimeSpan.FromSeconds(2.6));
        // A warning lasts exactly as long as the pill. A success clears any earlier warning.
        _sentWarnUntil = message.tone ? _sent.Value.Until : null;

        // The bench is only closed if it is still this send's own bench. Otherwise no other bench
        // is open and a redraw is enough.
        if (ReferenceEquals(sends, _lanSends)) EndLan();
        else Render();
    }
    #region Friends

    /// <summary>
    /// Opens the friend bench for the text, with nobody chosen yet.
    /// </summary>
    private void StartFriendText(string text)
    {
        _friendText = text;
        _friendFile = null;

        _friendChosen.Clear();

        // A gesture supersedes anything still pending.
        _uploads?.Cancel();
        _files?.Cancel();
        _collapseTimer.Stop();

        Render();
    }

    private async Task SendTextToFriendsAsync(string text, IReadOnlyList<FriendInfo> to)
    {
        Render();

        // The share field is read when the call is made, not captured when the friend bench
        // opened.
        var (file, failure) = await SendTextCoreAsync(_share, text);

        if (file is null)
        {
            FilesCard().ShowSendFailed(Quoted(text, 20), failure ?? Strings.Upload_Failed);
            return;
        }

        // The text is uploaded once, and every chosen friend gets the same share code.
        foreach (var friend in to)
        {
            FriendFileSendRequested?.Invoke(friend.Uid, file.Code);
        }

        _sentFiles.Add(file);
        FillSentBadge();
        ActivityCompleted?.Invoke(ActivityName.TextSent);

        // The quoted text goes under the title, so the user sees what actually went.
        var title = to.Count == 1
            ? Strings.Format(Strings.Island_SentTo, (to[0].Name ?? Strings.Friends_Unnamed).Split(' ')[0])
            : Strings.Format(Strings.Friends_SentToMany, to.Count);
        // With one friend, only the part of the name before the first space is shown. An unnamed
        // friend falls back to the generic label.
        ShowSent(title, Quoted(text, 14));

        CelebrateSend();
    }
    #endregion
    #region Text bodies

    /// <summary>Collapses line breaks and runs of spaces, then caps the length with an ellipsis.</summary>
    internal static string Excerpt(string text, int max)
    {
        // Runs of spaces or tabs become one space, and a line break takes the whitespace around it
        // with it.
        var oneLine = Regex.Replace(text, @"[^\S\n]+|\s*\n\s*", " ").Trim();
        // Example: Excerpt("ab cd", 4) cuts to "ab ", trims to "ab", and returns "ab…". A max
        // below 1 makes the range invalid.
        return oneLine.Length <= max ? oneLine : oneLine[..(max - 1)].TrimEnd() + "\u2026";
    }

    /// <summary>A confirmation quoting what was sent, in curly quotes.</summary>
    internal static string Quoted(string text, int max) => "“" + Excerpt(text, max) + "”";

    /// <summary>The current culture's digit grouping, so "1,200" reads as it would anywhere.</summary>
    internal static string Count(int n) => n.ToString("N0", Strings.Culture ?? CultureInfo.CurrentUICulture);

    /// <summary>The address the text holds, when the text is nothing but that address.</summary>
    internal static Uri? SoleLink(string text)
    {
        // The whole trimmed text must be one http, https or ftp address with no whitespace inside,
        // and it must also parse as an absolute URI.
        return Regex.IsMatch(text.Trim(), @"\A(https?|ftp):\/\/\S+\z", RegexOptions.IgnoreCase)
            && Uri.TryCreate(text.Trim(), UriKind.Absolute, out var link)
            ? link : null;
    }
    #endregion
    #region Small things

    /// <summary>
    /// The tools notice is recognised by the sent pill's expiry matching the notice's own expiry,
    /// so a later pill with a different expiry is not treated as the notice.
    /// </summary>
    private bool ToolsNotice => _sent is { } s && s.Until == _toolsNoticeUntil;

    // The zone shows while tools are carried over the island and no text is being dragged.
    private bool ToolsZoneShown => _uploadHover && !_draggingText && _toolsDrag is not null;

    private bool ToolsStripOpen => ToolsZoneShown && _toolsTarget && _uploadProgress is null;

    public event Func<string, IReadOnlyList<string>, bool, bool>? ToolsRequested;

    public event Action? ToolsWindowRequested;

    private void InitToolsEntry()
    {
        // A click on the sent pill while it shows the tools notice opens the tools in a window.
        SentView.MouseLeftButtonUp += (_, e) =>
        {
            // A click opens the tools window only while the pill is showing the tools notice;
            // other pills ignore it here.
            if (!ToolsNotice) return;

            ToolsWindowRequested?.Invoke();
            e.Handled = true;
        };
    }

    private void FillToolsZone()
    {
        var open = ToolsZoneShown;
        ToolsZone.Visibility = Visible(open);
        // A star width of 0 collapses the column, so the hidden zone takes no room.
        ToolsColumn.Width = new GridLength(open ? 1 : 0, GridUnitType.Star);

        ToolsIcon.Data = Icons.Get(IconName.Wrench);
        ToolsTitle.Text = Strings.Tools_Title;
        ToolsHint.Text = _toolsDrag?.Hint ?? string.Empty;
        // While the strip is open, the zone is announced with its number of options; otherwise it
        // is announced with the names of the carried files.
        AutomationProperties.SetName(ToolsZone, ToolsStripOpen
            ? Strings.Format(Strings.Tools_Options, _toolsDrag!.Targets.Count)
            : Strings.Format(Strings.Tools_ZoneName, string.Join(", ", _toolsFiles.Select(System.IO.Path.GetFileName))));
        Highlight(ToolsZone, ToolsFill, ToolsFrame, ToolsIcon, open && _toolsTarget);
    }

    /// <summary>
    /// Fills the bookmark strip with a card for each target of the carried files. A fresh call, or
    /// a change in the number of targets, rebuilds the cards; every call updates their states.
    /// </summary>
    private void FillToolsStrip(bool fresh)
    {
        var tools = _toolsDrag;
        if (tools is null) return;

        BookmarkDropLabel.Text = Strings.Tools_DropOnOne;
        BookmarkScrollHint.Text = Strings.Tools_OpensInWindow;
        AutomationProperties.SetName(ToolsCards, Strings.Format(Strings.Tools_Options, tools.Targets.Count));

        if (fresh || _toolsCards.Count != tools.Targets.Count)
        {
            // Sized to the cards, but never narrower than the bay; every reveal starts at the left edge.
            var cardWidth = tools.Targets.Count >= 4 ? 174 : tools.Targets.Count == 3 ? 236 : 0;
            // Example: 4 cards need 4×174 + 3×10 = 726, and 3 cards need 3×236 + 2×10 = 728. With
            // one or two cards the card width is 0, so the bay width DropWidth − 36 applies.
            ToolsCards.Width = Math.Max(DropWidth - 36, tools.Targets.Count * cardWidth + (tools.Targets.Count - 1) * 10);

            ToolsCardsScroll.ScrollToHorizontalOffset(0);
            ToolsCards.Children.Clear();
            ToolsCards.ColumnDefinitions.Clear();
            _toolsCards.Clear();

            // Free uses are refreshed when stale, so the cards show the current state.
            FreeToolUses.RefreshIfStaleAsync();
            // One timestamp is taken for all cards, so every next-use text is measured from the
            // same moment.
            var now = DateTimeOffset.Now;

            for (var i = 0; i < tools.Targets.Count; i++)
            {
                var target = tools.Targets[i];

                // A premium tool on a limited plan is either offline, used up for now, or still free to use.
                var premium = FreeToolUses.Limited && FreeToolUses.IsPremiumTool(target.Id) && !target.Locked;
                // Offline wins over used up. A tool is only counted as used up when the state can
                // be checked.
                var offline = premium && FreeToolUses.Offline;
                var used = premium && !offline && FreeToolUses.IsUsedUp(target.Id);
                // Only exactly four cards use the dense layout. Five or more keep the larger
                // sizes, at 174 wide each.
                var dense = tools.Targets.Count == 4;
                ToolsCards.ColumnDefinitions.Add(new ColumnDefinition());
                // A 5 margin on each inner side gives the 10 gap that the width formula allows
                // between cards.
                var card = new Border
                {
                    Height = 88,
                    CornerRadius = new CornerRadius(18),
                    Padding = new Thickness(dense ? 10 : 12),
                    Margin = new Thickness(i == 0 ? 0 : 5, 0, i == tools.Targets.Count - 1 ? 0 : 5, 0),
                    BorderThickness = new Thickness(1.5),
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new ScaleTransform(),
                };

                // The catalogue's icon for the tool, the wrench where there is none.
                var iconData = target.Id is { } id
                    ? ToolsCatalog.All.FirstOrDefault(t => t.Id == id)?.Icon ?? IconName.Wrench
                    : IconName.Wrench;
                // A target with no id gets only the outlined tile.
                var art = EntryArt(iconData, dense ? 40 : 56, dense ? 12 : 16, target.Id is null,
                    dense ? 20 : 26, 1.8);
                art.Margin = new Thickness(0, 0, dense ? 8 : 12, 0);
                DockPanel.SetDock(art, Dock.Left);

                var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                var name = ToolsVisual.Text(target.Name, dense ? 13 : 13.5, Theme.Ink, FontWeights.Bold);
                var sub = ToolsVisual.Text(target.Sub, 11.5, Theme.InkSoft);
                sub.Margin = new Thickness(0, 3, 0, 0);
                sub.MaxHeight = NotchHeight;
                sub.TextTrimming = TextTrimming.CharacterEllipsis;
                stack.Children.Add(name);
                if (used || offline)
                {
                    var note = ToolsVisual.Text(offline
                        ? Strings.Tools_NeedsConnection
                        : Strings.Format(Strings.Tools_FreeAgain, FreeToolUses.NextUseText(now, true)),
                        11.5, offline ? Theme.InkSoft : Theme.Hairline, FontWeights.SemiBold);
                    note.MaxHeight = NotchHeight;
                    note.TextTrimming = TextTrimming.CharacterEllipsis;
                    var flag = ToolsVisual.Glyph(offline ? IconName.Wifi : IconName.Clock,
                        offline ? Theme.InkSoft : Theme.Hairline, ZoneGap, 2, 5);
                    flag.VerticalAlignment = VerticalAlignment.Top;
                    flag.Margin = new Thickness(0, 2, 5, 0);
                    stack.Children.Add(new DockPanel { Margin = new Thickness(0, 3, 0, 0), Children = { flag, note } });
                }
                else
                {
                    stack.Children.Add(sub);
                }
                if (target.Start && !target.Locked && !used && !offline)
                {
                    // A small pointer before the starts-now line.
                    var badge = new Path
                    {
                        Data = Icons.Get(IconName.Cursor),
                        Width = 8, Height = 8, Stretch = Stretch.Uniform,
                        Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center,
                    };
                    badge.SetResourceReference(Shape.FillProperty, Theme.Accent);
                    var start = ToolsVisual.Text(Strings.Tools_StartsNow, 11, Theme.Accent, FontWeights.Bold);
                    start.TextWrapping = TextWrapping.NoWrap;
                    stack.Children.Add(new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 3, 0, 0),
                        Children = { badge, start },
                    });
                    // When the starts-now line is shown, the sub line is capped at one short line
                    // so the card keeps its height of 88.
                    sub.MaxHeight = 16;
                }

                // The contents do not take hits, so pointer tracking always lands on the card
                // border itself.
                var kids = new DockPanel { IsHitTestVisible = false };
                kids.Children.Add(art);
                kids.Children.Add(stack);

                // A premium tool wears the badge in the card's corner.
                if (premium)
                {
                    name.Margin = new Thickness(0, 0, PillTop, 0);
                    // The padding is subtracted so the badge sits 6.5 from the card's edge
                    // whatever the padding is.
                    var inset = 6.5 - card.Padding.Top;
                    var layered = new Grid { IsHitTestVisible = false };
                    layered.Children.Add(kids);
                    layered.Children.Add(new PremiumBadge
                    {
                        Width = 16, Height = 15, Still = true,
                        HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(0, inset, inset, 0),
                    });
                    card.Child = layered;
                }
                else
                {
                    card.Child = kids;
                }

                Grid.SetColumn(card, i);
                ToolsCards.Children.Add(card);
                _toolsCards.Add((card, art, sub));
                AutomationProperties.SetName(card, target.Locked
                    ? Strings.Format(Strings.Tools_Unavailable, target.Name, target.Sub)
                    : offline
                        ? Strings.Format(Strings.Tools_PremiumOfflineName, target.Name + ", " + target.Sub)
                    : used
                        ? Strings.Format(Strings.Tools_PremiumUsedName, target.Name, FreeToolUses.NextUseText(now, false)) + ", " + Strings.Tools_PremiumDropName
                        : (premium ? Strings.Format(Strings.Tools_PremiumLeft, target.Name + ", " + target.Sub) : target.Name + ", " + target.Sub)
                        + (target.Start ? ", " + Strings.Tools_StartsNow : string.Empty));
            }

            // A lone card gets an empty column beside it, so it takes only half the row.
            if (tools.Targets.Count == 1)
            {
                // The extra column has star width like the card's own column, which splits the row
                // in half.
                ToolsCards.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        // After a rebuild the card list and the target list have the same length, so indexes match
        // one to one.
        for (var i = 0; i < _toolsCards.Count; i++)
        {
            var (card, art, sub) = _toolsCards[i];
            var locked = tools.Targets[i].Locked;
            SetWhy(sub, locked);
            // A locked card is never shown as hot, even while the pointer is over it.
            CardState(card, art, _toolsHot == i && !locked, locked, animate: false);
        }

        // Entrance: the strip glides in and the cards follow one after another, or simply fade in
        // when motion is off.
        if (!fresh) return;

        BookmarkStrip.Visibility = Visibility.Visible;
        ToolsVisual.Enter(BookmarkStrip, 0, 8, 400, 0);
        for (var i = 0; i < _toolsCards.Count; i++)
        {
            // Cards are staggered by 60 ms each; the fourth card starts 180 ms in.
            if (Motion.Enabled) TargetIn(_toolsCards[i].Card, i * 60);
            else _toolsCards[i].Card.BeginAnimation(OpacityProperty,
                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
        }
    }
    #endregion
    #region Strip cards and lens tracking

    /// <summary>The icon tile of a tool card: filled, or only outlined where the tool has no entry of its own.</summary>
    internal static Border EntryArt(string icon, double size, double radius, bool outline = false,
        double glyph = 20, double stroke = 1.8)
    {
        var art = ToolsVisual.Icon(icon, size, Theme.Ink, glyph, stroke);
        art.CornerRadius = new CornerRadius(radius);
        art.Margin = new Thickness(0);
        art.SetResourceReference(Border.BackgroundProperty, outline ? Theme.TileOutline : Theme.TileFill);
        if (outline)
        {
            // The local transparent background overrides the resource fill, leaving only a border
            // in the fill colour.
            art.Background = Brushes.Transparent;
            art.SetResourceReference(Border.BorderBrushProperty, Theme.TileFill);
            art.BorderThickness = new Thickness(1.5);
        }
        return art;
    }

    /// <summary>
    /// Tracks the card under the pointer in the bookmark's row, and shows the scroll arrows while
    /// the pointer is near an edge of a row that scrolls.
    /// </summary>
    private void TrackToolsCards(DragEventArgs e)
    {
        // Arrows point left or right within 40 px of an edge, and only when the row has width left
        // to scroll.
        var p = e.GetPosition(ToolsCardsScroll);

        // Under the bookmark this row scrolls sideways: arrows show while there is a second page,
        // the wash where the page edge is.
        SetStripScroll(
            ToolsCardsScroll.ScrollableWidth <= 0 ? 0 : p.X < 40 ? -1 : p.X > ToolsCardsScroll.ActualWidth - 40 ? 1 : 0,
            ToolsCardsScroll);
        // FindIndex gives −1 when the pointer is over no card, which clears the hot card.
        var next = _toolsCards.FindIndex(c =>
        {
            var q = e.GetPosition(c.Card);
            return q.X >= 0 && q.Y >= 0 && q.X <= c.Card.ActualWidth && q.Y <= c.Card.ActualHeight;
        });
        // The window is only redrawn when the hot card changes, not on every drag move.
        if (next == _toolsHot) return;

        _toolsHot = next;
        Render();
    }
    #endregion
}
