/*
 * Drives the island's status-post field, its friends buttons and the garden's water pill from a
 * periodic tick. TickGarden runs first: it tracks how long agent sessions have been working,
 * expires or cancels the current pill, and, throttled to GardenTickEvery, advances the garden. At
 * a quiet moment it then shows either a pending report or a drink reminder. StartWater and
 * EndWater switch the shared _water state, and FillWater paints whichever pill is set. Garden
 * changes and plan changes only set _gardenDirty and call Render, which happens only while the
 * island is not hidden.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : INoteHost
{
    /// <summary>
    /// The text counts as unsaved only when no post is in flight and the trimmed text differs from
    /// the current status, which is empty when there is no friends controller. The clear button
    /// shows only in the idle, saved state with a non-empty box. In the Posted state the border
    /// brush is left as it was.
    /// </summary>
    void FillStatusPost()
    {
        var text = FriendsStatusBox.Text.Trim();
        var unsaved = _statusPost == StatusPost.None && text != (_friends?.MyStatus ?? string.Empty);
        FriendsPostHint.Visibility = Visible(unsaved);
        FriendsPostHintText.Text = "⏎ " + Strings.Friends_Post;
        FriendsPostHint.ToolTip = Strings.Friends_PostHint;
        AutomationProperties.SetName(FriendsPostHint, Strings.Friends_Post);
        FriendsClearStatus.Visibility = Visible(_statusPost == StatusPost.None && !unsaved && FriendsStatusBox.Text.Length > 0);
        FriendsStatusBox.SetResourceReference(ForegroundProperty, _statusPost == StatusPost.Posting
            ? ThemeKeys.IslandText : ThemeKeys.IslandTextSecondary);
        FriendsPostPill.Visibility = Visible(_statusPost != StatusPost.None);
        // The pill takes clicks only in the Failed state, where its label reads as the retry
        // action.
        FriendsPostPill.IsHitTestVisible = _statusPost == StatusPost.Failed;
        FriendsPostSpinner.Visibility = Visible(_statusPost == StatusPost.Posting);
        FriendsPostIcon.Visibility = Visible(_statusPost is StatusPost.Posted or StatusPost.Failed);
        FriendsPostIcon.Data = _statusPost == StatusPost.Failed ? PostAlert : PostTick;
        FriendsPostIcon.StrokeThickness = _statusPost == StatusPost.Failed ? 1.6 : 2.4;
        // The Posted label depends on what was sent, so posting an empty status reads as a cleared
        // status rather than as a post.
        var (bg, fg, text2) = _statusPost switch
        {
            StatusPost.Posting => (ThemeKeys.PillAttention, ThemeKeys.IslandText, Strings.Friends_Posting),
            StatusPost.Posted => (ThemeKeys.PillFacingMe, ThemeKeys.PillFacingMeText, _postText.Length > 0
                ? Strings.Friends_Posted : Strings.Friends_StatusCleared),
            StatusPost.Failed => (ThemeKeys.PillNotificationStatusError, ThemeKeys.IslandDanger,
                Strings.Friends_Retry),
            _ => (ThemeKeys.PillAttention, ThemeKeys.IslandText, string.Empty),
        };
        FriendsPostPill.SetResourceReference(BackgroundProperty, bg);
        FriendsPostPill.SetResourceReference(ForegroundProperty, fg);
        FriendsPostText.Text = text2;
        FriendsPostPill.ToolTip = _statusPost == StatusPost.Failed ? Strings.Friends_PostFailed : null;
        AutomationProperties.SetName(FriendsPostPill, _statusPost == StatusPost.Failed ? Strings.Friends_PostFailed : text2);
        AutomationProperties.SetLiveSetting(FriendsPostPill, AutomationLiveSetting.Polite);
        if (_statusPost == StatusPost.Failed) FriendsStatusField.SetResourceReference(BorderBrushProperty,
            ThemeKeys.IslandDanger);
        else if (_statusPost != StatusPost.Posted) FriendsStatusField.SetResourceReference(BorderBrushProperty,
            FriendsStatusBox.IsKeyboardFocused ? ThemeKeys.IslandAccent : ThemeKeys.IslandFillSecondary);
    }

    void OnFriendsIslandInvite(object sender, RoutedEventArgs e) => InviteRequested?.Invoke();

    /// <summary>
    /// A signed-in user is sent to the invite flow instead of the settings flow.
    /// </summary>
    void OnFriendsIslandSettings(object sender, RoutedEventArgs e)
    {
        if (_friends is { SignedIn: true }) InviteRequested?.Invoke();
        else FriendsSettingsRequested?.Invoke();
    }

    /// <summary>
    /// The garden counts as available while it is not yet set up, once it is enabled, or at any
    /// time while visiting.
    /// </summary>
    bool GardenAvailable => (_garden is { Data.SetUp: false } or { Settings.Enabled: true }) || Visiting;
    bool WaterShowing => _water != WaterPill.None;
    bool GardenWaiting => _garden is { Active: true } g && GardenPolicy.Waiting(g.Data);

    (bool Active, bool Thirsty, int Stage, bool Waiting) PotFrame() =>
        (_garden?.Active == true, GardenThirsty(), _garden?.Data.Current?.Stage ?? 0, GardenWaiting);

    /// <summary>
    /// The island counts as dark when the channel sum of its fill colour is below half the maximum
    /// of 765. For example, 127,127,127 sums to 381 and is dark, while 128,128,128 sums to 384 and
    /// is not. A missing or non-solid brush counts as light.
    /// </summary>
    bool IslandDark()
    {
        if (TryFindResource(ThemeKeys.IslandFill) is not SolidColorBrush fill) return false;
        var c = fill.Color;
        return c.R + c.G + c.B < 384;
    }

    static string ShownSpecies(string? species) => GardenPolicy.Shown(species, Plan.IsPremium);

    /// <summary>
    /// The old garden is unsubscribed before it is replaced, so a second attach never leaves two
    /// Changed handlers feeding this window.
    /// </summary>
    public void AttachGarden(WaterGarden garden)
    {
        if (_garden is not null) _garden.Changed -= OnGardenChanged;
        _garden = garden;
        garden.Changed += OnGardenChanged;
        _goalTyped = false;
        _gardenDirty = true;
        FillSetup();
        Render();
    }

    public void ShowGarden()
    {
        _tab = IslandTab.Garden;
        _gardenCupsOpen = false;
        _gardenDirty = true;
        _hovering = true;
        Render();
    }

    /// <summary>
    /// ShowGarden has already rendered by this point, so the ground panel is filled and rendered
    /// again once _groundOpen is set.
    /// </summary>
    public void ShowGardenGround()
    {
        ShowGarden();
        _groundOpen = true;
        FillGround();
        Render();
    }

    /// <summary>
    /// The dirty flag is always set, so a hidden island picks up the change on its next render.
    /// </summary>
    void OnGardenChanged()
    {
        _gardenDirty = true;
        if (_mode != IslandMode.Hidden) Render();
    }

    /// <summary>
    /// The labels are reassigned on every call. The controls, handlers and Plan subscription are
    /// built only on the first call, guarded by the empty _cupChoices list.
    /// </summary>
    void InitGardenUi()
    {
        GardenTab.Content = Strings.Garden_Tab;
        IncenseTab.Content = Strings.Incense_Tab;
        GardenSetupStep.Text = Strings.Garden_Step1;
        GardenSetupTitle.Text = Strings.Garden_SetupTitle;
        GardenSetupBody.Text = Strings.Garden_SetupBody;
        GardenGoalLabel.Text = Strings.Garden_Goal;
        GardenCupLabel.Text = Strings.Garden_Cup;
        GardenStartButton.Content = Strings.Garden_Start;
        GardenDrinkCup.Text = string.Empty;
        GardenUndoText.Text = WaterUndoText.Text = Strings.Garden_Undo;
        WaterLaterButton.Content = Strings.Garden_Later;
        GardenPickTitle.Text = Strings.Garden_PickTitle;
        GardenPickLine.Text = Strings.Garden_SpeciesLine;
        GardenGroundTitle.Text = Strings.Garden_Ground;
        GardenGroundSub.Text = Strings.Garden_GroundSub;
        GardenGroundButton.ToolTip = Strings.Garden_Ground;
        AutomationProperties.SetName(GardenPickClose, Strings.Garden_Close);
        AutomationProperties.SetName(GardenTiles, Strings.Garden_PickTitle);
        AutomationProperties.SetName(GardenPrev, Strings.Garden_PrevPage);
        AutomationProperties.SetName(GardenNext, Strings.Garden_NextPage);
        AutomationProperties.SetName(GardenCupsBack, Strings.Garden_Back);
        AutomationProperties.SetName(GardenWeightBox, Strings.Garden_Weight);
        AutomationProperties.SetName(GardenGoalBox, Strings.Garden_Goal);
        AutomationProperties.SetName(GardenCustomCupBox, Strings.Garden_Cup);
        if (_cupChoices.Count == 0)
        {
            // The appended 0 adds one extra radio that stands for a custom cup size. Its label
            // becomes Garden_Custom instead of a number.
            foreach (var ml in CupChoices.Append(0))
            {
                var radio = new RadioButton { Style = (Style)FindResource(ThemeKeys.IslandSegment), GroupName = "GardenCup", Tag = ml };
                radio.Checked += OnGardenCupChecked;
                _cupChoices.Add(radio);
                GardenCupOptions.Children.Add(radio);
            }
            GardenFieldHost.Children.Add(_field);
            _field.WaitingClicked += OnWaitingPlot;
            RestPot.Content = PotImage();
            WorkingPot.Content = PotImage();
            MusicPot.Content = PotImage();
            foreach (var species in GardenPolicy.Species) _seedTiles.Add(SeedTile(species));
            foreach (var item in GardenPolicy.Grounds) _groundCards.Add(GroundCard(item));
            // Plan.Changed may be raised off the UI thread, so the render is marshalled through
            // the dispatcher.
            Plan.Changed += () => Dispatcher.BeginInvoke(() => { _gardenDirty = true; Render(); });
        }
        _gardenDirty = true;
        foreach (var radio in _cupChoices)
            radio.Content = radio.Tag is int ml and not 0 ? ml.ToString(CultureInfo.CurrentCulture) : Strings.Garden_Custom;
    }

    /// <summary>
    /// Runs on every frame tick. Only the part after the GardenTickEvery check is throttled.
    /// </summary>
    void TickGarden()
    {
        var garden = _garden;
        if (garden is null) return;
        var now = DateTimeOffset.UtcNow;
        TrackWorking(now);
        TickVisit(now);
        // Any expanded or other mode stamps the island as busy, which pushes back CompactIdle and
        // so delays reminders.
        if (_mode is not (IslandMode.Hidden or IslandMode.Bar or IslandMode.Sessions or IslandMode.Music or IslandMode.Water)) _islandBusyAt = now;

        // A reminder is cancelled as soon as something more pressing appears: a pending item or an
        // active recording.
        if (_water == WaterPill.Reminder && (_snapshot.Pending.Count > 0 || _recordingPhase != RecordingPhase.None))
        {
            // it surfaced at once, ahead of the reminder, so the moment stays free for next time
            garden.Data.LastReminderAt = _reminderBefore;
            EndWater();
        }
        else if (_water != WaterPill.None && now >= _waterUntil) EndWater();
        // The tab undo expires on its deadline. Until then, the today view is refilled while
        // visible so it stays current.
        if (_tabUndo is (_, var tabUntil) && now >= tabUntil) { _tabUndo = null; FillGardenToday(); }
        else if (_tabUndo is not null && GardenPanel.IsVisible) FillGardenToday();

        // Everything below runs at most once per GardenTickEvery.
        if (now - _gardenTicked < GardenTickEvery) return;
        _gardenTicked = now;
        var idle = FriendsController.IdleTime();
        garden.Tick(now, idle);
        // What the plant did while we were away shows once, at the first quiet moment
        if (_water == WaterPill.None && CompactIdle(now))
        {
            // A report takes priority over a reminder, and it is shown only while the user was
            // recently active.
            if (garden.Active && idle < GardenPolicy.ActiveWithin && garden.Data.Report != GardenReport.None)
            {
                ShowReport(garden.TakeReport(), now);
            }
            else if (GardenPolicy.ShouldRemind(garden.Data, DateTime.Now, now, idle, LongestWorking(now, out var agent)))
            {
                // The previous LastReminderAt is saved so that a reminder cancelled at the top of
                // the tick can be undone.
                _reminderBefore = garden.Data.LastReminderAt;
                garden.Reminded(now);
                // An agent is named only when some session has worked for at least AgentMoment and
                // the garden is not waiting for a seed.
                _waterAgent = LongestWorking(now, out _) >= GardenPolicy.AgentMoment && !GardenWaiting ? agent : null;
                StartWater(WaterPill.Reminder, now, ReminderFor);
            }
        }
        if (_mode != IslandMode.Hidden)
        {
            var pot = PotFrame();
            // A changed pot frame needs a full render, and this tick returns without refilling the
            // today view or drawing plots.
            if (pot != _potFrame)
            {
                Render();
                return;
            }
        }
        if (_gardenShown)
        {
            FillGardenToday();
            DrawPlots(now);
        }
    }

    bool CompactIdle(DateTimeOffset now) => CompactFree() && now - _islandBusyAt >= IdleBeforeReminder;

    /// <summary>
    /// `is` binds tighter than `&amp;&amp;`, so the mode pattern is tested first and every other
    /// condition must also hold.
    /// </summary>
    bool CompactFree() => _mode is IslandMode.Bar or IslandMode.Sessions or IslandMode.Music
        && !_hovering && !StickerShowing && !ToastShowing && _recordingPhase == RecordingPhase.None
        && !_suppressedByFullscreen && _snapshot.Pending.Count == 0;

    /// <summary>
    /// TryAdd keeps the first time a session was seen working, and sessions that stop working are
    /// dropped. A session that resumes therefore starts timing again from zero.
    /// </summary>
    void TrackWorking(DateTimeOffset now)
    {
        var working = _snapshot.Sessions.Where(s => s.State == AgentSessionState.Working).ToList();
        foreach (var id in _workingSince.Keys.ToList())
            if (working.All(s => s.Id != id)) _workingSince.Remove(id);
        foreach (var session in working) _workingSince.TryAdd(session.Id, now);
    }

    /// <summary>
    /// The earliest start time gives the longest run. When no session is working this returns zero
    /// with a null agent, and the agent is also null if that session has left the snapshot.
    /// </summary>
    TimeSpan LongestWorking(DateTimeOffset now, out string? agent)
    {
        agent = null;
        if (_workingSince.Count == 0) return TimeSpan.Zero;
        var (id, since) = _workingSince.MinBy(p => p.Value);
        agent = _snapshot.Sessions.FirstOrDefault(s => s.Id == id)?.Agent;
        return now - since;
    }

    /// <summary>
    /// The pill stays up until now + showFor. For example, if ReminderFor were 30 s, TickGarden
    /// would end the pill on the first tick at or after 30 s.
    /// </summary>
    void StartWater(WaterPill pill, DateTimeOffset now, TimeSpan showFor)
    {
        _water = pill;
        _waterSince = now;
        _waterUntil = now + showFor;
        FillWater();
        RunFrames();
        Render();
    }

    /// <summary>
    /// The cup is cleared so the next After pill falls back to the configured cup size.
    /// </summary>
    void EndWater()
    {
        _water = WaterPill.None;
        _waterCup = null;
        Render();
    }

    /// <summary>
    /// Does nothing until a garden is attached. Otherwise it enables the garden and confirms this
    /// with a TurnedOn pill.
    /// </summary>
    void TurnGardenOn()
    {
        if (_garden is null) return;
        _garden.ChangeSettings(s => s.Enabled = true);
        _waterCup = null;
        StartWater(WaterPill.TurnedOn, DateTimeOffset.UtcNow, TurnedOnFor);
    }

    /// <summary>
    /// The sticker status depends on whether today's goal is still unmet.
    /// </summary>
    public void ReceiveNudge(StickerSender from, string pet) =>
        ShowSticker(
            @from with
            {
                Status = _garden is { } g && GardenPolicy.UnderGoal(g.Data) ? Strings.Garden_Nudge : Strings.Garden_NudgeDone,
            },
            pet,
            ThemeKeys.PillNotificationStatus,
            1);

    /// <summary>
    /// A None report is ignored, so no empty pill is shown.
    /// </summary>
    void ShowReport(GardenReport report, DateTimeOffset now)
    {
        if (report == GardenReport.None) return;
        _waterReport = report;
        if (report == GardenReport.Bloomed && _garden?.Data is { } data)
        {
            // Flattens the pages into (plot, page, index) triples and picks the bloomed plot with
            // the latest EndedOn. If there is none, the default tuple has a null plot and no
            // sparkle is set.
            var (done, page, index) = data.Pages.SelectMany((p, i) => p.Select((plot, j) => (plot, i, j)))
                .Where(x => x.plot.State == PlotState.Bloomed)
                .OrderByDescending(x => x.plot.EndedOn).FirstOrDefault();
            // A MinValue time leaves the sparkle's start unset at this point.
            _sparkle = done is not null ? (page, index, DateTimeOffset.MinValue) : null;
        }
        StartWater(WaterPill.Report, now, ReportFor);
    }

    /// <summary>
    /// Each case writes either Text or Inlines, which is why Inlines is cleared first. The
    /// foreground set here is overridden only for reports.
    /// </summary>
    void FillWater()
    {
        var garden = _garden;
        if (garden is null) return;
        var stage = garden.Data.Current?.Stage ?? 0;
        var waiting = GardenWaiting;
        var reminder = _water == WaterPill.Reminder;
        var drinking = _water == WaterPill.Drinking;
        WaterAgent.Visibility = Visible((reminder || drinking) && _waterAgent is not null);
        WaterAgent.Agent = _waterAgent;
        WaterDrankButton.Visibility = WaterLaterButton.Visibility = Visible(reminder);
        // While the garden waits for a seed, the confirm button becomes a prompt to choose one.
        WaterDrankButton.Content = waiting ? Strings.Garden_ChooseSeed : Strings.Garden_DrankIt;
        WaterUndoButton.Visibility = Visible(_water is WaterPill.After or WaterPill.TurnedOn);
        WaterText.Inlines.Clear();
        WaterText.SetResourceReference(TextBlock.ForegroundProperty, drinking ? ThemeKeys.IslandText : ThemeKeys.IslandTextSecondary);
        switch (_water)
        {
            case WaterPill.Reminder or WaterPill.Drinking:
                WaterText.Text = waiting ? Strings.Garden_RemindNoTree
                    : _waterAgent is not null ? Strings.Garden_RemindAgent : Strings.Garden_RemindFallback;
                WaterPot.Source = drinking ? GardenSprites.Watering() : waiting ? GardenSprites.PotEmpty() : GardenSprites.Pot(stage, thirsty: true);
                break;
            case WaterPill.After:
                var today = garden.Data.Today;
                // A specific cup, when set, is shown in place of the default cup size.
                WaterText.Inlines.Add(new Run(Strings.Format(Strings.Garden_PlusMl, _waterCup?.Ml ?? garden.Settings.CupMl)));
                var progress = new Run(Strings.Format(Strings.Garden_AfterCup, today.Ml, garden.Settings.GoalMl))
                    { FontWeight = FontWeights.Medium };
                progress.SetResourceReference(TextElement.ForegroundProperty, ThemeKeys.IslandText);
                WaterText.Inlines.Add(progress);
                WaterPot.Source = GardenSprites.Pot(stage);
                break;
            case WaterPill.TurnedOn:
                WaterText.Inlines.Add(new Run(Strings.Garden_TurnedOn));
                var goal = new Run(Separators.Bullet + Strings.Format(Strings.Garden_TurnedOnToday,
                    Litres(garden.Data.Today.Ml), Litres(garden.Settings.GoalMl))) { FontWeight = FontWeights.Medium };
                goal.SetResourceReference(TextElement.ForegroundProperty, ThemeKeys.IslandText);
                WaterText.Inlines.Add(goal);
                WaterPot.Source = waiting ? GardenSprites.PotEmpty() : GardenSprites.Pot(stage);
                break;
            case WaterPill.Report:
                WaterText.Text = _waterReport switch
                {
                    GardenReport.Bloomed => Strings.Garden_ReportBloom,
                    GardenReport.Thirsty => Strings.Garden_ReportThirsty,
                    GardenReport.Died => Strings.Garden_ReportDied,
                    _ => Strings.Garden_ReportGrew,
                };
                WaterText.SetResourceReference(TextBlock.ForegroundProperty,
                    _waterReport == GardenReport.Bloomed ? ThemeKeys.PillAttentionDoing : ThemeKeys.IslandTextSecondary);
                // A bloom always shows the stage-5 pot whatever the current stage, and a death
                // shows the stump for the last ended plot.
                WaterPot.Source = _waterReport switch
                {
                    GardenReport.Bloomed => GardenSprites.Pot(5),
                    GardenReport.Died => GardenSprites.StumpIcon(LastEnded(garden.Data)),
                    _ => GardenSprites.Pot(stage, thirsty: _waterReport == GardenReport.Thirsty),
                };
                break;
        }
    }
}
