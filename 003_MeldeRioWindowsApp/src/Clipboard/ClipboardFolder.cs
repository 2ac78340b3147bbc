namespace MeldeRio.Windows.App.Clipboard;

/// <summary>A user-created folder for organising copied content.</summary>
internal sealed record ClipboardFolder(string Id, string Name);
