/*
 * Keeps in-memory lists of bookmarked paths and the folders grouping them, and persists both
 * together as one protected JSON blob. Load replaces the lists from disk. Each mutating method
 * edits the lists and calls Commit only when something changed. Commit rewrites the whole file and
 * raises Changed. Load should run before any edit, because a Commit on the constructor's empty
 * lists would overwrite the stored file.
 */
namespace MeldeRio.Windows.App.Bookmarks;

using System.IO;
using System.Text.Json;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Storage;

/// <summary>Akü İmleci'nin kadrolarını ve kümelerinin bulunduğu yer.</summary>
internal sealed class BookmarkBook
{
    public const string FileName = "bookmarks.bin";

    /// <summary>
    /// Passed to both Protect and Unprotect so that saving and loading use the same value.
    /// </summary>
    private const string Purpose = "bookmarks";

    public static readonly IReadOnlyList<string> Colors = new[] { "#E11D48", "#D97706", "#16A34A", "#0891B2", "#7C3AED", "#DB2777", "#475569"};

    private string _path;
    private readonly ICompanionLog _log;

    private List<BookmarkFolder> _folders;
    private List<Bookmark> _bookmarks;

    public BookmarkBook(string path, ICompanionLog log)
    {
        _path = path;
        _log = log;
        _folders = new List<BookmarkFolder>();
        _bookmarks = new List<Bookmark>();
    }

    public event Action? Changed;

    public IReadOnlyList<BookmarkFolder> Folders => _folders;
    public IReadOnlyList<Bookmark> Bookmarks => _bookmarks;

    /// <summary>Toplam kadro sayısı.</summary>
    public int Count => _bookmarks.Count;

    /// <param name="folderId">Küme numarası; kök için <c>null</c>.</param>
    public int CountIn(string? folderId) => _bookmarks.Count(b => b.FolderId == folderId);

    public IEnumerable<Bookmark> InFolder(string? folderId) => _bookmarks.Where(b => b.FolderId == folderId);

    /// <summary>
    /// A null cap from Plan means there is no limit, so the book is then never full.
    /// </summary>
    public bool IsFull => Plan.MaxBookmarks is { } cap && _bookmarks.Count >= cap;
    public bool FoldersFull => Plan.MaxBookmarkFolders is { } cap && _folders.Count >= cap;

    /// <summary>
    /// Folder colors cycle through the palette by remainder; for example, ColorIndex 9 with 7
    /// colors gives Colors[2].
    /// </summary>
    public static string ColorOf(BookmarkFolder folder) => Colors[folder.ColorIndex % Colors.Count];

    #region Defter

    private sealed class Stored
    {
        public List<BookmarkFolder> Folders { get; set; } = default!;
        public List<Bookmark> Bookmarks { get; set; } = default!;
    }

    public void Load()
    {
        try
        {
            if (File.Exists(_path))
            {
                var stored = JsonSerializer.Deserialize<Stored>(DpapiProtector.Unprotect(File.ReadAllBytes(_path), Purpose));
                if (stored is not null)
                {
                    _folders = stored.Folders ?? new List<BookmarkFolder>();
                    _bookmarks = stored.Bookmarks ?? new List<Bookmark>();
                }
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.Cryptography.CryptographicException or JsonException)
        {
            // On a read, decrypt or parse failure, the current lists stay as they were and only a
            // warning is logged.
            _log.Warn("Asu Imleci: listesi okunamadi", e);
        }
    }

    #endregion

    #region Kadrolar

    /// <param name="paths">Eklenecek şeyler; dizinler ve dosyalar.</param>
    /// <param name="folderId">Nereye; kök için <c>null</c>.</param>
    public BookmarkAdd Add(IEnumerable<string> paths, string? folderId, DateTimeOffset now)
    {
        // An unknown folder id falls back to the root, so new bookmarks never point at a missing
        // folder.
        if (folderId is not null && _folders.All(f => f.Id != folderId))
            folderId = null;

        // Duplicates are judged within the target folder only, ignoring case; the same set also
        // catches repeats inside paths itself.
        var existing = new HashSet<string>(InFolder(folderId).Select(b => b.Path), StringComparer.OrdinalIgnoreCase);
        var added = new List<Bookmark>();
        var refused = 0;
        foreach (var raw in paths)
        {
            // Dizin mi dosya mı; ikisi de yoksa alınmaz.
            var dir = Directory.Exists(raw);
            if (!dir && !File.Exists(raw))
                continue;
            // Paths already present are skipped silently and are not counted as refused.
            if (!existing.Add(raw))
                continue;
            // The check counts the queued bookmarks too: with cap 10, 9 stored and 3 new paths,
            // one is added and two are refused.
            if (Plan.MaxBookmarks is { } cap && _bookmarks.Count + added.Count >= cap)
            {
                refused++;
                continue;
            }

            added.Add(new Bookmark(Guid.NewGuid().ToString("N"), raw, dir, folderId, now));
        }

        if (added.Count > 0)
        {
            // New bookmarks go to the front of the list, in the order they were given.
            _bookmarks.InsertRange(0, added);
            Commit();
        }
        return new BookmarkAdd(added.Count, refused);
    }

    public void Remove(string id)
    {
        if (_bookmarks.RemoveAll(b => b.Id == id) > 0)
            Commit();
    }

    /// <summary>Kadroyu başka kümeye taşır. Hedef kümede aynı yol zaten varsa kadro silinir.</summary>
    public void Move(string id, string? folderId)
    {
        var idx = _bookmarks.FindIndex(b => b.Id == id);
        if (idx < 0 || _bookmarks[idx].FolderId == folderId)
            return;

        var mine = _bookmarks[idx];
        // If the target folder already has this path (ignoring case), the moved bookmark is
        // dropped instead of duplicated.
        if (InFolder(folderId).Any(b => string.Equals(b.Path, mine.Path, StringComparison.OrdinalIgnoreCase)))
        {
            _bookmarks.RemoveAt(idx);
        }
        else
        {
            // Records are immutable, so the entry is replaced with a copy and keeps its position
            // in the list.
            _bookmarks[idx] = mine with { FolderId = folderId };
        }
        Commit();
    }

    #endregion

    #region Kümeler

    public BookmarkFolder? AddFolder(string name)
    {
        name = name.Trim();
        if (name.Length == 0 || FoldersFull)
            return null;

        // The next index is one past the highest in use rather than the count, so colors keep
        // stepping forward after deletions; for example, indices 0 and 4 give 5.
        var colorIndex = _folders.Count == 0 ? 0 : _folders.Max(f => f.ColorIndex) + 1;
        var folder = new BookmarkFolder(Guid.NewGuid().ToString("N"), name, colorIndex);
        _folders.Add(folder);
        Commit();
        return folder;
    }

    public void RenameFolder(string id, string name)
    {
        name = name.Trim();
        var idx = _folders.FindIndex(f => f.Id == id);
        if (idx >= 0 && name.Length > 0 && name != _folders[idx].Name)
        {
            _folders[idx] = _folders[idx] with { Name = name };
            Commit();
        }
    }

    public void DeleteFolder(string id)
    {
        if (_folders.RemoveAll(f => f.Id == id) == 0)
            return;

        // Bookmarks of the deleted folder are kept and moved to the root.
        _bookmarks = _bookmarks.Select(b => b.FolderId == id ? b with { FolderId = null } : b).ToList();
        Commit();
    }

    #endregion

    /// <summary>Önce geçici dosyaya yazar, sonra asıl dosyanın yerine taşır.</summary>
    private void Commit()
    {
        try
        {
            var bytes = DpapiProtector.Protect(
                JsonSerializer.SerializeToUtf8Bytes(new Stored { Folders = _folders, Bookmarks = _bookmarks }),
                Purpose);

            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var tmp = _path + ".tmp";
            File.WriteAllBytes(tmp, bytes);
            // Writing to a .tmp file and then moving it over the target means a failed write
            // leaves the previous file in place.
            File.Move(tmp, _path, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.Cryptography.CryptographicException)
        {
            _log.Warn("Asu Imleci kaydedilemedi", e);
        }
        // Changed fires even when saving failed, because the in-memory lists have already changed.
        Changed?.Invoke();
    }
}
