using System;
using System.Collections.Generic;
using System.Linq;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Garden;

/// <summary>
/// The rules of the garden: each closed day's water against the goal grows, wilts or ends the tree
/// in the current plot, and a new tree is planted into an empty plot.
/// </summary>
internal static class GardenPolicy
{
	/// <summary>The plots on one page of the garden.</summary>
	public const int PlotsPerPage = 32;

	/// <summary>The stage a tree blooms at.</summary>
	public const int Bloomed = 5;

	/// <summary>The species a plot may hold; the picker shows them in this order.</summary>
	public static readonly string[] Species = { BasicSpecies, Xmas, Rose, Peach };

	/// <summary>The plain tree, shown whenever no other tree fits the edition.</summary>
	public const string BasicSpecies = "basic";

	public const string Xmas = "xmas";

	public const string Rose = "rose";

	public const string Peach = "peach";

	/// <summary>The species the picker starts on.</summary>
	public const string DefaultSpecies = BasicSpecies;

	/// <summary>The species of a plot nothing grows in.</summary>
	public const string Empty = "";

	/// <summary>The plain ground.</summary>
	public const string Meadow = "meadow";

	/// <summary>The premium ground.</summary>
	public const string Sunset = "sunset";

	/// <summary>Every ground, the plain one first.</summary>
	public static readonly string[] Grounds = { Meadow, Sunset };

	public static readonly string[] FreeGrounds = { Meadow };

	/// <summary>The wilt a growing tree dies at.</summary>
	public const int DeadAt = 3;

	public const int CountedAfterSeconds = 3600;

	public static bool IsPremium(string id) => id == Rose || id == Peach || id == Sunset;

	/// <summary>Whether the species or ground may be picked; premium ones need <paramref name="premium"/>.</summary>
	public static bool CanChoose(string id, bool premium) =>
		(Array.Exists(Species, s => s == id) || Array.Exists(Grounds, g => g == id)) && (premium || !IsPremium(id));

	/// <summary>What the export shows: the plain tree when the species is unknown or does not fit the edition.</summary>
	public static string Shown(string species, bool premium) =>
		Array.Exists(Species, s => s == species) && (premium || !IsPremium(species)) ? species : BasicSpecies;

	/// <summary>The ground the export shows: the premium one only for a premium account, otherwise the plain one.</summary>
	public static string ShownGround(string ground, bool premium) =>
		ground == Sunset && premium ? Sunset : Meadow;

	/// <summary>The day the user's clock counts in, shifted by the hour their day starts.</summary>
	public static DateOnly DayOf(DateTime local, int dayStartHour) => DateOnly.FromDateTime(local.AddHours(-dayStartHour));

	/// <summary>How a closed day read against its goal: under half is bad, half or more is fair, the
	/// goal reached is good.</summary>
	public static DayResult ResultOf(int ml, int goal)
	{
		// A zero goal reads every day as Good, since no amount is under it; for a goal of 2000,
		// 999 ml is Bad and 1000 ml is Fair.
		if (ml < goal)
			return ml * 2 < goal ? DayResult.Bad : DayResult.Fair;
		return DayResult.Good;
	}

	/// <summary>The picker's default: 35 ml per kilogram, rounded to 100 ml, between 1000 and 5000 ml.</summary>
	public static int SuggestedGoal(int weightKg) => Math.Clamp((int)Math.Round(weightKg * 35 / 100.0) * 100, 1000, 5000);

	/// <summary>The amount that should be in by now — the goal spread from the day's start to
	/// <see cref="PaceEndHour"/>, clamped to the day's edges.</summary>
	public static int Expected(DateTime local, int dayStartHour, int goal)
	{
		DateTime start = DayOf(local, dayStartHour).ToDateTime(new TimeOnly(dayStartHour, 0));
		DateTime pace = start.Date.AddHours(PaceEndHour);
		// The window runs from the day start to PaceEndHour on the start's calendar date; with a 6
		// o'clock start and a goal of 2000, at 14:30 the progress is 8.5/17, so 1000 ml is
		// expected.
		double progress = Math.Clamp((local - start) / (pace - start), 0, 1);
		return (int)Math.Round(goal * progress);
	}

	/// <summary>Less than one cup under the expected amount still counts as on time.</summary>
	public static bool Thirsty(int ml, int expected, int cup, int goal) => ml < goal && expected - ml >= cup;

	/// <summary>Sets the garden up with its first page, positioned on the first plot.</summary>
	public static void Start(GardenData data)
	{
		data.SetUp = true;
		data.Pages.Add(NewPage());
		data.CurrentPage = data.Pages.Count - 1;
		data.CurrentPlot = 0;
	}

	/// <summary>Whether <paramref name="data"/> is positioned on an empty plot.</summary>
	public static bool Waiting(GardenData data) => data.Current is { State: PlotState.Empty };

	/// <summary>A tree into the current empty plot. Returns false if there is no empty plot, or the
	/// pick is no species.</summary>
	public static bool Plant(GardenData data, string species, DateOnly day)
	{
		if (!Waiting(data) || !Array.Exists(Species, s => s == species))
			return false;
		Plant(data.Current!, species, day);
		return true;
	}

	/// <summary>The species of the last planted tree that bloomed, or the plain tree when none has.</summary>
	public static string LastSpecies(GardenData data) =>
		data.Pages.SelectMany(p => p).Where(p => p.State == PlotState.Bloomed).MaxBy(p => p.PlantedOn)?.Species ?? BasicSpecies;

	/// <summary>Closes a day: counts it, then grows, wilts or ends the growing tree in the current plot.</summary>
	public static GardenReport Settle(GardenData data, DayResult result, DateOnly day)
	{
		// Days are counted even when no tree is growing, so the totals keep going while a plot
		// waits for a planting.
		data.CountedDays++;
		if (result == DayResult.Good)
			data.GoodDays++;
		Plot? tree = data.Current;
		if (tree is not { State: PlotState.Growing })
			return GardenReport.None;
		switch (result)
		{
			case DayResult.Bad:
				tree.Wilt++;
				if (tree.Wilt < DeadAt)
					return GardenReport.Thirsty;
				// The stump keeps its plot, and MoveNext positions the garden on the next empty
				// plot, so a further Bad day finds no growing tree.
				tree.State = PlotState.Stump;
				tree.EndedOn = day;
				MoveNext(data);
				return GardenReport.Died;
			case DayResult.Good:
				// A good day first undoes one wilt and only grows the tree once no wilt is left,
				// which is why DaysToBloom adds the wilt.
				if (tree.Wilt > 0)
				{
					tree.Wilt--;
					return GardenReport.None;
				}
				tree.Stage++;
				if (tree.Stage < Bloomed)
					return GardenReport.Grew;
				tree.State = PlotState.Bloomed;
				tree.EndedOn = day;
				MoveNext(data);
				return GardenReport.Bloomed;
		}
		return GardenReport.None;
	}

	/// <summary>Opens a fresh page, unless the current page has not been started yet.</summary>
	public static void StartNewPage(GardenData data)
	{
		// A first plot that is empty, or planted but not yet grown, means the page is untouched,
		// so no further blank page is added.
		if (data.CurrentPlot == 0 && data.Current is { State: PlotState.Empty } or { State: PlotState.Growing, Stage: 0 })
			return;
		data.Pages.Add(NewPage());
		data.CurrentPage = data.Pages.Count - 1;
		data.CurrentPlot = 0;
	}

	/// <summary>How long without input still counts as sitting there.</summary>
	public static readonly TimeSpan ActiveWithin = TimeSpan.FromMinutes(5);

	/// <summary>No reminder repeats inside this gap after the last reminder or the last cup.</summary>
	public static readonly TimeSpan ReminderGap = TimeSpan.FromMinutes(45);

	/// <summary>Quiet hours: no reminders from this hour until the user's day starts.</summary>
	public const int QuietFromHour = 22;

	/// <summary>The hour the expected water stops growing.</summary>
	public const int PaceEndHour = 23;

	/// <summary>How long an agent must have been working for a reminder to fire right away.</summary>
	public static readonly TimeSpan AgentMoment = TimeSpan.FromMinutes(3);

	public static readonly TimeSpan BurstWithin = TimeSpan.FromMinutes(1);

	/// <summary>Whether a reminder is due now: set up, enabled, the user present, outside quiet hours,
	/// behind pace, and past the gap since the last reminder or cup.</summary>
	public static bool ShouldRemind(GardenData data, DateTime local, DateTimeOffset now, TimeSpan idle, TimeSpan agentWorking)
	{
		GardenSettings settings = data.Settings;
		GardenToday today = data.Today;
		if (!data.SetUp || !settings.Enabled || !settings.Reminders || idle >= ActiveWithin
			|| today.Ml >= settings.GoalMl)
			return false;
		// This check assumes the day starts before the quiet hour; a start hour of 22 or later
		// keeps every hour quiet.
		if (local.Hour >= QuietFromHour || local.Hour < settings.DayStartHour) // quiet: night
			return false;
		if (!Thirsty(today.Ml, Expected(local, settings.DayStartHour, settings.GoalMl), settings.CupMl, settings.GoalMl))
			return false;
		DateTimeOffset? lastWater = today.Cups.Count > 0 ? today.Cups.Max(c => c.At) : null;
		DateTimeOffset? latest = LatestOf(data.LastReminderAt, lastWater);
		// Either a recent reminder or a recent cup holds the reminder back for the full gap.
		if (latest is { } after && now - after < ReminderGap)
			return false;
		if (agentWorking >= AgentMoment)
			return true;
		// With no reminder and no cup yet, the silence is measured from the day's first activity,
		// and with neither of those the span is zero, so nothing fires.
		return now - (latest ?? today.FirstActive ?? now) >= FallbackGap;
	}

	/// <summary>Without a working agent, the silence before a reminder fires.</summary>
	public static readonly TimeSpan FallbackGap = TimeSpan.FromMinutes(90);

	/// <summary>How the day's drinking stands: Goal once the goal is reached, Thirsty when
	/// <see cref="Thirsty"/>, otherwise Ok — so the tell agrees with the reminder.</summary>
	public static GardenPace Pace(GardenData data, DateTime local)
	{
		GardenSettings settings = data.Settings;
		int ml = data.Today.Ml;
		return ml >= settings.GoalMl
			? GardenPace.Goal
			: Thirsty(ml, Expected(local, settings.DayStartHour, settings.GoalMl), settings.CupMl, settings.GoalMl)
				? GardenPace.Thirsty : GardenPace.Ok;
	}

	/// <summary>What the friend sees of the current page; <paramref name="off"/> tells whether the
	/// user turned sharing off.</summary>
	public static GardenSnapshot? Snapshot(GardenData data, DateTime local, bool premium, out bool off)
	{
		// Sharing off counts only once the garden is set up, so a garden that was never started
		// does not report the user as having opted out.
		off = data.SetUp && !data.Settings.ShareWithFriends;
		if (!data.SetUp || !data.Settings.Enabled || off || data.CurrentPage >= data.Pages.Count)
			return null;
		IReadOnlyList<GardenPlotView> plotViews = data.Pages[data.CurrentPage].Select(p => new GardenPlotView(
			p.State.ToString().ToLowerInvariant(), Math.Clamp(p.Stage, 0, Bloomed), Math.Clamp(p.Wilt, 0, 2),
			Shown(p.Species, premium))).ToList();
		GardenSnapshot page = new(plotViews, data.CurrentPlot, Pace(data, local),
			data.Pages[0].Where(p => p.PlantedOn is not null).Min(p => p.PlantedOn) ?? data.Today.Day, ShownGround(data.Settings.Ground, premium));
		return page;
	}

	/// <summary>Whether today's water is still under the goal.</summary>
	public static bool UnderGoal(GardenData data) => data.SetUp && data.Settings.Enabled && data.Today.Ml < data.Settings.GoalMl;

	/// <summary>Good days still needed before the tree blooms: the stages left plus the wilt to undo.</summary>
	public static int DaysToBloom(Plot tree) => tree.State == PlotState.Growing ? Bloomed - tree.Stage + tree.Wilt : 0;

	private static List<Plot> NewPage() => Enumerable.Range(0, PlotsPerPage).Select(_ => new Plot()).ToList();

	private static void Plant(Plot plot, string species, DateOnly day)
	{
		plot.State = PlotState.Growing;
		plot.Stage = 0;
		plot.Wilt = 0;
		plot.PlantedOn = day;
		plot.EndedOn = null;
		plot.Species = species;
	}

	/// <summary>Moves to the next empty plot on the current page, or to a fresh page when none is left.</summary>
	private static void MoveNext(GardenData data)
	{
		// Only the current page is searched, so an empty plot on an earlier page is never
		// revisited.
		int next = data.Pages[data.CurrentPage].FindIndex(p => p.State == PlotState.Empty);
		if (next < 0)
		{
			data.Pages.Add(NewPage());
			data.CurrentPage = data.Pages.Count - 1;
			next = 0;
		}
		data.CurrentPlot = next;
	}

	/// <summary>
	/// A null on either side yields the other side, so one known time is enough.
	/// </summary>
	internal static DateTimeOffset? LatestOf(DateTimeOffset? first, DateTimeOffset? second) =>
		first is null ? second : second is null ? first : first > second ? first : second;
}
