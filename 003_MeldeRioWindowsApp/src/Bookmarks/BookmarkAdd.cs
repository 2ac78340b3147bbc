namespace MeldeRio.Windows.App.Bookmarks;

/// <param name="Added">Eklenen kadro sayısı.</param>
/// <param name="Refused">Plan sınırı yüzünden eklenmeyen kadro sayısı.</param>
internal readonly record struct BookmarkAdd(
    int Added,
    int Refused);
