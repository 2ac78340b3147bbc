using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App;

/// <summary>Date and time formats of the island's texts.</summary>
internal static class Fmt
{
    /// <summary>The clock time of a garden visit's nudge (the next one is minutes away, so the time of day).</summary>
    public static string TimeOfDay => Strings.Fmt_TimeOfDay;
}
