using MeldeRio.Windows.App.Notes;

namespace MeldeRio.Windows.Tests.App;

public class NoteBookTests
{
    /// <summary>
    /// Each note gets a fresh id, one ticked item and a creation time of now.
    /// </summary>
    static Note NewNote(string title, DateTimeOffset? remindAt = null, TimeSpan? daily = null) =>
        new(Guid.NewGuid().ToString("N"), title, null, "<Section />", [new ChecklistItem("milk", true)],
            DateTimeOffset.UtcNow, remindAt, daily);

    [Fact]
    public void A_note_and_its_pictures_are_saved_and_loaded_again()
    {
        using var folder = new StoreFolder();
        var book = new NoteBook(folder.File(NoteBook.FileName), folder);
        var note = NewNote("Shopping") with { FolderId = "f1" };
        Assert.True(book.Save(note, [[1, 2, 3], [4]]));

        var again = new NoteBook(folder.File(NoteBook.FileName), folder);
        again.Load();

        var loaded = Assert.Single(again.Notes);
        // The checklist is compared on its own: inside record equality a list compares by
        // reference.
        Assert.Equal(note with { Checklist = loaded.Checklist }, loaded);
        Assert.Equal(note.Checklist, loaded.Checklist);
        // Pictures come back by note id, in the order saved.
        Assert.Equal([[1, 2, 3], [4]], again.ImagesOf(note.Id));
    }

    [Fact]
    public void The_free_plan_keeps_twenty_notes_but_an_edit_still_saves()
    {
        using var folder = new StoreFolder();
        var book = new NoteBook(folder.File(NoteBook.FileName), folder);
        var notes = Enumerable.Range(0, 20).Select(i => NewNote($"n{i}")).ToList();
        notes.ForEach(n => Assert.True(book.Save(n)));

        // A twenty-first new note is refused, but saving an existing id is an edit and passes.
        Assert.False(book.Save(NewNote("one too many")));
        Assert.True(book.Save(notes[0] with { Title = "edited" }));
        Assert.Equal(20, book.Notes.Count);
    }

    [Fact]
    public void A_done_daily_reminder_comes_round_again_and_a_done_one_off_is_cleared()
    {
        using var folder = new StoreFolder();
        var book = new NoteBook(folder.File(NoteBook.FileName), folder);
        var now = DateTimeOffset.UtcNow;
        // Daily at the current local time of day, first due a minute ago.
        var daily = NewNote("water", now.AddMinutes(-1), now.ToLocalTime().TimeOfDay);
        var once = NewNote("call", now.AddMinutes(-2));
        book.Save(daily);
        book.Save(once);

        Assert.Equal(once.Id, book.NextDue(now)?.Id);   // the earliest first
        book.ReminderDone(once.Id, now);
        // A one-off reminder is cleared once done.
        Assert.Null(book.Find(once.Id)!.RemindAt);

        book.ReminderDone(daily.Id, now);
        Assert.Equal(NoteBook.NextDaily(daily.DailyAt!.Value, now), book.Find(daily.Id)!.RemindAt);
        // The daily one has moved to its next time, so nothing is due now.
        Assert.Null(book.NextDue(now));
    }

    [Fact]
    public void A_daily_time_is_today_while_it_is_ahead_and_tomorrow_once_reached()
    {
        var today = DateTime.Today;
        var nine = new DateTimeOffset(today.AddHours(9));

        Assert.Equal(new DateTimeOffset(today.AddHours(10)), NoteBook.NextDaily(TimeSpan.FromHours(10), nine));
        // A time equal to now counts as reached and goes to tomorrow.
        Assert.Equal(new DateTimeOffset(today.AddDays(1).AddHours(9)), NoteBook.NextDaily(TimeSpan.FromHours(9), nine));
    }
}
