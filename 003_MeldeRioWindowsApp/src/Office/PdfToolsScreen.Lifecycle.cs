/*
 * Runs one tool screen's lifecycle: adding files, reading each file according to the tool,
 * reacting to job updates from the runner, and tearing down. AddFiles raises a loading counter and
 * chains LoadFilesAsync onto the previous Loading task, so successive batches of files are read
 * one after another. Each load lowers the counter and re-renders when it ends. CurrentJob marks
 * the batch this screen follows, and Update drops runner notifications from other batches before
 * it refreshes rows, picture statuses and result cards. Dispose sets a flag that the event
 * handlers and async paths check before they touch the UI.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen : UserControl, IDisposable
{
    private readonly Dictionary<int, (ToggleButton Button, Image Image)> _pages = new();
    private readonly HashSet<int> _requestedPages = new();
    internal Task PreviewLoading { get; private set; } = Task.CompletedTask;
    /// <summary>
    /// Paths that State.Accepts refused, each recorded once, collected across loads.
    /// </summary>
    private readonly List<string> _rejected = new();
    /// <summary>
    /// Job row per input. Update pushes job changes into these rows and Relocalize refreshes their
    /// text.
    /// </summary>
    private readonly Dictionary<ToolInput, JobRow> _rows = new();
    /// <summary>
    /// Status line per input, rewritten in Update from the current job's status.
    /// </summary>
    private readonly Dictionary<ToolInput, TextBlock> _pictureStatus = new();
    /// <summary>
    /// Decoded picture per input, filled only for PicturesToPdf during loading and emptied on
    /// Dispose.
    /// </summary>
    private readonly Dictionary<ToolInput, BitmapSource> _pictures = new();
    private readonly PdfThumbnailCache _thumbnails = new();
    /// <summary>
    /// Cancelled on Unloaded. Loaded reads a cancelled source as a sign that the options view must
    /// be rebuilt.
    /// </summary>
    private CancellationTokenSource _thumbnailWork = new();
    private CancellationTokenSource _excelWork = new();
    private string _number = "1-10";
    private string _ranges = "";
    private MeldeRio.Windows.Office.Pdf.PdfCompressionLevel _compressionLevel = MeldeRio.Windows.Office.Pdf.PdfCompressionLevel.Medium;
    private MeldeRio.Windows.Office.Pictures.PicturesToPdfOptions _pictureOptions = new();
    private MeldeRio.Windows.Office.Pictures.PdfToPicturesOptions _exportOptions = new();
    private MeldeRio.Windows.Office.Excel.MergeExcelOptions _excelOptions = new();

    internal PdfToolsScreen(ToolsHost host, MeldeRio.Windows.Office.Jobs.JobRunner runner, string toolId)
    {
        InitializeComponent();
        _host = host;
        _runner = runner;
        ToolId = toolId;
        State = new PdfToolState(toolId);
        Relocalize();
        UpdatePremium();
        // Only cancels, because the screen may be shown again. The _disposed guard matters because
        // Dispose has already disposed both sources, and Cancel on a disposed
        // CancellationTokenSource throws ObjectDisposedException.
        Unloaded += delegate { if (!_disposed) { _thumbnailWork.Cancel(); _excelWork.Cancel(); } };
        // If an earlier unload cancelled background work, RenderOptions rebuilds the options.
        // Thumbnails are queued again on every load either way.
        Loaded += delegate { if (_disposed) return; if (_thumbnailWork.IsCancellationRequested || _excelWork.IsCancellationRequested) RenderOptions(); QueueThumbnails(); };
    }

    internal string ToolId { get; }
    internal PdfToolState State { get; }
    internal MeldeRio.Windows.Office.Jobs.OfficeJob? CurrentJob { get; private set; }
    private bool IsPictureTool => ToolId is ToolIds.ConvertPicture or ToolIds.CompressPicture;
    private bool IsCompress => ToolId is ToolIds.CompressPdf or ToolIds.CompressPicture;
    /// <summary>
    /// These tools start one job per input, so a new drop after a run can replace the whole list in
    /// AddFiles.
    /// </summary>
    private bool OneJobPerFile => IsCompress || ToolId is ToolIds.ConvertPicture;
    /// <summary>
    /// Reads the runner's job list rather than CurrentJob alone, because a batch can hold several
    /// jobs. It is true while any of them is Waiting or Running.
    /// </summary>
    private bool Running => CurrentJob is { } current && _runner.Jobs.Any(j => j.BatchId == current.BatchId && j.Status is MeldeRio.Windows.Office.Jobs.JobStatus.Waiting or MeldeRio.Windows.Office.Jobs.JobStatus.Running);
    /// <summary>
    /// Also counts file loads still pending through _loading.
    /// </summary>
    private bool Busy => Running || _loading > 0;
    private bool IsMerge => ToolId is ToolIds.MergePdf or ToolIds.MergeExcel or ToolIds.MergeWord;
    private bool CompressDone => IsCompress && State.Inputs.Count == 1 && CurrentJob?.Status == MeldeRio.Windows.Office.Jobs.JobStatus.Done;
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads (IsMerge and the job is Done or Failed) or
    /// CompressDone.
    /// </summary>
    private bool HasResultCard => IsMerge && CurrentJob?.Status is MeldeRio.Windows.Office.Jobs.JobStatus.Done or MeldeRio.Windows.Office.Jobs.JobStatus.Failed || CompressDone;

    /// <summary>
    /// Tail of the chain of file loads. Each AddFiles call awaits the task stored here before it
    /// starts reading.
    /// </summary>
    internal Task Loading { get; private set; } = Task.CompletedTask;

    private void WordControls()
    {
        var panel = new StackPanel();
        var hint = ToolsVisual.Text(WordPresentation.Description(_wordMode), 13d, "MutedText");
        panel.Children.Add(ToolsVisual.Row(Strings.Tools_WordBetween, hint, Segment("WordBetween", new[] { Strings.Tools_WordPage, Strings.Tools_WordSection },
            _wordMode != MeldeRio.Windows.Office.Word.WordMergeMode.PageBreak ? 1 : 0, i =>
            {
                _wordMode = i == 0 ? MeldeRio.Windows.Office.Word.WordMergeMode.PageBreak : MeldeRio.Windows.Office.Word.WordMergeMode.NewSection;
                hint.Text = WordPresentation.Description(_wordMode);
            })));
        AddOption(panel, Strings.Tools_FileName, "", NameField());
        _validation = ToolsVisual.Text("", 13d, "ErrorText");
        _validation.Margin = new Thickness(20, 0, 20, 10);
        // Validation errors are announced politely by screen readers when their text changes.
        AutomationProperties.SetLiveSetting(_validation, AutomationLiveSetting.Polite);
        panel.Children.Add(_validation);
        var divider = new Border { Height = 1 };
        divider.SetResourceReference(Control.BackgroundProperty, "TaskBorder");
        panel.Children.Add(divider);
        // A new target folder re-renders the options so the save-to row shows the choice.
        panel.Children.Add(ToolsVisual.SaveToRow(Window.GetWindow(this), _folder, folder =>
        {
            _folder = folder;
            RenderOptions();
        }, Strings.Tools_NextFirst, true));
        OptionsPanel.Children.Add(ToolsVisual.Card(panel));
        // The banner text depends on the input paths and on whether the Word engine is available.
        // A null banner means the info box is skipped.
        var banner = WordPresentation.Banner(State.Inputs.Select(f => f.Path), _host.WordEngineAvailable);
        if (banner == null) return;
        var content = new DockPanel();
        var icon = ToolsVisual.Icon("\uE946", 18d, "AccentText", 18d, 2d);
        icon.Background = Brushes.Transparent;
        icon.Margin = new Thickness(0, 0, 10, 0);
        icon.VerticalAlignment = VerticalAlignment.Top;
        content.Children.Add(icon);
        content.Children.Add(ToolsVisual.Text(banner, 13d, "PrimaryText"));
        var box = new Border { Child = content, CornerRadius = new CornerRadius(16), Padding = new Thickness(16, 14, 16, 14), Margin = new Thickness(0, 0, 0, 14) };
        box.SetResourceReference(Control.BackgroundProperty, "InfoBackground");
        AutomationProperties.SetLiveSetting(box, AutomationLiveSetting.Polite);
        OptionsPanel.Children.Add(box);
    }

    /// <summary>
    /// In a per-file batch, returns the job whose single input is this path. When no such job
    /// exists, as with one merge job over many inputs, falls back to CurrentJob.
    /// </summary>
    private MeldeRio.Windows.Office.Jobs.OfficeJob? JobFor(ToolInput input)
    {
        var current = CurrentJob;
        if (current == null) return null;
        return _runner.Jobs.FirstOrDefault(j => j.BatchId == current.BatchId && j.Inputs.Count == 1 && j.Inputs[0] == input.Path) ?? current;
    }

    internal void AddHeader(FrameworkElement header)
    {
        // Index 0 puts the header above all other content, and the scroll reset keeps it in view.
        ScrollContents.Children.Insert(0, header);
        PageScroll.ScrollToTop();
    }

    internal void AddFiles(IEnumerable<string> paths, bool replace = false)
    {
        // Ignored while the batch runs, after disposal, or while a one-job-per-file tool is still
        // loading earlier files.
        if (Running || _disposed || (OneJobPerFile && _loading > 0)) return;
        var list = paths.ToArray();
        if (list.Length == 0) return;
        if (OneJobPerFile && (replace || CurrentJob != null))
        {
            // The list is cleared only if at least one new path is a file of the tool's kind (a
            // picture, or a .pdf). Dropping only folders or unrelated files therefore keeps the
            // existing inputs.
            if (list.Any(f => !System.IO.Directory.Exists(f) && (IsPictureTool
                ? ToolsCatalog.IsPicture(f)
                : System.IO.Path.GetExtension(f).Equals(ToolsCatalog.PdfExtension, StringComparison.OrdinalIgnoreCase))))
            {
                // Passwords are dropped before the inputs are discarded.
                foreach (var old in State.Inputs) old.Password = null;
                State.Inputs.Clear();
                if (replace) _convertTarget = 0;
            }
        }
        // Adding files detaches the screen from the previous job, so the view returns to editing.
        CurrentJob = null;
        _fromIsland = false;
        if (ToolId == ToolIds.MergeExcel)
        {
            // Excel inputs are about to change, so any preview work in flight is cancelled and the
            // cached preview is dropped.
            _excelWork.Cancel();
            _excelPreview = null;
        }
        // Incremented before the load is scheduled. LoadFilesAsync's finally block lowers it, and
        // Busy and the guard above read it meanwhile.
        _loading++;
        UpdateAction();
        Loading = LoadFilesAsync(Loading, list);
    }

    private async Task LoadFilesAsync(Task previous, string[] paths)
    {
        // Serializes loads. With two quick drops, the second batch starts reading only after the
        // first has finished.
        await previous;
        try
        {
            foreach (var path in paths)
            {
                if (_disposed) break;
                // Paths already present are skipped, compared without regard to case.
                if (State.Inputs.Any(f => f.Path.Equals(path, StringComparison.OrdinalIgnoreCase))) continue;
                if (!State.Accepts(path))
                {
                    if (!_rejected.Contains(path)) _rejected.Add(path);
                    continue;
                }
                // Read failures are classified into input.Error instead of aborting the batch. The
                // input is still added, so a failed file shows in the list with its error.
                var input = new ToolInput(path);
                if (ToolId == ToolIds.PicturesToPdf)
                {
                    try { _pictures[input] = await ToolThumbnails.PictureAsync(path, 0); }
                    catch (Exception ex) { input.Error = MeldeRio.Windows.Office.Jobs.OfficeErrors.Classify(ex); }
                }
                else if (ToolId == ToolIds.MergeExcel)
                {
                    try { await ReadExcelAsync(input); }
                    catch (Exception ex) { input.Error = MeldeRio.Windows.Office.Jobs.OfficeErrors.Classify(ex); }
                }
                else if (IsPictureTool)
                {
                    try
                    {
                        await ReadPictureAsync(input);
                    }
                    catch (Exception ex) { input.Error = MeldeRio.Windows.Office.Jobs.OfficeErrors.Classify(ex); }
                }
                else if (ToolId == ToolIds.MergeWord)
                {
                    try { await ReadWordAsync(input); }
                    catch (Exception ex) { input.Error = MeldeRio.Windows.Office.Jobs.OfficeErrors.Classify(ex); }
                }
                else
                {
                    try
                    {
                        await ReadPdfAsync(input);
                    }
                    catch (Exception ex) { input.Error = MeldeRio.Windows.Office.Jobs.OfficeErrors.Classify(ex); }
                }
                // Checked again after the awaits, because the screen may have been disposed while
                // a file was being read.
                if (_disposed) break;
                if (input.Error is { } kind) MeldeRio.Windows.Office.Jobs.OfficeTelemetry.Failure(ToolId, kind);
                State.Inputs.Add(input);
            }
        }
        finally
        {
            // Runs even after a break for disposal, so the counter always returns to its earlier
            // value. The UI is re-rendered only while the screen is alive.
            _loading--;
            if (!_disposed)
            {
                RenderFiles();
                RenderOptions();
            }
        }
    }

    private async Task<bool> ReadPdfAsync(ToolInput input)
    {
        // Reset first so a stale flag from an earlier read cannot survive a successful retry.
        input.EncryptedPdfTooLarge = false;
        try
        {
            // Takes three arguments: an opener that runs on the thread pool with a candidate
            // password, a prompt that asks for another password, and the stored password. On
            // success it yields the page count and the password that worked.
            var result = await PdfPasswordFlow.ReadAsync(
                password => Task.Run(() =>
                {
                    using var document = MeldeRio.Windows.Office.Pdf.PdfiumDocument.Open(input.Path, password);
                    // Only the compress tool records whether the PDF carries digital signatures.
                    if (ToolId == ToolIds.CompressPdf) input.HadSignatures = MeldeRio.Windows.Office.Pdf.PdfCompressor.HasDigitalSignatures(input.Path, password);
                    return document.PageCount;
                }),
                wrong => _disposed
                    ? Task.FromResult<string?>(null)
                    : Task.FromResult((new PdfPasswordDialog(Window.GetWindow(this), input.Path, wrong) is { } dialog && dialog.ShowDialog() is true) ? dialog.Password : null),
                input.Password);
            // A null result (no usable password, for example after the dialog was cancelled) is
            // recorded as Damaged.
            if (result is not { } read) { input.Error = MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Damaged; return false; }
            input.Pages = read.Item1;
            input.Password = read.Item2;
            input.Error = null;
            return true;
        }
        catch (MeldeRio.Windows.Office.Jobs.OfficeException ex) when (ex.Kind == MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Unsupported && ex.Message == MeldeRio.Windows.Office.Jobs.OfficeErrors.EncryptedPdfTooLargeToken)
        {
            input.EncryptedPdfTooLarge = true;
            throw;
        }
    }

    internal void Relocalize()
    {
        // The button content is an icon plus a label, so its accessible name is set separately
        // below.
        AddButton.Content = ToolsVisual.IconLabel("\uE710", ToolId == ToolIds.PicturesToPdf || IsPictureTool ? Strings.Tools_AddPictures : Strings.Tools_Add, 15d, 2.2d, 7d);
        AutomationProperties.SetName(AddButton, ToolId == ToolIds.PicturesToPdf || IsPictureTool ? Strings.Tools_AddPictures : Strings.Tools_Add);
        DropText.Text = IsPictureTool ? Strings.Tools_DropPictures : Strings.Tools_OrDrop;
        foreach (var row in _rows.Values) row.Relocalize();
        RenderFiles();
        RenderOptions();
    }

    private void OnAdd(object sender, RoutedEventArgs e) => AddFiles(ToolsVisual.ChooseFiles(Window.GetWindow(this)));

    private async void OnRun(object sender, RoutedEventArgs e) => await StartAsync();

    /// <summary>
    /// Notifications from batches other than the current one are ignored.
    /// </summary>
    internal void Update(MeldeRio.Windows.Office.Jobs.OfficeJob job)
    {
        var currentJob = CurrentJob;
        if (currentJob == null || currentJob.BatchId != job.BatchId) return;
        var oldStatus = currentJob.Status;
        if (IsPictureTool)
        {
            // CurrentJob is swapped only for the same job id. Updates from sibling jobs in the
            // batch only refresh their own rows.
            if (currentJob.Id == job.Id) CurrentJob = job;
            if (BatchFinished)
            {
                RenderFiles();
                RenderOptions();
                return;
            }
            // Assumes FilesPanel holds one row per input in input order. The bounds check covers a
            // panel that is not yet in step with the list.
            var index = State.Inputs.FindIndex(i => i.Path == job.Inputs[0]);
            if (index >= 0 && index < FilesPanel.Children.Count)
            {
                FilesPanel.Children.RemoveAt(index);
                FilesPanel.Children.Insert(index, PictureRow(State.Inputs[index]));
            }
            PictureAction();
            return;
        }
        if (currentJob.Id != job.Id)
        {
            // A sibling job in the batch updates only the rows whose path matches that job's
            // single input.
            foreach (var row in _rows)
            {
                if (row.Key.Path == job.Inputs[0]) row.Value.Update(job);
            }
            UpdateAction();
            return;
        }
        CurrentJob = job;
        // Once a result card replaces the rows, the rows are left untouched.
        if (!HasResultCard) foreach (var row in _rows) row.Value.Update(JobFor(row.Key));
        foreach (var entry in _pictureStatus)
        {
            var input = entry.Key;
            var status = entry.Value;
            status.Text = job.Status switch
            {
                MeldeRio.Windows.Office.Jobs.JobStatus.Running => Strings.Format(Strings.Tools_Converting, Math.Round(job.Progress * 100)),
                MeldeRio.Windows.Office.Jobs.JobStatus.Done => Strings.Format(Strings.Tools_Done, ToolsVisual.Size(job.OutputBytes)),
                MeldeRio.Windows.Office.Jobs.JobStatus.Failed => Strings.Format(Strings.Tools_Failed, ToolsCatalog.ErrorText(job.Error ?? MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Unknown, job.EncryptedPdfTooLarge)),
                MeldeRio.Windows.Office.Jobs.JobStatus.Cancelled => Strings.Tools_Cancelled,
                _ => Strings.Tools_Waiting,
            };
            // The status text sits two levels below the row, and the row's accessible name
            // combines its position, count, file name and status, as in item 2 of 5.
            if (status.Parent is FrameworkElement { Parent: FrameworkElement { } row })
                AutomationProperties.SetName(row, Strings.Format(Strings.Tools_PictureName, State.Inputs.IndexOf(input) + 1, State.Inputs.Count, Path.GetFileName(input.Path)) + ". " + status.Text);
        }
        UpdateAction();
        // Re-renders only when the status actually changes. Done and Failed both count as finished
        // for the merge result.
        if (IsMerge && oldStatus != job.Status)
        {
            var done = job.Status is MeldeRio.Windows.Office.Jobs.JobStatus.Done or MeldeRio.Windows.Office.Jobs.JobStatus.Failed;
            if (done) RenderFiles();
            RenderMergeResult(done);
        }
        if (IsCompress && oldStatus != job.Status)
        {
            if (job.Status == MeldeRio.Windows.Office.Jobs.JobStatus.Done) RenderFiles();
            RenderOptions();
        }
    }

    internal void RemoveJob(Guid id)
    {
        // Only the job this screen follows can clear it.
        if (CurrentJob is not { } current || current.Id != id) return;
        CurrentJob = null;
        RenderFiles();
        RenderOptions();
    }

    internal void UpdatePremium()
    {
        // Rebuilt on each call. The help text is cleared first, so tools without premium limits
        // end up with none.
        RunQuota.Children.Clear();
        var premium = Infrastructure.FreeToolUses.Limited && Infrastructure.FreeToolUses.IsPremiumTool(ToolId);
        RunQuota.Visibility = premium ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetHelpText(RunButton, "");
        if (!premium) return;
        var spent = Infrastructure.FreeToolUses.IsUsedUp(ToolId);
        // Offline takes priority over a spent free use, which takes priority over the free-run
        // notice.
        var text = Infrastructure.FreeToolUses.Offline ? Strings.Tools_NeedsConnection : spent ? Strings.Tools_FreeUsed : Strings.Tools_RunUsesFree;
        if (!spent && !Infrastructure.FreeToolUses.Offline) RunQuota.Children.Add(new PremiumBadge { Width = 15, Height = 14, Still = true, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
        var label = ToolsVisual.Text(text, 12d, spent || Infrastructure.FreeToolUses.Offline ? "MutedText" : "PremiumGold", FontWeights.SemiBold);
        label.TextWrapping = TextWrapping.NoWrap;
        RunQuota.Children.Add(label);
        AutomationProperties.SetHelpText(RunButton, text);
    }

    private void AddSpentLine(Panel card, MeldeRio.Windows.Office.Jobs.OfficeJob job)
    {
        // Shown only when the host reports that this batch used up the free run.
        if (!_host.SpentFree(job.BatchId)) return;
        // First throws if ToolId is missing from the catalog.
        var name = ToolsCatalog.All.First(t => t.Id == ToolId).Name;
        var panel = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        panel.Children.Add(new PremiumBadge { Width = 16, Height = 15, Still = true, Margin = new Thickness(0, 0, 7, 0), VerticalAlignment = VerticalAlignment.Center });
        panel.Children.Add(ToolsVisual.Text(Strings.Format(Strings.Tools_FreeSpent, name, Infrastructure.FreeToolUses.NextUseText(DateTimeOffset.Now, false)), 12.5d, "PremiumGold"));
        var strip = new Border { BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(0, 10, 0, 0), Margin = new Thickness(0, 12, 0, 0), Child = panel };
        panel.Margin = new Thickness(0);
        strip.SetResourceReference(Border.BorderBrushProperty, "TaskBorder");
        card.Children.Add(strip);
    }

    public void Dispose()
    {
        // Set first so handlers and pending continuations stop touching the UI.
        _disposed = true;
        _thumbnailWork.Cancel(); _thumbnailWork.Dispose();
        _excelWork.Cancel(); _excelWork.Dispose();
        _pictures.Clear();
        // The cache clear is not awaited.
        _ = _thumbnails.ClearAsync();
        // Drops remembered PDF passwords from all inputs.
        foreach (var input in State.Inputs) input.Password = null;
    }
}
