using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App;

/// <summary>The units of the island's send and usage texts, and the kinds of a garden visit's nudge note.</summary>
internal static class IslandUnits
{
    public static string Percent => Strings.Percent;
    public static string Hour => Strings.Usage_HourUnit;
    public static string Minute => Strings.Usage_MinuteUnit;

    /// <summary>The usage gauge's reset time.</summary>
    internal static class Usage
    {
        /// <summary>The date format of a reset a day or more away.</summary>
        public static string ResetDate => Strings.Usage_ResetDate;
    }

    /// <summary>The kinds of the note a sent nudge leaves on the visit card.</summary>
    internal static class NudgeNote
    {
        /// <summary>Sent; whether the friend saw it is not known.</summary>
        public const string Nudged = "nudged";

        /// <summary>Sent and seen by the friend.</summary>
        public const string NudgedSeen = "nudged-seen";

        /// <summary>Sent while the friend is away.</summary>
        public const string NudgedUnseen = "nudged-unseen";
    }
}
