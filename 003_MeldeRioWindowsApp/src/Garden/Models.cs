using System.Text.Json.Serialization;

namespace MeldeRio.Windows.App.Garden;

/// <summary>One pot on a garden page.</summary>
internal sealed class Plot
{
    public string Species { get; set; } = GardenPolicy.Empty;
    public PlotState State { get; set; }
    /// <summary>The growth stage while the pot is still growing.</summary>
    public int Stage { get; set; }
    /// <summary>How far the pot has wilted.</summary>
    public int Wilt { get; set; }
    public DateOnly? PlantedOn { get; set; }
    public DateOnly? EndedOn { get; set; }
}

/// <summary>One glass of water: when it was drunk and how much.</summary>
internal sealed class Cup
{
    /// <summary>
    /// Format "N" gives 32 hex digits with no hyphens.
    /// </summary>
    public static string NewId() => Guid.NewGuid().ToString("N");
    /// <summary>
    /// Every new Cup gets a fresh Id; a loaded file's stored Id overwrites it.
    /// </summary>
    public string Id { get; set; } = NewId();
    public DateTimeOffset At { get; set; }
    public int Ml { get; set; }
}

/// <summary>One garden day: the glasses and the active time.</summary>
internal sealed class GardenToday
{
    public DateOnly Day { get; set; }
    public List<Cup> Cups { get; set; } = [];
    public int ActiveSeconds { get; set; }
    public int MyActiveSeconds { get; set; }
    public DateTimeOffset? FirstActive { get; set; }

    /// <summary>
    /// Computed on each read and never stored, so it always matches the current Cups.
    /// </summary>
    public int Ml => Cups.Sum(c => c.Ml);
}

/// <summary>The friend's own garden settings.</summary>
internal sealed class GardenSettings
{
    public bool Enabled { get; set; } = true;
    public bool Reminders { get; set; } = true;
    public int GoalMl { get; set; } = 2000;
    public int CupMl { get; set; } = 250;
    /// <summary>Kilograms, optional.</summary>
    public int? WeightKg { get; set; }
    /// <summary>The hour a new garden day starts, so a late-night glass still counts for the evening just gone.</summary>
    public int DayStartHour { get; set; } = 4;
    public bool ShareWithFriends { get; set; } = true;
    /// <summary>
    /// Defaults to the first free ground, so a new setup never starts on a premium one.
    /// </summary>
    public string Ground { get; set; } = GardenPolicy.FreeGrounds[0];

    /// <summary>
    /// A shallow copy: every member is a value type or string, so edits to the copy leave the
    /// original unchanged.
    /// </summary>
    public GardenSettings Copy() => (GardenSettings)MemberwiseClone();
}

/// <summary>The garden on this account.
///
/// Every field has a default, so data written before a field existed still loads with a sane value.</summary>
internal sealed class GardenData
{
    /// <summary>Bumped, never rewritten in place: <see cref="Upgrade"/> gives an older file's pages
    /// empty pots up to the current page size.</summary>
    public const int CurrentVersion = 3;

    /// <summary>The ground a visit shows when the friend's garden came without one.</summary>
    public const string NoLand = GardenPolicy.Meadow;

    /// <summary>
    /// Zero in data written before versions were stored, which marks it as older than
    /// CurrentVersion.
    /// </summary>
    public int Version { get; set; }
    /// <summary>This device's own identity, generated once and kept.</summary>
    public string Device { get; set; } = Cup.NewId();
    /// <summary>The account seen last.</summary>
    public string? Account { get; set; }
    /// <summary>False until the friend sets the garden up: nothing is created on their behalf.</summary>
    public bool SetUp { get; set; }
    public GardenSettings Settings { get; set; } = new();
    public List<List<Plot>> Pages { get; set; } = [];
    public int CurrentPage { get; set; }
    public int CurrentPlot { get; set; }
    public GardenToday Today { get; set; } = new();
    public GardenReport Report { get; set; }
    public List<GardenOp> Pending { get; set; } = [];
    public DateTimeOffset? LastReminderAt { get; set; }
    public int CountedDays { get; set; }
    public int GoodDays { get; set; }
    public int Bursts { get; set; }
    /// <summary>
    /// Null until setup and whenever the saved indexes point past the pages, so callers must handle
    /// a missing current pot.
    /// </summary>
    public Plot? Current => SetUp && CurrentPage < Pages.Count && CurrentPlot < Pages[CurrentPage].Count
        ? Pages[CurrentPage][CurrentPlot] : null;

    public void Upgrade()
    {
        // Only pads: pages shorter than 32 get empty pots appended, and longer pages are left as
        // they are.
        foreach (var page in Pages)
            while (page.Count < GardenPolicy.PlotsPerPage) page.Add(new());
        // Safe to run more than once, because padding a full page adds nothing.
        Version = CurrentVersion;
    }
}
