namespace MeldeRio.Windows.App.Screenshot;

/// <summary>A group title in the recipient picker, with how many it holds.</summary>
internal sealed record PickerHeader(string Title, string Count);
