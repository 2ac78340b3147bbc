/*
 * Keeps an undoable, in-memory list of page slots for one opened PDF and writes that list back out
 * as a file. Every edit builds a new PageSlot array and passes it to Apply, which pushes the old
 * array onto the undo stack unless a mark gesture is open, so a whole gesture becomes one undo
 * step. Slots point at pages of the opened file, at pages of other PDFs held in _sources, or at
 * blank pages. Save, Save as and Extract all go through WriteAsync, whose Build step rebuilds a
 * fresh copy of the main document from the slots. After writing, Save reloads the new file and
 * resets the editor onto it.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf.Annotations;
using PdfSharp.Pdf.IO;
namespace MeldeRio.Windows.Office.Pdf;
public sealed class PdfPageEditor : IDisposable
{
    /// <summary>
    /// 32 MiB is 33,554,432 bytes; SizeLimitMessage states the same limit as text.
    /// </summary>
    public const long MaxEncryptedSourceBytes = 32L * 1024 * 1024;
    public const string SizeLimitMessage = "Encrypted PDF editing, compression and merging support up to 32 MiB. Open larger encrypted PDFs in View.";
    readonly string _path;
    /// <summary>
    /// Open PDFs keyed by full path, compared case-insensitively. The opened file must stay under
    /// _path, because Build and WriteAsync look it up there. Entries are disposed by Reset and
    /// Dispose.
    /// </summary>
    readonly Dictionary<string, PdfFile> _sources = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both stacks hold whole page arrays. Apply always makes a new array and no array is changed
    /// afterwards, so each pushed array stays a valid snapshot.
    /// </summary>
    readonly Stack<PageSlot[]> _undo = new();
    readonly Stack<PageSlot[]> _redo = new();
    PageSlot[] _pages = Array.Empty<PageSlot>();
    /// <summary>
    /// The array last loaded or written by Save or Save as. IsDirty compares against it.
    /// </summary>
    PageSlot[] _saved = Array.Empty<PageSlot>();
    /// <summary>
    /// Page array captured by BeginMarkGesture. While it is set, Apply skips the history.
    /// </summary>
    PageSlot[]? _gesture;
    bool _disposed;
    /// <summary>
    /// Moves the temp file over the target. The default passes a null backup path, so no backup
    /// copy is kept.
    /// </summary>
    internal Action<string, string> ReplaceFile { get; set; } = (temp, target) => File.Replace(temp, target, null);
    PdfPageEditor(string path) => _path = path;
    /// <summary>
    /// The editor does not own the loaded file until Reset stores it, so a failing Reset disposes
    /// the file here.
    /// </summary>
    public static PdfPageEditor Open(string path, string? password = null)
    {
        var file = PdfFile.Load(path, password);
        var editor = new PdfPageEditor(file.Path);
        try { editor.Reset(file); } catch { file.Dispose(); throw; }
        return editor;
    }
    public IReadOnlyList<PageSlot> Pages { get { Check(); return Array.AsReadOnly(_pages); } }
    public event EventHandler? Changed;
    /// <summary>
    /// Uses each slot's default equality, so mark edits count as changes. PagesChanged compares
    /// only source, index and rotation, so it stays false after mark-only edits.
    /// </summary>
    public bool IsDirty { get { Check(); return !_pages.SequenceEqual(_saved); } }
    public bool PagesChanged { get { Check(); return !_pages.Select(p => (p.Source, p.SourceIndex, p.Rotation)).SequenceEqual(_saved.Select(p => (p.Source, p.SourceIndex, p.Rotation))); } }
    public bool CanUndo { get { Check(); return _undo.Count > 0; } }
    public bool CanRedo { get { Check(); return _redo.Count > 0; } }
    public bool HasDigitalSignatures { get; private set; }
    public PdfPageEditor Snapshot()
    {
        Check();
        // The copy shares the current array and treats it as saved, so it starts clean and with
        // empty undo and redo history.
        var copy = new PdfPageEditor(_path) { _pages = _pages, _saved = _pages, HasDigitalSignatures = HasDigitalSignatures };
        // Each source is retained for the copy, so disposing either editor still leaves the other
        // its own reference.
        foreach (var source in _sources) copy._sources.Add(source.Key, source.Value.Retain());
        return copy;
    }
    public void Move(IReadOnlyList<int> pages, int targetIndex)
    {
        var selected = Selection(pages); Index(targetIndex);
        var list = _pages.Where((_, i) => !selected.Contains(i)).ToList();
        // Selected pages keep their order and land before the page that was at targetIndex.
        // Example: pages A B C D E, moving [0,1] to 4 leaves C D E, and inserting at 4−2=2 gives C
        // D A B E.
        list.InsertRange(targetIndex - selected.Count(i => i < targetIndex), selected.Select(i => _pages[i]));
        Apply(list);
    }
    public void Delete(IReadOnlyList<int> pages)
    {
        var selected = Selection(pages);
        if (selected.Length == _pages.Length) throw new OfficeException(OfficeErrorKind.Unsupported, _path, null, "A PDF must keep at least one page.");
        Apply(_pages.Where((_, i) => !selected.Contains(i)));
    }
    public void Rotate(IReadOnlyList<int> pages, int degrees)
    {
        var selected = Selection(pages);
        // Only quarter and half turns are accepted. Normalize keeps the stored delta in 0–359, so
        // 270 + 180 = 450 becomes 90.
        if (degrees is not (90 or 180 or -90 or -180)) throw new ArgumentOutOfRangeException(nameof(degrees));
        Apply(_pages.Select((page, i) => selected.Contains(i) ? page with { Rotation = Normalize(page.Rotation + degrees) } : page));
    }
    public void InsertBlank(int index)
    {
        Index(index);
        // A4 in points, used only when there are no pages.
        var size = new SizeF(595.276f, 841.89f);
        // Takes its size from the page at index, or from the last page when appending.
        if (_pages.Length > 0) { var source = _pages[Math.Min(index, _pages.Length - 1)]; size = source.Size;
            // Combines the slot's own rotation with the source page's /Rotate. When the result is
            // sideways, width and height are swapped so the blank page matches what is shown; a
            // 595×842 slot turned 90 yields an 842×595 blank.
            var rotation = source.Rotation; if (source.Source is not null) using (var document = _sources[source.Source].Open()) rotation += document.Pages[source.SourceIndex].Rotate; rotation = Normalize(rotation); if (rotation is 90 or 270) size = new SizeF(size.Height, size.Width); }
        // A blank slot has no source, index −1 and no rotation.
        var list = _pages.ToList(); list.Insert(index, new PageSlot(null, -1, 0, size)); Apply(list);
    }
    public void InsertFrom(string otherPdf, IReadOnlyList<int>? pages, int index, string? password = null)
    {
        Index(index);
        // An already open file is reused, and then password is ignored. ownedSource is true only
        // when the file was loaded here.
        var path = Path.GetFullPath(otherPdf); var ownedSource = !_sources.TryGetValue(path, out var source); source ??= PdfFile.Load(path, password);
        // If anything fails, a newly loaded file is disposed only if it never got registered in
        // _sources.
        try { using var document = source.Open();
        // A null list means every page. Indices are checked against the other file's page count.
        var selected = pages is null ? Enumerable.Range(0, document.PageCount).ToArray() : Selection(pages, document.PageCount);
        // The source is registered before Apply, so Build can find it for these slots.
        var list = _pages.ToList(); list.InsertRange(index, selected.Select(i => Slot(source.Path, document.Pages[i], i))); _sources[path] = source; Apply(list);
        }
        catch { if (ownedSource && !_sources.ContainsKey(path)) source.Dispose(); throw; }
    }
    public void Duplicate(IReadOnlyList<int> pages)
    {
        var selected = Selection(pages);
        // Each selected page appears twice in a row as the same slot. Build keeps the original
        // page for the first copy and imports the second.
        Apply(_pages.SelectMany((page, i) => selected.Contains(i) ? new[] { page, page } : new[] { page }));
    }
    public void Undo() => Restore(_undo, _redo);
    public void Redo() => Restore(_redo, _undo);
    public void BeginMarkGesture()
    {
        Check();
        if (_gesture is not null) throw new InvalidOperationException("A mark gesture is already active.");
        // Later Apply calls change _pages without recording history, until EndMarkGesture.
        _gesture = _pages;
    }
    public void EndMarkGesture(bool cancel = false)
    {
        Check();
        var start = _gesture;
        if (start is null) return;
        _gesture = null;
        // Nothing changed during the gesture, so no undo entry and no event.
        if (start == _pages) return;
        // Cancel reverts to the start without touching history. Otherwise the start array becomes
        // a single undo entry.
        if (cancel) _pages = start;
        else { _undo.Push(start); _redo.Clear(); }
        Changed?.Invoke(this, EventArgs.Empty);
    }
    public void ReplaceMark(int pageIndex, PdfMark mark)
    {
        Selection(new[] { pageIndex });
        mark = MarkGeometry.Freeze(mark);
        // Marks are matched by Nm, and the frozen mark replaces the old one in place.
        if (!_pages[pageIndex].Marks.Any(m => m.Nm == mark.Nm)) throw new ArgumentException("Annotation not found.", nameof(mark));
        SetMarks(pageIndex, _pages[pageIndex].Marks.Select(m => m.Nm == mark.Nm ? mark : m));
    }
    public string AddMark(int pageIndex, PdfMark mark)
    {
        Selection(new[] { pageIndex });
        mark = MarkGeometry.Freeze(mark);
        // Nm must be unique on a page, because replacing, removing and Build's removal step all
        // find marks by it.
        if (_pages[pageIndex].Marks.Any(m => m.Nm == mark.Nm)) throw new ArgumentException("An annotation with this name already exists on the page.", nameof(mark));
        SetMarks(pageIndex, _pages[pageIndex].Marks.Append(mark));
        return mark.Nm;
    }
    public PdfMark? RemoveMark(int pageIndex, string nm)
    {
        Selection(new[] { pageIndex });
        // Returns null and leaves the history untouched when no mark has that name.
        ArgumentException.ThrowIfNullOrWhiteSpace(nm); var removed = _pages[pageIndex].Marks.FirstOrDefault(m => m.Nm == nm); if (removed is not null) SetMarks(pageIndex, _pages[pageIndex].Marks.Where(m => m.Nm != nm)); return removed;
    }
    public IReadOnlyList<PdfMark> RemoveMarksAt(int pageIndex, Annotations.PointF point, double radius)
    {
        Selection(new[] { pageIndex });
        // The radius must be finite and not negative; zero is allowed.
        MarkGeometry.Validate(point); if (double.IsNaN(radius) || double.IsInfinity(radius) || radius < 0) throw new ArgumentOutOfRangeException(nameof(radius));
        var removed = _pages[pageIndex].Marks.Where(m => MarkGeometry.Hit(m, point, radius)).ToArray();
        // All hit marks are removed in a single SetMarks call, so they form one undo step.
        if (removed.Length > 0) { var names = removed.Select(m => m.Nm).ToHashSet(StringComparer.Ordinal); SetMarks(pageIndex, _pages[pageIndex].Marks.Where(m => !names.Contains(m.Nm))); }
        return Array.AsReadOnly(removed);
    }
    /// <summary>
    /// Replaces the marks of one page through Apply, so the change joins the history or the open
    /// gesture.
    /// </summary>
    void SetMarks(int pageIndex, IEnumerable<PdfMark> marks) { var list = Array.AsReadOnly(marks.ToArray()); Apply(_pages.Select((page, i) => i == pageIndex ? page with { Marks = list } : page)); }
    public Task ExtractAsync(IReadOnlyList<int> pages, string output, CancellationToken token = default)
    {
        var selected = Selection(pages);
        // Pages are written in ascending index order, because Selection sorts them. _saved is left
        // unchanged.
        return WriteAsync(selected.Select(i => _pages[i]).ToArray(), output, token);
    }
    public async Task SaveAsAsync(string output, CancellationToken token = default, bool flatten = false)
    {
        // The array is captured before the await, so edits made while writing are not marked as
        // saved.
        Check(); var pages = _pages; await WriteAsync(pages, output, token, flatten).ConfigureAwait(false); _saved = pages; Changed?.Invoke(this, EventArgs.Empty);
    }
    public async Task SaveAsync(CancellationToken token = default, bool flatten = false)
    {
        Check(); var pages = _pages;
        OfficeStaging? staging = null;
        // A hidden file with a random name, placed beside the opened file.
        var temp = Path.Combine(Path.GetDirectoryName(_path)!, $".{Guid.NewGuid():N}.pdf");
        try
        {
            // The temp file's stream is tracked as staging and released in finally.
            await WriteAsync(pages, temp, token, flatten, file => staging = OfficeStaging.Track(temp, file)).ConfigureAwait(false);
            // Reloads the written file with the original password.
            PdfFile saved = PdfFile.Load(temp, _sources[_path].Password, _path);
            try
            {
                using (var document = saved.Open())
                {
                    // Slots and signature state are read from the new file before the original is
                    // replaced. A failure up to this point leaves the original file untouched.
                    var slots = Slots(saved.Path, document);
                    var signatures = PdfStructure.HasSignatures(document);
                    // A reference comparison detects any Apply, Undo or Redo that ran during the
                    // write.
                    token.ThrowIfCancellationRequested(); Check(); if (pages != _pages) throw new InvalidOperationException("Pages changed during Save. Save again to include the latest edits.");
                    ReplaceFile(temp, _path);
                    // Reset disposes every old source, including imported PDFs, and clears the
                    // history, so the slots now point only at the saved file.
                    Reset(saved, slots, signatures);
                }
            }
            catch { saved.Dispose(); throw; }
            Changed?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            // After a successful replace the temp file is gone; otherwise the leftover file is
            // removed here.
            if (File.Exists(temp)) File.Delete(temp);
            staging?.Dispose();
        }
    }
    async Task WriteAsync(PageSlot[] slots, string output, CancellationToken token, bool flatten = false, Action<FileStream>? recordStaging = null)
    {
        Check(); var path = Path.GetFullPath(output);
        // Refuses to overwrite any open source, including the opened file itself.
        if (_sources.ContainsKey(path)) throw new OfficeException(OfficeErrorKind.Unsupported, path, null, "Use Save to replace the opened file; Save as and Extract require a new file.");
        // The main source's Encrypt is applied, so the output gets the opened file's encryption.
        token.ThrowIfCancellationRequested(); using var document = Build(slots, token, flatten); _sources[_path].Encrypt(document);
        // CreateNew fails if the output file already exists.
        using var file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
        // On failure the partial output file is closed and deleted.
        try { recordStaging?.Invoke(file); await PdfFile.SaveAsync(document, file, _path).ConfigureAwait(false); token.ThrowIfCancellationRequested(); await file.FlushAsync(token).ConfigureAwait(false); }
        catch { file.Dispose(); File.Delete(path); throw; }
    }
    PdfSharp.Pdf.PdfDocument Build(PageSlot[] slots, CancellationToken token, bool flatten)
    {
        var source = _sources[_path];
        var document = source.Open();
        var imports = new Dictionary<string, PdfSharp.Pdf.PdfDocument>(StringComparer.OrdinalIgnoreCase);
        try
        {
        return PdfFile.Guard(_path, () =>
        {
            // Captures the original pages before any AddPage call changes the page list.
            var original = document.Pages.Cast<PdfSharp.Pdf.PdfPage>().ToArray();
            var retained = new HashSet<PdfSharp.Pdf.PdfPage>();
            var output = new List<PdfSharp.Pdf.PdfPage>();
            foreach (var slot in slots)
            {
                token.ThrowIfCancellationRequested();
                // A blank slot becomes a new page of its stored size. The first slot for an
                // original page keeps that page object. Later slots for the same page, and pages
                // from other files, are copied from an Import-mode document that is opened once
                // per source and disposed in finally.
                PdfSharp.Pdf.PdfPage page;
                if (slot.Source is null) page = document.AddPage(new PdfSharp.Pdf.PdfPage { Width = PdfSharp.Drawing.XUnit.FromPoint(slot.Size.Width), Height = PdfSharp.Drawing.XUnit.FromPoint(slot.Size.Height) });
                else if (StringComparer.OrdinalIgnoreCase.Equals(slot.Source, _path) && retained.Add(original[slot.SourceIndex])) page = original[slot.SourceIndex];
                else
                {
                    if (!imports.TryGetValue(slot.Source, out var import)) imports[slot.Source] = import = _sources[slot.Source].Open(PdfDocumentOpenMode.Import);
                    // The import runs under PdfFile.Guard with the imported file's path rather
                    // than the main path.
                    page = PdfFile.Guard(slot.Source, () => document.AddPage(import.Pages[slot.SourceIndex]));
                }
                // Slot.Rotation is a delta added to the page's own /Rotate.
                page.Rotate = Normalize(page.Rotate + slot.Rotation);
                // Removal runs before adding. A replaced mark appears in both differences under
                // the same Nm, so this order leaves its new version on the page.
                foreach (var removed in slot.OriginalMarks.Where(m => !slot.Marks.Contains(m))) PdfAnnotationWriter.Remove(page, removed.Nm);
                foreach (var added in slot.Marks.Where(m => !slot.OriginalMarks.Contains(m))) PdfAnnotationWriter.Add(page, added);
                if (flatten) PdfAnnotationWriter.Flatten(page);
                output.Add(page);
            }
            // Prune and RemapLabels see the full original page set and what is retained before the
            // unused originals are removed.
            PdfStructure.Prune(document, original, retained);
            PdfStructure.RemapLabels(document, original.Length, slots, _path);
            foreach (var page in original.Where(page => !retained.Contains(page))) document.Pages.Remove(page);
            // Moves each output page to its position. Example: slots [original 1, original 0] keep
            // both pages, and p1 at index 1 is moved to 0.
            for (var page = 0; page < output.Count; page++)
            {
                var index = document.Pages.Cast<PdfSharp.Pdf.PdfPage>().ToList().IndexOf(output[page]);
                if (index != page) document.Pages.MovePage(index, page);
            }
            return document;
        });
        }
        catch { document.Dispose(); throw; }
        finally { foreach (var import in imports.Values) import.Dispose(); }
    }
    void Apply(IEnumerable<PageSlot> pages)
    {
        // Outside a gesture the previous array becomes an undo step and redo is cleared. Inside a
        // gesture history is left to EndMarkGesture.
        var next = pages.ToArray(); if (_gesture is null) { _undo.Push(_pages); _redo.Clear(); } _pages = next; Changed?.Invoke(this, EventArgs.Empty);
    }
    void Restore(Stack<PageSlot[]> from, Stack<PageSlot[]> to)
    {
        // An empty stack makes Undo or Redo do nothing.
        Check(); if (!from.TryPop(out var next)) return;
        to.Push(_pages); _pages = next; Changed?.Invoke(this, EventArgs.Empty);
    }
    int[] Selection(IReadOnlyList<int> pages, int? count = null)
    {
        Check(); ArgumentNullException.ThrowIfNull(pages);
        // Rejects an empty list or any index outside 0..count−1. count is the other file's page
        // count, or the current page count when not given.
        if (pages.Count == 0 || pages.Any(i => i < 0 || i >= (count ?? _pages.Length))) throw new ArgumentOutOfRangeException(nameof(pages));
        // Duplicates are removed and the result is sorted, so [3,1,3] becomes [1,3].
        return pages.Distinct().Order().ToArray();
    }
    /// <summary>
    /// index may equal the page count, meaning append.
    /// </summary>
    void Index(int index) { Check(); if (index < 0 || index > _pages.Length) throw new ArgumentOutOfRangeException(nameof(index)); }
    void Reset(PdfFile source, PageSlot[]? slots = null, bool? signatures = null)
    {
        // New slots are computed before the old sources are disposed, so a failure here leaves the
        // editor as it was.
        if (slots is null) using (var document = source.Open()) { slots = PdfFile.Guard(source.Path, () => Slots(source.Path, document)); signatures = PdfFile.Guard(source.Path, () => PdfStructure.HasSignatures(document)); }
        foreach (var file in _sources.Values) file.Dispose();
        // _pages and _saved share one array, so the editor starts clean with no history.
        _sources.Clear(); _sources[source.Path] = source; _pages = _saved = slots; _gesture = null; HasDigitalSignatures = signatures!.Value; _undo.Clear(); _redo.Clear();
    }
    static PageSlot[] Slots(string path, PdfSharp.Pdf.PdfDocument document) => document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select((page, index) => Slot(path, page, index)).ToArray();
    static PageSlot Slot(string path, PdfSharp.Pdf.PdfPage page, int index)
    {
        var marks = PdfAnnotationWriter.List(page);
        // Falls back to MediaBox when the CropBox has no positive width and height.
        var box = page.CropBox.Width > 0 && page.CropBox.Height > 0 ? page.CropBox : page.MediaBox;
        // Rotation starts at 0 because it is a delta on top of OriginalRotation. Marks and
        // OriginalMarks start equal, so Build sees no mark changes until an edit.
        return new PageSlot(path, index, 0, new SizeF((float)page.Width.Point, (float)page.Height.Point)) { Marks = marks, OriginalMarks = marks, OriginalRotation = page.Rotate, Origin = new Annotations.PointF((float)box.X1, (float)box.Y1), ViewBox = new SizeF((float)box.Width, (float)box.Height) };
    }
    /// <summary>
    /// C# % keeps the sign of the dividend, so −90 becomes 270 and 450 becomes 90.
    /// </summary>
    static int Normalize(int degrees) { var value = degrees % 360; return value < 0 ? value + 360 : value; }
    void Check() => ObjectDisposedException.ThrowIf(_disposed, this);
    public void Dispose()
    {
        // A second call does nothing. After disposal Check throws from the members that call it.
        if (_disposed) return; _disposed = true;
        foreach (var file in _sources.Values) file.Dispose();
        _sources.Clear(); _pages = _saved = Array.Empty<PageSlot>(); _gesture = null; _undo.Clear(); _redo.Clear();
    }
}
