namespace MeldeRio.Windows.App.Island;

/// <summary>One timed line of a song's lyrics; a blank <see cref="Text"/> marks a pause.</summary>
internal sealed record LyricLine(TimeSpan At, string Text);
