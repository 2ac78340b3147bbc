namespace MeldeRio.Windows.App.Island;

/// <summary>One music theme offered in the settings: its id and its localized name.</summary>
internal sealed record MusicTheme(string Id, Func<string> Name);
