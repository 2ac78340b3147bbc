/*
 * Renders the garden tab while the user is visiting a friend's garden. FillVisit maps the current
 * visit view to a sign, a status message, a dimmed or full field, and button styles. When the
 * garden is shown, it fills the card through FillVisitCard. For a thirsty garden it then shows one
 * of three things: a server note through FillVisitNote, the time of a recent reminder, or the
 * remind button. DrawVisitPlots rebuilds the field's plots only when the visited snapshot object
 * changes and animates them on every call. The methods share the _visit, _visitTarget, _visitNote
 * and _visitDrawn state.
 */
#nullable enable
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Controls;
using System.Windows.Threading;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core;
using MeldeRio.Windows.Core.Share;
using Microsoft.Win32;
using GardenPolicy = MeldeRio.Windows.App.Garden.GardenPolicy;

namespace MeldeRio.Windows.App.Island;

sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    void FillVisit()
    {
        FillSnapshot();
        bool visiting = Visiting;
        GardenVisitSide.Visibility = Visible(visiting);
        VisitSign.Visibility = Visible(visiting);
        // When not visiting, or with no target to deconstruct, the message is hidden and the field
        // is restored to full opacity, so the user's own garden is never left dimmed.
        if (!visiting || _visitTarget is not (var seed, var name, var avatar))
        {
            VisitMessage.Visibility = Visibility.Collapsed;
            GardenFieldHost.Opacity = 1;
            return;
        }

        // The null-forgiving operator assumes a first name exists whenever a visit target does.
        var first = VisitFirstName!;
        var sign = Strings.Format(Strings.Visit_Title, first);
        GardenTab.Content = sign;
        foreach (var a in new[] { VisitAvatar, VisitSignAvatar })
        { a.Avatar = avatar; a.NameText = name; a.Seed = seed; }
        VisitSignText.Text = VisitTitle.Text = sign;
        VisitBackText.Text = Strings.Visit_Back;
        VisitRetryButton.Content = Strings.Visit_TryAgain;
        GardenPager.Visibility = Visibility.Collapsed;

        var view = CurrentVisitView();
        bool showNow = view == VisitView.Shown;
        // In every view except Shown, the field stays visible but faded to 0.45 behind the status
        // message.
        GardenFieldHost.Opacity = showNow ? 1 : 0.45;
        VisitMessage.Visibility = Visible(!showNow);
        (VisitMessageIcon.Data, VisitMessageText.Text) = view switch
        {
            VisitView.Opening => ((Geometry)FindResource(Glyph.Eye), Strings.Format(Strings.Visit_Loading, first)),
            VisitView.NotShared => ((Geometry)FindResource(Glyph.EyeOff), Strings.Format(Strings.Visit_NotShared, first)),
            VisitView.NoGarden => ((Geometry)FindResource(Glyph.Leaf), Strings.Format(Strings.Visit_NoGarden, first)),
            VisitView.Offline => ((Geometry)FindResource(Glyph.Alert), Strings.Visit_Offline),
            VisitView.Failed => ((Geometry)FindResource(Glyph.Alert), Strings.Visit_Failed),
            _ => (VisitMessageIcon.Data, ""),
        };
        // In the default case the line shows the minutes since the snapshot's At, never less than
        // 1. A snapshot 30 seconds old truncates to 0 and shows 1; a missing _visit gives now
        // minus now, also 1.
        VisitLine.Text = view switch
        {
            VisitView.Opening => Strings.Visit_LineOpening,
            VisitView.NotShared => Strings.Visit_LineNotShared,
            VisitView.NoGarden => Strings.Visit_LineNoGarden,
            VisitView.Offline => Strings.Visit_LineOffline,
            VisitView.Failed => Strings.Visit_LineFailed,
            _ => Strings.Format(Strings.Visit_Updated,
                Math.Max(1, (int)(DateTimeOffset.UtcNow - (_visit?.At ?? DateTimeOffset.UtcNow)).TotalMinutes)),
        };
        VisitBackButton.Style = (Style)FindResource(view == VisitView.Opening || view == VisitView.Shown
            ? Styles.IslandDispatchButton : Styles.IslandPageButton);
        VisitSkeleton.Visibility = Visible(view == VisitView.Opening);
        VisitRetryButton.Visibility = Visible(view == VisitView.Failed);
        VisitCard.Visibility = Visible(showNow);

        // Every optional element is collapsed first, so a view change never leaves a reminder or
        // note from the previous fill showing.
        VisitSub.Visibility = Visibility.Collapsed;
        VisitSentNote.Visibility = VisitReminded.Visibility = VisitRemindButton.Visibility = Visibility.Collapsed;
        if (view == VisitView.NotShared)
        { VisitSub.Text = Strings.Visit_NotSharedSub; VisitSub.Visibility = Visibility.Visible; }
        // FillVisitCard may show VisitSub again, overriding the collapse above.
        if (showNow && _visit?.Garden is { } garden)
        {
            FillVisitCard(garden, first);
            // Only a thirsty garden gets any reminder UI; every other pace stops after the card.
            if (garden.Today != MeldeRio.Windows.Core.Share.GardenPace.Thirsty) return;
            // A server note takes precedence over both the reminded state and the remind button.
            if (_visitNote is (var noteKind, _)) { FillVisitNote(noteKind, first); return; }
            // Inside NudgeGap after the last nudge, the text shows when the reminder went out and
            // the earliest next time, last plus NudgeGap, instead of the button.
            if (_visit.NudgedAt is { } last && DateTimeOffset.UtcNow - last < NudgeGap)
            {
                VisitReminded.Visibility = Visibility.Visible;
                VisitRemindedText.Text = Strings.Format(Strings.Visit_RemindedAt, VisitClock(last));
                VisitAgainText.Text = Strings.Format(Strings.Visit_AgainAt, first, VisitClock(last + NudgeGap));
                return;
            }
            VisitRemindButton.Visibility = Visibility.Visible;
            // The button is disabled while a nudge is in flight or the friends connection is down.
            VisitRemindButton.IsEnabled = !_visitNudging && _friends is { Connected: true };
            VisitRemindText.Text = Strings.Visit_Remind;
        }
    }

    /// <summary>
    /// Converts to local time and formats with Fmt.TimeOfDay in the current culture.
    /// </summary>
    static string VisitClock(DateTimeOffset at) => at.ToLocalTime().ToString(Fmt.TimeOfDay, CultureInfo.CurrentCulture);

    /// <summary>
    /// State is parsed case-insensitively, so "bloomed" becomes Bloomed. Any unrecognised string
    /// becomes Empty rather than throwing.
    /// </summary>
    static MeldeRio.Windows.App.Garden.Plot VisitPlot(GardenPlotView view) => new()
    {
        State = Enum.TryParse<PlotState>(view.State, true, out var s) ? s : PlotState.Empty,
        Stage = view.Stage, Wilt = view.Wilt, Species = view.Species,
    };

    void DrawVisitPlots(DateTimeOffset now)
    {
        var garden = _visit?.Garden;
        // Reference equality means the plots are rebuilt only when a new snapshot object arrives;
        // repeated frames on the same snapshot just animate.
        if (!ReferenceEquals(garden, _visitDrawn))
        {
            _visitDrawn = garden;
            var list = garden?.Plots.Select(VisitPlot).ToList();
            // With no garden, the field gets Ground.Start, a null list and current index -1.
            _field.SetGround(garden?.Ground ?? Ground.Start, false);
            _field.Draw(list, garden?.Current ?? -1,
                species => GardenPolicy.Shown(species, true), -1);
            // All 32 name slots are written; indexes past the list's count get a null plot.
            for (int i = 0; i < 32; i++)
                _field.NamePlot(i, PlotName(i < (list?.Count ?? 0) ? list[i] : null, i, false));
        }
        // With motion off, time is pinned at 0, so the field renders a still frame.
        double t = Motion.Enabled ? (now - _framesStart).TotalMilliseconds : 0;
        _field.Animate(t, Motion.Enabled,
            new(Thirsty: garden?.Today == MeldeRio.Windows.Core.Share.GardenPace.Thirsty));
    }

    void FillVisitCard(GardenSnapshot garden, string name)
    {
        // Assumes Current is a valid index into Plots.
        var now = garden.Plots[garden.Current];
        // Adult means the current plot is at stage 0 and every other plot has bloomed. A garden
        // with one plot has no others, so All returns true.
        bool adult = now.Stage == 0 && garden.Plots.Where((_, i) => i != garden.Current)
            .All(p => p.State == nameof(PlotState.Bloomed));
        bool thirsty = garden.Today == MeldeRio.Windows.Core.Share.GardenPace.Thirsty;
        VisitChip.Background = thirsty ? (Brush)FindResource(VisitKeys.ThirstyChipFill)
            : new SolidColorBrush(Color.FromArgb(0x29, 0x30, 0xD1, 0x58));
        var ink = (Brush)FindResource(thirsty ? VisitKeys.ThirstyChipInk : VisitKeys.OnTrackChipInk);
        VisitChipText.Foreground = ink;
        VisitChipIcon.Stroke = ink;
        VisitChipIcon.Data = (Geometry)FindResource(thirsty ? Glyph.Thirsty : Glyph.Checkmark);
        // The chip text falls back to on-track for any pace other than Thirsty or Goal.
        VisitChipText.Text = garden.Today switch
        {
            MeldeRio.Windows.Core.Share.GardenPace.Thirsty => Strings.Visit_ChipThirsty,
            MeldeRio.Windows.Core.Share.GardenPace.Goal => Strings.Visit_ChipGoal,
            _ => Strings.Visit_ChipOnTrack,
        };

        (VisitSentence.Text, VisitSub.Text) = garden.Today switch
        {
            { } when now.Wilt > 0 => (Strings.Format(Strings.Visit_Drooping, name), ""),
            MeldeRio.Windows.Core.Share.GardenPace.Thirsty => (Strings.Format(Strings.Visit_Thirsty, name), ""),
            MeldeRio.Windows.Core.Share.GardenPace.Goal => (Strings.Format(Strings.Visit_Goal, name), Strings.Visit_GoalSub),
            _ when adult => (Strings.Format(Strings.Visit_New, name), Strings.Visit_NewSub),
            _ => (Strings.Format(Strings.Visit_Fine, name), Strings.Visit_FineSub),
        };
        // In the switch above, wilt is checked before pace, so a drooping plant overrides even a
        // thirsty or goal day. Drooping and thirsty sentences carry no sub-line, which keeps
        // VisitSub hidden.
        VisitSub.Visibility = Visible(VisitSub.Text.Length > 0);

        var stage = StageName(now.Stage);
        // Wilt 2 or more reads as drooping and wilt 1 as yellowing; 0 or below shows the bare
        // stage name.
        var grow = now.Wilt switch
        {
            >= 2 => Strings.Format(Strings.Visit_DroopingStage, stage),
            1 => Strings.Format(Strings.Visit_Yellowing, stage),
            _ => stage,
        };
        // The inlines are cleared because this runs on every fill, and runs would otherwise pile
        // up.
        VisitGrowing.Inlines.Clear();
        VisitGrowing.Inlines.Add(new Run(Strings.Visit_GrowingNow));
        var growRun = new Run(grow) { FontWeight = FontWeights.SemiBold };
        // A resource reference, not a fixed brush, lets the ink follow later resource changes.
        growRun.SetResourceReference(TextElement.ForegroundProperty, VisitKeys.GrowInk);
        VisitGrowing.Inlines.Add(growRun);
    }

    // Two server notes — one path, two voices. Nudge is the bright "somebody nudged it"; waiting is a quiet sentence
    // so it is never mistaken for a commitment, and never offers the action again.
    void FillVisitNote(string kind, string name)
    {
        // Any kind other than the two named notes falls back to the "sent to" wording with a
        // checkmark.
        VisitSentNote.Visibility = Visibility.Visible;
        (VisitSentNote.Background, Brush ink, string icon, string text) = kind switch
        {
            ShareService.NoteNudge => (new SolidColorBrush(Color.FromArgb(0x29, 0x30, 0xD1, 0x58)),
                new SolidColorBrush(Color.FromRgb(0x30, 0xD1, 0x58)), Glyph.Eye,
                Strings.Format(Strings.Friends_SawIt, name)),
            ShareService.NoteNudgeQuiet => ((Brush)FindResource(VisitKeys.NoteFill), (Brush)FindResource(VisitKeys.QuietNoteInk),
                Glyph.BellSlash, Strings.Format(Strings.Visit_RemindAway, name)),
            _ => ((Brush)FindResource(VisitKeys.NoteFill), (Brush)FindResource(VisitKeys.GrowInk), Glyph.Checkmark,
                Strings.Format(Strings.Friends_SentTo, name)),
        };
        // Text and icon share one ink so the note reads as a single colour.
        VisitSentText.Foreground = ink;
        VisitSentIcon.Stroke = ink;
        VisitSentIcon.Data = (Geometry)FindResource(icon);
        VisitSentText.Text = text;
    }
}
