using MeldeRio.Windows.App.Bookmarks;

namespace MeldeRio.Windows.Tests.App;

public class BookmarkBookTests
{
    /// <summary>
    /// A fixed time, so saved entries compare equal after they are loaded again.
    /// </summary>
    static readonly DateTimeOffset Now = new(2026, 12, 13, 9, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Bookmarks_and_folders_are_saved_and_loaded_again()
    {
        using var folder = new StoreFolder();
        var note = folder.File("plan.txt");
        File.WriteAllText(note, "x");
        var book = new BookmarkBook(folder.File(BookmarkBook.FileName), folder);
        // AddFolder's result is nullable; here it must succeed. The stored name is trimmed, as the
        // load check on "Work" shows.
        var work = book.AddFolder(" Work ")!;
        // One file and one directory, so IsDirectory is checked after the reload.
        book.Add([note, folder.Path], work.Id, Now);
        // The same file again in the root: a path may sit in a folder and in the root at once.
        book.Add([note], null, Now);

        var again = new BookmarkBook(folder.File(BookmarkBook.FileName), folder);
        again.Load();

        Assert.Equal("Work", Assert.Single(again.Folders).Name);
        Assert.Equal(book.Folders, again.Folders);
        Assert.Equal(book.Bookmarks, again.Bookmarks);
        Assert.Equal(2, again.CountIn(work.Id));
        Assert.True(again.Bookmarks.Single(b => b.Path == folder.Path).IsDirectory);
    }

    [Fact]
    public void The_free_plan_caps_bookmarks_and_a_deleted_folder_hands_its_bookmarks_to_the_root()
    {
        using var folder = new StoreFolder();
        // Twenty-one real files, one more than the free plan takes.
        var files = Enumerable.Range(0, 21).Select(i => folder.File($"{i}.txt")).ToList();
        files.ForEach(f => File.WriteAllText(f, "x"));
        var book = new BookmarkBook(folder.File(BookmarkBook.FileName), folder);
        var work = book.AddFolder("Work")!;

        // A path already in the folder and one that does not exist are skipped, not refused.
        var added = book.Add([.. files, files[0], folder.File("gone.txt")], work.Id, Now);
        // Twenty fit before the book is full and the twenty-first is refused; the duplicate and
        // the missing path are in neither count.
        Assert.Equal(new BookmarkAdd(20, 1), added);
        Assert.True(book.IsFull);

        // The folder's twenty bookmarks move to the root, and the change is saved for the reload
        // below.
        book.DeleteFolder(work.Id);
        var again = new BookmarkBook(folder.File(BookmarkBook.FileName), folder);
        again.Load();
        Assert.Empty(again.Folders);
        Assert.Equal(20, again.CountIn(null));
    }
}
