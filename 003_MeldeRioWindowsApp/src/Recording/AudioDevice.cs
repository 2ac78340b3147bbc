namespace MeldeRio.Windows.App.Recording;

/// <summary>One audio endpoint as Settings lists it; the saved choice is matched by its ID.</summary>
internal sealed record AudioDevice(string Id, string Name, bool IsDefault);
