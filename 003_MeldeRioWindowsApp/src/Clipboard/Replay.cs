namespace MeldeRio.Windows.App.Clipboard;

/// <summary>What a swallowed press hands back to the foreground application.</summary>
internal enum Replay
{
    None,

    /// <summary>The swallowed button down.</summary>
    Down,

    /// <summary>The swallowed button down followed by its up: one whole click.</summary>
    Up,
}
