/*
 * Immutable record of five label strings where only Avatar may be null, compared by value.
 */
namespace MeldeRio.Windows.App.Incense;

internal sealed record StickLabel(string Name, string? Avatar, string Seed, string Tip, string Aria);
