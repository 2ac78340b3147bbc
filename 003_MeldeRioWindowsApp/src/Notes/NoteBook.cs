/*
 * Keeps note cards in memory and persists them as one DPAPI-protected JSON file at the given path,
 * with each card's pasted images in a separate protected file under a sibling directory. Load
 * fills the list; every change (Save, Delete, reminder updates, SetFolders when it reassigns
 * cards, NextDue when it moves daily reminders) goes through Commit, which rewrites the whole file
 * and raises Changed. Folders are held only in memory and supplied by the caller. Reminders are
 * stored as UTC instants, while daily repeats are worked out on the local calendar.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.App.Notes;

/// <summary>
/// カードを DPAPI 暗号化して保存するノートブック。
/// </summary>
internal sealed class NoteBook(string path, ICompanionLog log)
{
    public event Action? Changed;

    public IReadOnlyList<ClipboardFolder> Folders => _folders;

    /// <summary>未分類を含む全てのカード。順序は呼出側が整える。</summary>
    public IReadOnlyList<Note> Notes => _notes;

    public void Load()
    {
        try
        {
            if (!File.Exists(path)) return;
            // A missing file, or any read, decrypt or parse failure caught below, leaves the list
            // as it was; a stored null list becomes empty.
            var plain = DpapiProtector.Unprotect(File.ReadAllBytes(path), Purpose);
            if (JsonSerializer.Deserialize<Stored>(plain) is { } stored)
                _notes = stored.Notes ?? [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or JsonException)
        {
            log.Warn("Failed to load notes.", ex);
        }
    }

    private IReadOnlyList<ClipboardFolder> _folders = [];
    private List<Note> _notes = [];

    public Note? Find(string id) => _notes.Find(n => n.Id == id);
    /// <summary>
    /// Newest first by UpdatedAt; the query is deferred, so it reads the list when enumerated.
    /// </summary>
    public IEnumerable<Note> InFolder(string folderId) =>
        _notes.Where(n => n.FolderId == folderId).OrderByDescending(n => n.UpdatedAt);
    public int CountIn(string folderId) => _notes.Count(n => n.FolderId == folderId);
    /// <summary>
    /// A null MaxNotes means no limit; with a limit of 50, the 50th card makes the book full.
    /// </summary>
    public bool IsFull => Plan.MaxNotes is { } limit && _notes.Count >= limit;

    public bool Save(Note note, IReadOnlyList<byte[]>? images = null)
    {
        // A matching Id replaces the card in place even when full; only a new card is refused, and
        // then no images are written and false is returned.
        var index = _notes.FindIndex(n => n.Id == note.Id);
        if (index >= 0) _notes[index] = note;
        else if (IsFull) return false;                    // 上限。新規だけ拒む
        else _notes.Add(note);
        // Null leaves stored images untouched, while an empty list deletes them.
        if (images is not null) SaveImages(note.Id, images);
        Commit();
        return true;
    }

    public void Delete(string id)
    {
        // An unknown id changes nothing and raises no Changed.
        if (_notes.RemoveAll(n => n.Id == id) > 0)
        {
            SaveImages(id, []);                            // 画像も消す
            Commit();
        }
    }

    /// <summary>カードに貼った画像。無ければ空。</summary>
    public IReadOnlyList<byte[]> ImagesOf(string id)
    {
        try
        {
            var image = ImagesPath(id);
            // A failed hex check, a missing file or a failed read all give an empty list.
            return image is not null && File.Exists(image)
                ? JsonSerializer.Deserialize<List<byte[]>>(
                      DpapiProtector.Unprotect(File.ReadAllBytes(image), ImagesPurpose)) ?? []
                : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or JsonException)
        {
            log.Warn("Failed to load note images.", ex);
            return [];
        }
    }

    /// <summary>
    /// カードの画像を置く場所。id が 16 進 32 字でなければ <see langword="null"/> なので、呼出側が
    /// どんな値を渡してもディレクトリの外を指す経路は作れない。
    /// </summary>
    private string? ImagesPath(string id) =>
        id.Length == 32 && id.All(Uri.IsHexDigit)
            ? Path.Combine(Path.GetDirectoryName(path)!, ImagesDirectoryName, id + ".bin")
            : null;

    /// <summary>空の一覧は「画像なし」で、ファイルを片付ける。</summary>
    private void SaveImages(string id, IReadOnlyList<byte[]> images)
    {
        var image = ImagesPath(id);
        // An id failing the hex check stores nothing, silently.
        if (image is null) return;
        try
        {
            if (images.Count == 0)
            {
                if (File.Exists(image)) File.Delete(image);
                return;
            }
            // All images go into one blob: the list is serialized as JSON, where byte arrays
            // become base64 strings, and then protected.
            var cipher = DpapiProtector.Protect(JsonSerializer.SerializeToUtf8Bytes(images), ImagesPurpose);
            // temp に書いて入れ替える（書きかけで残らない）
            Directory.CreateDirectory(Path.GetDirectoryName(image)!);
            var temp = image + ".tmp";
            File.WriteAllBytes(temp, cipher);
            File.Move(temp, image, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
        {
            log.Warn("Failed to save note images.", ex);   // 落とさない
        }
    }

    public void SetFolders(IEnumerable<ClipboardFolder> folders)
    {
        // The sequence is copied into a new list, so later changes to the caller's collection are
        // not seen.
        _folders = folders.ToList();
        // 分類が消えたら、そこのカードは「未分類」へ戻す
        var ids = _folders.Select(f => f.Id).ToHashSet(StringComparer.Ordinal);
        // Ordinal comparison, so folder ids differing only in case count as different.
        if (_notes.Any(n => n.FolderId is { } id && !ids.Contains(id)))
        {
            _notes = _notes.Select(n => n.FolderId is { } id && !ids.Contains(id)
                ? n with { FolderId = null } : n).ToList();
            Commit();
        }
        else Changed?.Invoke();
    }

    /// <summary>
    /// 今出すべき通知。見つからなければ <see langword="null"/>。
    /// <para>毎日の繰り返しで前の日のまま残っているものは、今日の時刻へ動かして保存する。</para>
    /// </summary>
    public Note? NextDue(DateTimeOffset now)
    {
        var today = now.ToLocalTime().Date;
        var moved = false;
        for (var i = 0; i < _notes.Count; i++)
        {
            // Only daily cards whose reminder is dated before today move. Example: DailyAt 08:00
            // with a reminder yesterday at 08:00 becomes today 08:00 local, even if that time has
            // passed, so it is due at once.
            if (_notes[i] is not { DailyAt: { } daily, RemindAt: { } at } note ||
                at.ToLocalTime().Date >= today) continue;
            _notes[i] = _notes[i] with { RemindAt = At(today, daily) };
            moved = true;
        }
        // Written only when something moved, since Commit rewrites the file and fires Changed.
        if (moved) Commit();

        // Of the cards whose reminder is at or before now, the one with the earliest reminder is
        // returned.
        return _notes.Where(n => n.RemindAt is { } at && at <= now)
            .MinBy(n => n.RemindAt);
    }

    /// <summary>通知を後回しにする時間。</summary>
    public static readonly TimeSpan SnoozeDelay = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Example: snoozing at 14:00 sets the reminder to 14:10; DailyAt is kept.
    /// </summary>
    public void Snooze(string id, DateTimeOffset now) => SetReminder(id, now + SnoozeDelay);

    /// <summary>
    /// A daily card moves to its next occurrence; any other card loses its reminder. An unknown id
    /// does nothing.
    /// </summary>
    public void ReminderDone(string id, DateTimeOffset now) =>
        SetReminder(id, Find(id)?.DailyAt is { } daily ? NextDaily(daily, now) : null);

    /// <summary>毎日定時の繰り返しが次に出す時刻。</summary>
    public static DateTimeOffset NextDaily(TimeSpan daily, DateTimeOffset now)
    {
        var today = now.ToLocalTime().Date;
        var at = At(today, daily);
        // Strictly later than now: with DailyAt 08:00, 07:59 gives today 08:00, while 08:00 or
        // 09:00 gives tomorrow 08:00.
        return at > now ? at : At(today.AddDays(1), daily);
    }

    private static DateTimeOffset At(DateTime day, TimeSpan time) =>
        new DateTimeOffset(DateTime.SpecifyKind(day + time, DateTimeKind.Local)).ToUniversalTime();

    private void SetReminder(string id, DateTimeOffset? at)
    {
        var index = _notes.FindIndex(n => n.Id == id);
        // An unknown id means no write and no Changed.
        if (index < 0) return;
        _notes[index] = _notes[index] with { RemindAt = at };
        Commit();
    }

    private void Commit()
    {
        try
        {
            // The whole list is serialized and encrypted each time, so the cost grows with the
            // number of cards.
            var cipher = DpapiProtector.Protect(
                JsonSerializer.SerializeToUtf8Bytes(new Stored { Notes = _notes }), Purpose);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // temp に書いてから入れ替える。書き込み中に落ちてもファイルが半分だけにならない
            var temp = path + ".tmp";
            File.WriteAllBytes(temp, cipher);
            File.Move(temp, path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
        {
            log.Warn("Failed to save notes.", ex);         // 落とさない
        }
        // Changed fires even when the write failed, so listeners see the in-memory state.
        Changed?.Invoke();
    }

    public const string FileName = "notes.bin";
    public const string ImagesDirectoryName = "note-images";
    /// <summary>
    /// Card and image files are protected with different purpose strings, the same one being used
    /// on write and on read.
    /// </summary>
    private const string Purpose = "notes";
    private const string ImagesPurpose = "note-images";

    /// <summary>直列化のための形。</summary>
    private sealed class Stored
    {
        public List<Note>? Notes { get; set; }
    }
}
