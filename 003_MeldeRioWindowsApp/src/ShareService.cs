namespace MeldeRio.Windows.App;

/// <summary>The kinds of the visit card's note, as the island tells them apart (the same values as <see cref="CB.Visit"/>).</summary>
internal static class ShareService
{
    /// <summary>The friend saw the nudge.</summary>
    public const string NoteNudge = CB.Visit.NudgedSeen;

    /// <summary>The friend is away: the nudge waits.</summary>
    public const string NoteNudgeQuiet = CB.Visit.NudgedUnseen;
}
