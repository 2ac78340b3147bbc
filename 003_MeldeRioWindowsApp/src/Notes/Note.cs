namespace MeldeRio.Windows.App.Notes;

/// <summary>Checklist entry.</summary>
internal sealed record ChecklistItem(string Text, bool Done);

/// <summary>One quick-note, cross-client.</summary>
internal sealed record Note(
    string Id,
    string Title,
    string? FolderId,
    string Body,
    IReadOnlyList<ChecklistItem> Checklist,
    DateTimeOffset UpdatedAt,
    DateTimeOffset? RemindAt,
    TimeSpan? DailyAt = default);
