/*
 * Immutable record for one bookmarked file or directory, optionally placed in a folder.
 */
namespace MeldeRio.Windows.App.Bookmarks;

internal sealed record Bookmark(
    string Id,
    string Path,
    bool IsDirectory,
    string? FolderId,
    DateTimeOffset AddedAt);
