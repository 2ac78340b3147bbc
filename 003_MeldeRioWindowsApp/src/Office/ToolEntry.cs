namespace MeldeRio.Windows.App.Office;

/// <summary>
/// Cada herramienta con su id, su texto, su descripción, su grupo y su glifo.
/// </summary>
internal sealed record ToolEntry(string Id, string Name, string Description, string Group, string Icon);
