namespace MeldeRio.Windows.App.Bookmarks;

/// <param name="ColorIndex">Index into <see cref="BookmarkBook.Colors"/>; it wraps.</param>
internal sealed record BookmarkFolder(
    string Id,
    string Name,
    int ColorIndex);
