/*
 * Shows a BookmarkBook in the island's Bookmarks tab: it subscribes to the book's changes, marks
 * the tab dirty, and rebuilds the folder column and card grid from the book, the picked folder and
 * the search text. A rebuild clears the dirty flag, so a hidden tab stays dirty until
 * SyncBookmarks shows it again. Files reach the book from a grid drop or an open-file dialog, both
 * refused while the free tier is full, and previews load in the background and rebuild the grid
 * when ready. Search and folder naming claim the keyboard through SetBookmarkFocus.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;

namespace MeldeRio.Windows.App.Island;

/// <summary>The Bookmarks tab: the book it shows, its folder column, search, the card grid and
/// dropping files onto it; which drop strip is open under the drop view.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>
    /// Id of the folder the grid shows; null means all bookmarks.
    /// </summary>
    private string? _bmFolderId;

    /// <summary>The bookmark book the tab shows; its changes mark the grid for a rebuild.</summary>
    public void AttachBookmarks(BookmarkBook book)
    {
        // The previous book is unsubscribed first, so attaching the same book twice still leaves
        // one handler.
        if (_bookmarks is { } old) old.Changed -= OnBookmarksChanged;
        _bookmarks = book;
        book.Changed += OnBookmarksChanged;
        _bookmarksDirty = true;
        Render();
    }

    /// <summary>
    /// The work is queued on the dispatcher, so the flag and the rebuild run on the window's thread
    /// whichever thread raises Changed.
    /// </summary>
    private void OnBookmarksChanged() => Dispatcher.BeginInvoke(() =>
    {
        _bookmarksDirty = true;
        if (_bookmarksShown) RebuildBookmarks(false);
        if (_mode != IslandMode.Hidden) Render();
    });

    private bool BookmarksActive => _bookmarks is not null;

    /// <summary>The free tier's list is full: saving more asks for premium.</summary>
    private bool BookmarksLocked => _bookmarks is { IsFull: true } && !Plan.IsPremium;

    /// <summary>Which strip opens under the drop zones for the drag in flight.</summary>
    private DropStrip StripOpen =>
        !_uploadHover ? DropStrip.None
        : ToolsStripOpen ? DropStrip.Tools
        : _personalTarget && PersonalZoneShown ? DropStrip.Personal
        : LanStripOpen ? DropStrip.Lan
        : _dragBookmark && _bmTarget && !BookmarksLocked ? DropStrip.Bookmarks
        : DropStrip.None;

    /// <summary>
    /// Only exactly one takes the singular text; zero and all other counts use the formatted
    /// plural.
    /// </summary>
    private static string ItemCount(int n) => n == 1 ? Strings.Bm_OneItem : Strings.Format(Strings.Bm_Items, n);

    private static Brush FolderBrush(BookmarkFolder folder) => SharedFolderBrush(folder.ColorIndex);

    /// <summary>Saves the paths into the book (in the folder, if one), counting what the plan refused.</summary>
    private static (int Saved, int Skipped) AddBookmarks(BookmarkBook book, IReadOnlyList<string> paths, string? folderId)
    {
        // Paths that are neither a file nor a directory are dropped before the book sees them, so
        // they count as neither saved nor skipped; e.g. three paths, one gone and one refused,
        // give (1, 1).
        var added = book.Add(paths.Where(p => File.Exists(p) || Directory.Exists(p)), folderId, DateTimeOffset.UtcNow);
        return (added.Added, added.Refused);
    }

    /// <summary>The texts and the folder column of the tab.</summary>
    private void InitBookmarksUi()
    {
        BmSearchInput.ToolTip = Strings.Bm_Search;
        BmSearchButton.ToolTip = Strings.Bm_Search;
        BmEmpty.Text = Strings.Bm_Empty;
        BookmarksTab.Content = Strings.Island_Tab_Bookmarks;
        // The Tag marks the column as wired, so a second call refreshes the texts without adding
        // every handler again.
        if (BmFolders.Tag is null)
        {
            BmFolders.Tag = nameof(BmFolders);
            BmFolders.KeyboardWanted += () => SetBookmarkFocus(true);
            // The bookmark book keeps its own folders; a new one is shown at once, one past the plan's cap asks for premium.
            BmFolders.CreateRequested += name =>
            {
                if (_bookmarks is not { } book) return;
                if (book.AddFolder(name) is { } folder) _bmFolderId = folder.Id;
                else if (book.FoldersFull) RequestPremium();
            };
            BmFolders.RenameRequested += (id, name) => _bookmarks?.RenameFolder(id, name);
            BmFolders.DeleteRequested += id => _bookmarks?.DeleteFolder(id);
            BmFolders.Picked += id =>
            {
                _bmFolderId = id;
                RebuildBookmarks(true);
            };
            BmFolders.PremiumRequested += RequestPremium;
            BmFolders.FolderDrop += (id, e) =>
            {
                // Only drags carrying the island's own bookmark-id format move a bookmark; other
                // data dropped on a folder is left unhandled.
                if (_bookmarks is { } book && e.Data.GetData(BookmarkDragFormat.Name) is string bookmarkId)
                {
                    book.Move(bookmarkId, id);
                    e.Handled = true;
                }
            };
        }
    }

    /// <summary>The tab came on stage or left it: a shown tab is rebuilt when its book changed.</summary>
    private void SyncBookmarks(bool shown)
    {
        // True only on the hidden-to-shown step, which forces a rebuild and its rise-in animation;
        // an already shown tab rebuilds, unanimated, only when dirty.
        var appearing = shown && !_bookmarksShown;
        _bookmarksShown = shown;
        if (!shown)
        {
            SetBookmarkFocus(false);
            return;
        }
        if (appearing || _bookmarksDirty) RebuildBookmarks(appearing);
    }

    /// <summary>The folder column and the card grid: the add tile, the bookmarks of the folder that match the
    /// search (with their previews), and locked slots past the free tier's cap.</summary>
    private void RebuildBookmarks(bool animate)
    {
        if (_bookmarks is not { } book) return;
        _bookmarksDirty = false;
        // A picked folder that was deleted falls back to all bookmarks, so the First lookup for
        // the title below cannot fail.
        if (_bmFolderId is { } picked && book.Folders.All(f => f.Id != picked)) _bmFolderId = null;
        var folders = book.Folders.Select(f => new FolderEntry(f.Id, f.Name, FolderBrush(f), book.CountIn(f.Id).ToString(CultureInfo.CurrentCulture))).ToList();
        BmFolders.Show(new FolderView(Strings.Bm_AllBookmarks, AllGlyph, book.Count.ToString(CultureInfo.CurrentCulture), folders,
            _bmFolderId ?? string.Empty, _bmFolderId is null));
        // The trimmed query is matched against the file name only, ignoring case in the current
        // culture, so " rep " finds "Report.pdf" but not a file under a "Reports" folder.
        var query = _bmQuery.Trim();
        var items = (_bmFolderId is null ? book.Bookmarks : book.InFolder(_bmFolderId))
            .Where(b => query.Length == 0 || Path.GetFileName(b.Path).Contains(query, StringComparison.CurrentCultureIgnoreCase))
            .OrderByDescending(b => b.AddedAt)
            .ToList();
        var cards = new List<BmCard>();
        // The add tile and the locked slot appear only without a query, so search results hold
        // matching bookmarks alone.
        if (query.Length == 0) cards.Add(new BmCard(BmCardKind.Add, null, Strings.Bm_AddFiles, Strings.Bm_AddHint, Strings.Bm_AddFiles));
        foreach (var bookmark in items) cards.Add(ToBmCard(bookmark));
        if (BookmarksLocked && query.Length == 0)
            cards.Add(new BmCard(BmCardKind.Locked, null, Strings.Bm_Full, Strings.Bm_FullHint, Strings.Bm_GetPremium));
        BmGrid.ItemsSource = cards;
        BmEmpty.Text = query.Length > 0 ? Strings.Bm_NoMatch : Strings.Bm_Empty;
        // An empty folder in a non-empty book shows just the add tile, not the empty text.
        BmEmpty.Visibility = Visible(items.Count == 0 && (query.Length > 0 || book.Count == 0));
        BmTitle.Text = query.Length > 0 ? Strings.Format(Strings.Bm_ResultsFor, query)
            : _bmFolderId is { } id ? book.Folders.First(f => f.Id == id).Name : Strings.Bm_AllBookmarks;
        BmSub.Text = ItemCount(items.Count);
        if (animate) RiseIn(BmScroll, 8, 300);
        // At most 24 previews start per rebuild; a path already loading holds an entry, so it is
        // not asked twice, and later rebuilds pick up the rest.
        foreach (var bookmark in items.Where(b => !b.IsDirectory && !_bmPreviews.ContainsKey(b.Path)).Take(24))
            _ = LoadBookmarkPreviewAsync(bookmark.Path);
    }

    private BmCard ToBmCard(Bookmark bookmark)
    {
        // Trailing separators are trimmed so a directory path like "C:\Docs\" gives "Docs"; if no
        // name remains, the full path is shown.
        var name = Path.GetFileName(bookmark.Path.TrimEnd('\\', '/'));
        if (name.Length == 0) name = bookmark.Path;
        // Existence is checked once per path and cached, so a card keeps that first answer for as
        // long as the entry stays in _bmMeta.
        if (!_bmMeta.TryGetValue(bookmark.Path, out var meta))
        {
            meta = (File.Exists(bookmark.Path) || Directory.Exists(bookmark.Path), name);
            _bmMeta[bookmark.Path] = meta;
        }
        // The subtitle keeps the whole upper-cased extension while the badge is cut to four
        // letters, e.g. "data.parquet" shows "PARQUET" and "PARQ".
        var ext = bookmark.IsDirectory ? string.Empty : Path.GetExtension(bookmark.Path).TrimStart('.').ToUpperInvariant();
        var missing = !meta.Ok;
        _bmPreviews.TryGetValue(bookmark.Path, out var preview);
        return new BmCard(BmCardKind.Item, bookmark, name, missing ? Strings.Bm_Missing : ext,
            missing ? $"{name}, {Strings.Bm_Missing}" : name)
        {
            Ext = ext.Length > 4 ? ext[..4] : ext,
            Missing = missing,
            Preview = preview,
            IsVideo = ext is "MP4" or "MOV" or "MKV" or "AVI" or "WEBM",
        };
    }

    private async Task LoadBookmarkPreviewAsync(string path)
    {
        // The null placeholder marks the path as loading, so rebuilds during the await start no
        // second load.
        _bmPreviews[path] = null!;
        var preview = await LoadPreviewAsync(path);
        if (preview is null)
        {
            // A failed load removes the placeholder, letting a later rebuild try again.
            _bmPreviews.Remove(path);
            return;
        }
        _bmPreviews[path] = preview;
        // A hidden tab gets the preview at its next rebuild.
        if (_bookmarksShown) RebuildBookmarks(false);
    }

    /// <summary>Lets the overlay take the keyboard while a bookmark control (search, folder name) types.</summary>
    private void SetBookmarkFocus(bool on)
    {
        if (_bmFocus == on) return;
        // The flag is recorded before the handle check, so a call made before the window has a
        // handle is remembered yet changes nothing.
        _bmFocus = on;
        var handle = new WindowInteropHelper(this).Handle;
        if (handle == 0) return;
        // The window stays activatable while the typing panel or viewer keys still want the
        // keyboard, so ending bookmark focus does not take it from them.
        OverlayNative.SetActivatable(handle, on || _typingPanel || _viewerKeys);
        if (on)
        {
            // The window that had the foreground is kept in _keysFrom before the overlay activates
            // itself.
            _keysFrom = OverlayNative.Foreground();
            Activate();
        }
    }

    /// <summary>A press on the tab outside the search box ends typing in it.</summary>
    private void OnBookmarksPanelPress(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is DependencyObject hit && IsInside(hit, BmSearch)) return;
        if (BmSearchInput.IsKeyboardFocusWithin) Keyboard.ClearFocus();
        // While the list is full, any press on the grid asks for premium instead of reaching a
        // card.
        if (BookmarksLocked && e.OriginalSource is DependencyObject target && IsInside(target, BmGrid))
        {
            e.Handled = true;
            RequestPremium();
        }
    }

    private void OnBmSearchClick(object sender, RoutedEventArgs e)
    {
        SetBookmarkFocus(true);
        BmSearchInput.Focus();
        Keyboard.Focus(BmSearchInput);
    }

    private void OnBmSearchText(object sender, TextChangedEventArgs e)
    {
        _bmQuery = BmSearchInput.Text;
        RebuildBookmarks(false);
    }

    private void OnBmSearchKey(object sender, KeyEventArgs e)
    {
        if (e.Key != System.Windows.Input.Key.Escape) return;
        e.Handled = true;
        // Clearing the text goes through OnBmSearchText, which rebuilds the grid unfiltered.
        BmSearchInput.Text = string.Empty;
        Keyboard.ClearFocus();
        SetBookmarkFocus(false);
    }

    private void OnBmSearchBlur(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Losing focus with a query still typed keeps the overlay activatable.
        if (BmSearchInput.Text.Length == 0) SetBookmarkFocus(false);
    }

    /// <summary>Files dragged over the grid can be bookmarked (into the folder shown).</summary>
    private void OnBmGridDragOver(object sender, DragEventArgs e)
    {
        // Copy is offered even while locked; the drop itself then asks for premium.
        e.Effects = _bookmarks is not null && e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnBmGridDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;
        if (_bookmarks is not { } book || e.Data.GetData(DataFormats.FileDrop) is not string[] paths || paths.Length == 0) return;
        if (BookmarksLocked)
        {
            RequestPremium();
            return;
        }
        var (saved, skipped) = AddBookmarks(book, paths, _bmFolderId);
        // e.g. five paths with two refused report 3 of 5; paths that no longer exist are not
        // counted in either number.
        if (skipped > 0)
            ShowFeedback(Strings.Format(Strings.Bm_SavedPartial, saved, saved + skipped), true);
        // Every dropped path joins _bmFresh, including refused or missing ones.
        _bmFresh.UnionWith(paths);
        RebuildBookmarks(false);
    }

    private void OnBmCardDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: BmCard card }) return;
        if (card.Kind == BmCardKind.Add)
        {
            e.Handled = true;
            AddBookmarksFromDialog();
            return;
        }
        if (card.Kind == BmCardKind.Locked)
        {
            e.Handled = true;
            RequestPremium();
            return;
        }
        // Item cards only record the press and its position here.
        _bmPressed = card;
        _bmPressPoint = e.GetPosition(this);
    }

    private void AddBookmarksFromDialog()
    {
        if (_bookmarks is not { } book) return;
        if (BookmarksLocked)
        {
            RequestPremium();
            return;
        }
        _bmDialog = true;
        var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Title = Strings.Bm_AddFiles, CheckFileExists = true };
        var picked = dialog.ShowDialog(this) == true ? dialog.FileNames : [];
        _bmDialog = false;
        if (picked.Length == 0) return;
        // Unlike a drop, refusals from the dialog are not reported.
        AddBookmarks(book, picked, _bmFolderId);
        RebuildBookmarks(false);
    }

    /// <summary>The custom drag format that carries a bookmark's id inside the island.</summary>
    private static class BookmarkDragFormat
    {
        public const string Name = "MeldeRio.Bookmark";
    }

    /// <summary>Whether a point lies over a strip of the given width.</summary>
    private static class BookmarkMath
    {
        /// <summary>
        /// Both ends count: with from 10 and width 5, offsets 10 and 15 are over the strip.
        /// </summary>
        public static bool Over(double offset, double from, double width) => offset >= from && offset <= from + width;
    }
}
