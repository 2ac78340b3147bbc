/*
 * Drives the island window's send area, phone panel, agent usage strip and friend-garden visits
 * from fields it shares with the rest of the window. FillUpload reads the send, drag, progress and
 * receipt state and picks one title and hint for the drop zone. RefreshUsage starts the Codex and
 * Claude reads together, rate-limits each with its own flag and timestamp, and stores results that
 * FillUsage turns into cards. A visit starts in OpenVisit, which raises GardenVisitRequested.
 * ShowVisit and OnNudgeAnswer accept answers only for the current target, TickVisit handles
 * timeouts and expiring notes, and EndVisit clears the visit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    private void FillUpload()
    {
        FillLan();
        var cloudLocked = CloudLocked;
        // A held folder is named through FolderZip.Name and a held file by its file name. With
        // nothing held, the generic drop title is shown.
        DropHeader.Text = _sendFile is { } held ? Strings.Format(Strings.Drop_Header, Directory.Exists(held) ? FolderZip.Name(held) : System.IO.Path.GetFileName(held)) : Strings.Upload_DropTitle;
        // The size shows only for an existing file; a folder path fails File.Exists, so its size
        // stays empty.
        DropSize.Text = _sendFile is { } file && File.Exists(file) ? Plan.Size(SizeOf(file)) : string.Empty;
        FillTextHeader();
        // Branch order sets priority: dragged text beats any cloud lock, the video-only lock beats
        // the plain lock, and a held video beats a held plain file.
        if (_draggingText)
        {
            UploadTitle.Text = Strings.Drop_ShareCode;
            UploadHint.Text = Strings.Text_ShareHint;
        }
        else if (cloudLocked && _videoPremiumOnly)
        {
            UploadTitle.Text = Strings.Premium_VideoOnly;
            UploadHint.Text = Strings.Premium_VideoLinks;
        }
        else if (cloudLocked)
        {
            UploadTitle.Text = Strings.Premium_TooBig;
            UploadHint.Text = Strings.Format(Strings.Premium_CloudLimit, Plan.Size(500000000L), Plan.Size(2000000000L));
        }
        else if (_sendFile != null && _sendVideo)
        {
            UploadTitle.Text = Strings.Video_DropTitle;
            UploadHint.Text = Strings.Format(Strings.Video_DropHint, Plan.Size(500000000L));
        }
        else if (_sendFile != null)
        {
            UploadTitle.Text = Strings.Drop_ShareCode;
            UploadHint.Text = Strings.Format(Strings.Drop_ShareLimit, Plan.Size(500000000L), Plan.Size(2000000000L));
        }
        else
        {
            UploadTitle.Text = Strings.Upload_DropZone;
            // Shifting by 20 turns bytes into whole mebibytes and drops the remainder. For
            // example, 15,000,000 >> 20 gives 14.
            UploadHint.Text = Strings.Format(Strings.Upload_DropHint, ImageUploads.MaxPerDrop, Plan.ImageBytes >> 20);
        }
        // The progress block runs only while _uploadProgress holds a (done, all) pair.
        if (_uploadProgress is var (done, all))
        {
            // File and story sends report through _sendPercent, and image batches use done/all. An
            // all of 0 yields 0 instead of a NaN fraction. For example, done 2 and all 5 gives
            // 0.4, which shows as 40.
            var part = _sendFile != null || _sendingStory ? _sendPercent / 100.0 : all == 0 ? 0.0 : (double)done / all;
            SendTitle.Text = _sendTitle ?? (_sendFile is { } dropped
                ? Strings.Format(_zipping ? Strings.Folder_Zipping : Strings.File_Sending, _zipping ? FolderZip.Name(dropped) : System.IO.Path.GetFileName(dropped))
                : Strings.Format(Strings.Upload_Progress, Math.Min(done + 1, all), all));
            SendPercent.Text = $"{(int)Math.Round(part * 100)}{IslandUnits.Percent}";
            // Clamping keeps the dash offset between 0 and SendRingDash, so a percent above 100
            // cannot push the offset negative. A part of 0.25 leaves 75% of the dash as offset.
            SendRing.BeginAnimation(Shape.StrokeDashOffsetProperty, Motion.To(SendRingDash * (1 - Math.Clamp(part, 0, 1)), 200));
        }
        if (_sent is { } sent)
        {
            SentTitle.Text = sent.Title;
            SentSize.Text = sent.Size;
            // A receipt is quiet when its Until equals _sentWarnUntil. For the dot colour, the
            // error state outranks quiet, and quiet outranks success.
            var quiet = sent.Until == _sentWarnUntil;
            var error = SentError;
            SentDot.SetResourceReference(Shape.FillProperty, error ? IslandUiKeys.BrushReceiptError : quiet ? IslandUiKeys.BrushReceiptRescue : IslandUiKeys.BrushSuccess);
            if (error)
            {
                SentBang.SetResourceReference(TextBlock.ForegroundProperty, IslandUiKeys.BrushOnReceiptError);
            }
            else
            {
                SentBang.Foreground = Brushes.White;
                // The accessible name is cleared only on the non-error path; the error path leaves
                // whatever name was set.
                AutomationProperties.SetName(SentView, string.Empty);
            }
            SentSize.HorizontalAlignment = error ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            // The tick and the bang are mutually exclusive: the bang shows for quiet or error
            // receipts, and the tick for everything else.
            SentTickPath.Visibility = Visible(!quiet && !error);
            SentBang.Visibility = Visible(quiet || error);
        }
        FillStoryPills();
        FillToolsNotice();
    }
    private bool HubOpen => _hub?.IsOpen == true;

    private void InitHubUi()
    {
        _hub?.Localize();
        _phone?.Localize();
    }

    private void FillHubCountdowns()
    {
        // The hub ticks whenever it exists, but the phone panel ticks only while it is open.
        _hub?.Tick();
        if (PhoneOpen) _phone!.Tick();
    }

    private void CloseHub() => _hub?.Close();

    /// <summary>"拿手机就能送"那张面板开着。</summary>
    private bool PhoneOpen => _phone?.IsOpen == true;

    /// <summary>手机那一格的点击——直接把面板展开。</summary>
    private void OnPhoneClick(object sender, RoutedEventArgs e)
    {
        // Opening the panel needs both a share service and an OpenInbox delegate; without either,
        // the click does nothing.
        if (_share is null || OpenInbox is not { } open)
        {
            return;
        }

        OpenPhone(open);
    }

    /// <summary>把手机面板展开。</summary>
    private void OpenPhone(Func<Task<Inbox>> openInbox)
    {
        // Any running upload, file send and offer card are cancelled, and the collapse timer is
        // stopped, before the panel takes over.
        _uploads?.Cancel();
        _files?.Cancel();
        _offerCard?.Cancel();
        _collapseTimer.Stop();
        // The panel is created once and reused, so its event handlers are attached only on first
        // creation.
        if (_phone is null)
        {
            _phone = new PhonePanel { ReceivedHost = this };
            _phone.Activity += name => ActivityCompleted?.Invoke(name);
            // When the panel closes, it hands back its offers through ClosePhone and the island
            // then acts as hovered before re-rendering and possibly collapsing.
            _phone.Closed += () => { ClosePhone(); _hovering = true; Render(); CollapseUnlessHeld(); };
            PhoneView.Content = _phone;
        }
        _phone.Open(openInbox);
        // QR-delivered offers move from the island's list into the panel. ToList snapshots them so
        // removing from _offers does not break the enumeration.
        foreach (var offer in _offers.Where(o => o.ViaQr).ToList())
        {
            _offers.Remove(offer);
            _phone.Show(offer);
        }
        Render();
    }

    /// <summary>把手机面板收起来。</summary>
    private void ClosePhone()
    {
        if (_phone is not { IsOpen: true } phone) return;
        // Offers the panel still held when it closed go back through ReceiveLanOffer. A panel that
        // is already closed is skipped by the guard.
        foreach (var offer in phone.Close()) ReceiveLanOffer(offer);
    }

    public void InboxUploading(string from) => _phone?.SetUploading(from);

    /// <summary>
    /// OfType drops the null readings, so the list holds zero to two entries, with Claude first.
    /// </summary>
    private IReadOnlyList<AgentUsage> Usage => new[] { _claudeUsage, _codexUsage }.OfType<AgentUsage>().ToList();

    private bool UsageShown => _tab == IslandTab.Now && Usage.Count > 0;

    /// <summary>读一趟用量。<paramref name="opening" /> 只有岛被点开那一下为真。</summary>
    private async void RefreshUsage(bool opening)
    {
        // Each source is read only when no read of it is in flight and its interval has passed.
        // Codex uses a different interval on opening. Both reads are started before either is
        // awaited, so they run concurrently.
        var at = DateTimeOffset.UtcNow;
        Task<AgentUsage?>? codex = null, claude = null;
        if (!_codexReading && at - _codexReadAt >= (opening ? CodexOnOpen : CodexWhileOpen))
        {
            _codexReading = true;
            codex = Task.Run(() => CodexUsage.Read(CodexUsage.DefaultHome, at));
        }

        if (!_claudeReading && at - _claudeReadAt >= ClaudeEvery)
        {
            _claudeReading = true;
            claude = ClaudeUsage.FetchAsync(UsageHttp, ClaudeUsage.DefaultCredentials, at);
        }

        if (codex is not null)
        {
            var read = await Settle(codex);
            // The timestamp is taken after the read finishes, so the next interval counts from
            // completion.
            at = DateTimeOffset.UtcNow;
            _codexReading = false;
            _codexReadAt = at;
            // Render runs only when the reading differs from the stored one.
            if (read != _codexUsage)
            {
                _codexUsage = read;
                Render();
            }
        }

        if (claude is not null)
        {
            var reading = await Settle(claude);
            at = DateTimeOffset.UtcNow;
            _claudeReading = false;
            _claudeReadAt = at;
            if (reading != _claudeUsage)
            {
                _claudeUsage = reading;
                Render();
            }
        }
    }

    private static async Task<AgentUsage?> Settle(Task<AgentUsage?> read)
    {
        // A failed read becomes null. This lets the reading flag and timestamp still reset, and
        // the shown usage for that agent is cleared.
        try { return await read; } catch (Exception) { return null; }
    }

    private void FillUsage()
    {
        // Reset countdowns in the cards are computed against this single local time.
        List<UsageCard> cards = [.. Usage.Select(usage => Card(usage, DateTimeOffset.Now))];
        UsageStrip.Visibility = Visible((cards.Count > 0));
        // 画面没变就不重设 ItemsSource。
        var key = UsageKey(cards);
        if (key != _usageShownKey) { _usageShownKey = key; UsageStrip.ItemsSource = cards; }
    }

    /// <summary>
    /// The key combines each card's text form with its gauges, so an unchanged strip keeps its
    /// existing ItemsSource.
    /// </summary>
    internal static string UsageKey(IEnumerable<UsageCard> cards) => string.Join(Separator, cards.Select(card => card + Field + string.Join(GaugeSeparator, card.Gauges)));

    private UsageCard Card(AgentUsage usage, DateTimeOffset now)
    {
        var name = AgentLabel(usage.Agent);
        // Counts only sessions of this agent in the Working state. When none are working, the
        // active label is empty.
        var active = _snapshot.Sessions.Count(s => s.Agent == usage.Agent && s.State is AgentSessionState.Working);
        List<UsageGauge> gauges = [];
        if (usage.FiveHour is { } five) gauges.Add(Gauge(name, Strings.Usage_FiveHour, Strings.Usage_FiveHourLong, five, now));
        if (usage.Week is { } week) gauges.Add(Gauge(name, Strings.Usage_Week, Strings.Usage_WeekLong, week, now));
        return new UsageCard(usage.Agent, name, active > 0 ? Strings.Format(Strings.Usage_Active, active) : string.Empty, gauges);
    }

    private UsageGauge Gauge(string name, string label, string longLabel, UsageWindow window, DateTimeOffset now)
    {
        // The left percentage is rounded to an integer. For example, 40 makes the first dash 40%
        // of RingLength. The gap of RingLength + 1 exceeds the ring, so the dash is drawn once.
        var left = (int)Math.Round(window.LeftPercent);
        var until = window.ResetsAt - now;
        var reset = ResetText(until, window.ResetsAt.ToLocalTime(), CultureInfo.CurrentCulture);
        // Only resets less than a day away get the "resets in" wording; farther resets show the
        // date text alone.
        var brief = until < TimeSpan.FromDays(1) ? Strings.Format(Strings.Usage_ResetsIn, reset) : reset;
        return new UsageGauge(label, reset, $"{left}{IslandUnits.Percent}", [RingLength * left / 100, RingLength + 1],
            (Brush)FindResource(RingKey(left)),
            Strings.Format(Strings.Usage_Tip, name, longLabel, left, brief));
    }

    /// <summary>
    /// Thresholds: a left value below 10 uses amber, 10 to 29 uses light amber, and 30 or more uses
    /// white. For example, 9 is amber, 10 is light amber and 30 is white.
    /// </summary>
    internal static string RingKey(int left) => left >= 10 ? (left >= 30 ? IslandUiKeys.BrushUsageWhite : IslandUiKeys.BrushUsageAmberLight) : IslandUiKeys.BrushUsageAmber;

    /// <summary>
    /// A reset a day or more away shows the local date. From one hour up it shows hours plus
    /// two-digit minutes, so 2h5m becomes 2, Hour, 05, Minute. Below an hour it shows minutes with
    /// a floor of 1, so 30 seconds or an overdue reset shows 1.
    /// </summary>
    internal static string ResetText(TimeSpan untilReset, DateTimeOffset localResetAt, CultureInfo culture) => untilReset >= TimeSpan.FromDays(1)
        ? localResetAt.ToString(IslandUnits.Usage.ResetDate, culture)
        : untilReset.TotalHours >= 1
            ? string.Create(culture, $"{(int)untilReset.TotalHours}{IslandUnits.Hour}{untilReset.Minutes:00}{IslandUnits.Minute}")
            : string.Create(culture, $"{Math.Max(1, untilReset.Minutes)}{IslandUnits.Minute}");

    private VisitView CurrentVisitView()
    {
        // With no visit yet, the result is Failed or Opening unless _friends reports Connected
        // false, which gives Offline. A null _friends counts as not offline. A visit that is Off
        // gives NotShared, and a visit without a garden gives NoGarden.
        if (_visit is not { Garden: not null })
        {
            return _visit?.Off == true ? VisitView.NotShared
                : _visit is null ? (_friends is not { Connected: false } ? _visitFailed ? VisitView.Failed : VisitView.Opening : VisitView.Offline)
                : VisitView.NoGarden;
        }

        return VisitView.Shown;
    }

    public event Action<string>? GardenVisitRequested;

    private void OnFriendsGarden(object sender, RoutedEventArgs e)
    {
        // The picked friend is found by _friendPicked, and nothing opens if that friend has no
        // garden.
        var picked = _friends?.List.FirstOrDefault(f => f.Uid == _friendPicked);
        if (picked?.Garden is not null) OpenVisit(picked);
    }

    private Button VisitPot(FriendInfo friend, FriendGarden garden, bool muted)
    {
        var thirsty = garden.Today == MeldeRio.Windows.Core.Share.GardenPace.Thirsty;
        // The first name is the text before the first space, with the unnamed label used when the
        // name is null.
        var firstName = (friend.Name ?? Strings.Friends_Unnamed).Split(' ')[0];
        var tip = Strings.Format(thirsty ? Strings.Visit_TipThirsty : Strings.Visit_Tip, firstName);
        // The pot is drawn at 20×20 with high-quality scaling, and muted pots are shown at 0.55
        // opacity.
        var pot = new Image { Source = GardenSprites.Pot(garden.Stage, thirsty), Width = 20, Height = 20 };
        RenderOptions.SetBitmapScalingMode(pot, BitmapScalingMode.HighQuality);
        var button = new Button
        {
            Style = (Style)FindResource(IslandUiKeys.VisitPot),
            Content = pot,
            ToolTip = tip,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 2),
            Opacity = muted ? 0.55 : 1
        };
        AutomationProperties.SetName(button, tip);
        button.Click += (_, _) => OpenVisit(friend);
        return button;
    }

    private void FillFriendsGardenButton(FriendInfo picked)
    {
        // Without a garden the host is hidden and the rest is skipped.
        FriendsGardenHost.Visibility = Visible(picked.Garden is not null);
        if (picked.Garden is not { } garden) return;
        var thirsty = garden.Today == MeldeRio.Windows.Core.Share.GardenPace.Thirsty;
        var tip = Strings.Format(thirsty ? Strings.Visit_TipThirsty : Strings.Visit_Tip, (picked.Name ?? Strings.Friends_Unnamed).Split(' ')[0]);
        FriendsGardenText.Text = Strings.Visit_Button;
        FriendsGardenButton.ToolTip = tip;
        AutomationProperties.SetName(FriendsGardenButton, tip);
        FriendsGardenDrop.Visibility = Visible(thirsty);
    }

    private void OpenVisit(FriendInfo friend)
    {
        // All visit state resets here, and _visitAsked starts the timeout that TickVisit checks.
        // The answer arrives later through ShowVisit.
        _visitTarget = (friend.Uid, friend.Name ?? Strings.Friends_Unnamed, friend.Avatar);
        _visit = null;
        _visitFailed = false;
        _visitNote = null;
        _visitNudging = false;
        _visitAsked = DateTimeOffset.UtcNow;
        _tab = IslandTab.Garden;
        _gardenDirty = true;
        GardenVisitRequested?.Invoke(friend.Uid);
        Render();
    }

    public void ShowVisit(GardenVisit visit)
    {
        if (_visitTarget?.Uid != visit.Uid) return; // 人已经在看下一份了，这份迟到的不该落到画面上
        _visit = visit;
        _visitFailed = false;
        _gardenDirty = true;
        Render();
    }

    public void OnNudgeAnswer(FriendsMessage message)
    {
        // Answers are handled only while a visit target exists; anything for another uid returns
        // without re-rendering.
        if (_visitTarget is not var (uid, _, _)) return;
        switch (message)
        {
            case NudgeResult nudge when nudge.To == uid:
                _visitNudging = false;
                // The with-expression copies the visit and changes only NudgedAt.
                if (_visit is { } current) _visit = current with { NudgedAt = nudge.At };
                // A sent nudge picks its note by Seen (true, false or unknown), and the note
                // expires VisitNoteFor after now. An unsent nudge clears the note.
                _visitNote = nudge.Sent
                    ? (nudge.Seen is true ? IslandUnits.NudgeNote.NudgedSeen : nudge.Seen is false ? IslandUnits.NudgeNote.NudgedUnseen : IslandUnits.NudgeNote.Nudged, DateTimeOffset.UtcNow + VisitNoteFor)
                    : null;
                break;
            // The visit is rebuilt from the uid and keeps the earlier NudgedAt. This case must
            // come before the general FriendsError case, or that case would catch it first.
            case FriendsError { Code: StoryCodes.FriendsAccessRequired } error when error.To == uid:
                _visitNudging = false;
                _visit = new GardenVisit(uid, null, null, false, _visit?.NudgedAt);
                break;
            case FriendsError error when error.To == uid:
                _visitNudging = false;
                break;
            default: return; // 不是这一位的回嘴
        }

        _gardenDirty = true;
        Render();
    }

    private void TickVisit(DateTimeOffset now)
    {
        if (!Visiting) return;
        var changed = false;
        // The timeout marks the visit failed once; _visitFailed prevents repeat changes.
        if (_visit is null && !_visitFailed && now - _visitAsked >= VisitTimeout)
        {
            _visitFailed = true;
            changed = true;
        }

        if (_visitNote is { Until: var until } && now >= until)
        {
            _visitNote = null;
            changed = true;
        }
        // A tick that falls within one second after NudgeGap has elapsed forces one refill.
        if (_visit?.NudgedAt is { } nudged && now - nudged >= NudgeGap && now - nudged < NudgeGap + TimeSpan.FromSeconds(1)) changed = true;
        // Changes are painted only while the garden is shown.
        if (changed && _gardenShown) FillVisit();
    }

    private void EndVisit()
    {
        // EndVisit does not render; callers such as OnVisitBack do that afterwards.
        if (!Visiting) return;
        _visitTarget = null;
        _visit = null;
        _visitNote = null;
        EndSnapshotPill();
        GardenTab.Content = Strings.Garden_Tab;
        _gardenDirty = true;
    }

    private void OnVisitBack(object sender, RoutedEventArgs e)
    {
        EndVisit();
        Render();
    }

    private void OnVisitRetry(object sender, RoutedEventArgs e)
    {
        if (_visitTarget is not var (uid, _, _)) return;
        // Resetting _visitAsked restarts the timeout for the new request.
        _visitFailed = false;
        _visitAsked = DateTimeOffset.UtcNow;
        GardenVisitRequested?.Invoke(uid);
        FillVisit();
    }

    private void OnVisitRemind(object sender, RoutedEventArgs e)
    {
        if (_visitTarget is not var (uid, _, _)) return;
        // A second nudge is blocked until OnNudgeAnswer clears _visitNudging.
        if (_visitNudging) return;
        _visitNudging = true;
        NudgeRequested?.Invoke(uid);
        FillVisit();
    }

    public event Action<string>? NudgeRequested;

    /// <summary>
    /// Gives the first word of the target's name, or an empty string when there is no target.
    /// </summary>
    private string VisitFirstName => _visitTarget?.Name.Split(' ')[0] ?? string.Empty;
}
