namespace MeldeRio.Windows.App;

/// <summary>The kinds of the visit card's note, as the island tells them apart (the same values as <see cref="IslandUnits.NudgeNote"/>).</summary>
internal static class ShareService
{
    /// <summary>The friend saw the nudge.</summary>
    public const string NoteNudge = IslandUnits.NudgeNote.NudgedSeen;

    /// <summary>The friend is away: the nudge waits.</summary>
    public const string NoteNudgeQuiet = IslandUnits.NudgeNote.NudgedUnseen;
}
