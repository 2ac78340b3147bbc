namespace MeldeRio.Windows.App.Clipboard;

/// <summary>What a hooked mouse button event should do to the foreground application.</summary>
internal readonly record struct GestureStep(bool Swallow, Replay Replay = Replay.None, TimeSpan? Wait = null);
