namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// The clipboard history of this session, newest first. An entry that is pinned or put in a
/// folder is saved: it gets a bundle id, and <see cref="SavedChanged"/> and
/// <see cref="SavedRemoved"/> tell the bundle store to write or delete its file.
/// </summary>
/// <remarks>Used from the UI thread only.</remarks>
internal sealed class ClipboardHistory
{
    /// <summary>Entries neither pinned nor in a folder; the oldest beyond this are dropped.</summary>
    public const int MaxUnsaved = 100;

    /// <summary>Pinned or foldered entries; the island reports this number when it is reached.</summary>
    public const int MaxSaved = 100;

    private readonly List<ClipboardEntry> _items = [];
    private IReadOnlyList<ClipboardFolder> _folders = [];
    private long _nextId;

    /// <summary>Any change to the list, its folders, a pin or a link.</summary>
    public event Action? Changed;

    /// <summary>A saved entry was created or changed and must be written.</summary>
    public event Action<ClipboardEntry>? SavedChanged;

    /// <summary>The entry with this bundle id is no longer saved and its file must go.</summary>
    public event Action<string>? SavedRemoved;

    public IReadOnlyList<ClipboardEntry> Items => _items;

    public int Count => _items.Count;

    public IReadOnlyList<ClipboardFolder> Folders => _folders;

    public int CountIn(string folderId) => _items.Count(e => e.FolderId == folderId);

    /// <summary>The entries in a folder; null gives every entry.</summary>
    public IEnumerable<ClipboardEntry> ItemsIn(string? folderId) =>
        folderId is null ? _items : _items.Where(e => e.FolderId == folderId);

    public ClipboardEntry? Find(long id) => _items.Find(e => e.Id == id);

    /// <summary>
    /// Puts a new capture on top with a session id. A capture whose hash is already in the list
    /// moves that entry to the top instead, keeping its pin, folder and link.
    /// </summary>
    public ClipboardEntry Add(ClipboardEntry capture)
    {
        var index = _items.FindIndex(e => e.Hash == capture.Hash);
        ClipboardEntry entry;
        if (index >= 0)
        {
            entry = _items[index] with { CopiedAt = capture.CopiedAt, SourceApp = capture.SourceApp };
            _items.RemoveAt(index);
        }
        else
        {
            entry = capture with { Id = ++_nextId };
        }
        _items.Insert(0, entry);

        // Only unsaved entries count against the cap; the oldest of them go first.
        var dropped = _items.Where(e => !e.Saved).Skip(MaxUnsaved).Select(e => e.Id).ToHashSet();
        _items.RemoveAll(e => dropped.Contains(e.Id));
        if (entry.Saved)
        {
            SavedChanged?.Invoke(entry);
        }
        Changed?.Invoke();
        return entry;
    }

    /// <summary>Pins or unpins an entry. Pinning is refused once <see cref="MaxSaved"/> entries are saved.</summary>
    public void TogglePin(long id)
    {
        if (Find(id) is { } entry)
        {
            Update(entry, entry with { Pinned = !entry.Pinned });
        }
    }

    /// <summary>Moves an entry into a folder, or back to the root with null. False when that would
    /// save one entry more than <see cref="MaxSaved"/>.</summary>
    public bool MoveToFolder(long id, string? folderId)
    {
        if (Find(id) is not { } entry)
        {
            return false;
        }
        // A folder the app no longer has is the root.
        if (folderId is not null && _folders.All(f => f.Id != folderId))
        {
            folderId = null;
        }
        return Update(entry, entry with { FolderId = folderId });
    }

    public void SetLink(long id, CloudLink link)
    {
        if (Find(id) is { } entry)
        {
            Update(entry, entry with { Link = link });
        }
    }

    public void Remove(long id)
    {
        var index = _items.FindIndex(e => e.Id == id);
        if (index < 0)
        {
            return;
        }
        var entry = _items[index];
        _items.RemoveAt(index);
        if (entry.BundleId is { } bundleId)
        {
            SavedRemoved?.Invoke(bundleId);
        }
        Changed?.Invoke();
    }

    /// <summary>Removes every entry that is neither pinned nor in a folder.</summary>
    public void ClearUnpinned()
    {
        if (_items.RemoveAll(e => !e.Pinned && e.FolderId is null) > 0)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>The app's folder list. Entries in a folder that is gone go back to the root.</summary>
    public void SetFolders(IReadOnlyList<ClipboardFolder> folders)
    {
        _folders = folders;
        var ids = folders.Select(f => f.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var entry in _items.Where(e => e.FolderId is { } id && !ids.Contains(id)).ToList())
        {
            Update(entry, entry with { FolderId = null }, announce: false);
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// Puts saved bundles read from disk back in the list with session ids, newest first among the
    /// entries already there. Bundles already in the list are skipped; nothing is written back.
    /// </summary>
    public void Restore(IReadOnlyList<ClipboardEntry> saved)
    {
        foreach (var bundle in saved.OrderByDescending(e => e.CopiedAt))
        {
            if (bundle.BundleId is null || _items.Any(e => e.BundleId == bundle.BundleId))
            {
                continue;
            }
            var index = _items.FindIndex(e => e.CopiedAt < bundle.CopiedAt);
            _items.Insert(index < 0 ? _items.Count : index, bundle with { Id = ++_nextId });
        }
        Changed?.Invoke();
    }

    /// <summary>Empties the list in memory; saved files stay on disk.</summary>
    public void Clear()
    {
        _items.Clear();
        Changed?.Invoke();
    }

    /// <summary>
    /// Replaces an entry with its changed form, saving it when it is now pinned or foldered and
    /// unsaving it when it is neither. False when it would go past <see cref="MaxSaved"/>.
    /// </summary>
    private bool Update(ClipboardEntry entry, ClipboardEntry changed, bool announce = true)
    {
        var keep = changed.Pinned || changed.FolderId is not null;
        if (keep && !entry.Saved && _items.Count(e => e.Saved) >= MaxSaved)
        {
            return false;
        }
        changed = changed with { BundleId = keep ? entry.BundleId ?? Guid.NewGuid().ToString("N") : null };
        _items[_items.FindIndex(e => e.Id == entry.Id)] = changed;
        if (changed.Saved)
        {
            SavedChanged?.Invoke(changed);
        }
        else if (entry.BundleId is { } bundleId)
        {
            SavedRemoved?.Invoke(bundleId);
        }
        if (announce)
        {
            Changed?.Invoke();
        }
        return true;
    }
}
