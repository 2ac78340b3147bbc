namespace MeldeRio.Windows.App.Screenshot;

/// <summary>A line of help text in the recipient picker.</summary>
internal sealed record PickerNote(string Text);
