/*
 * Collects Office files and converts them to PDF through a JobRunner, showing one JobRow per file
 * plus a list of rejected paths. Adding or removing files re-renders the rejected list and the
 * options panel and rechecks engines; both paths end in UpdateAction, which sets button text,
 * visibility and counts. A row whose Job is null counts as fresh. Start enqueues every fresh row
 * as one batch and attaches each created job back to its row by input path, while Update and
 * RemoveJob route runner events to rows by job id.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.App.Office;

/// <summary>Convert To PDF screen.</summary>
internal sealed partial class ToPdfScreen : UserControl
{
    /// <summary>
    /// Marks option panel children that UpdateAction hides while any job is waiting or running.
    /// </summary>
    private const string DownloadTag = "Download";

    private readonly ToolsHost _host;
    private readonly JobRunner _runner;
    private readonly EngineLocator _locator;
    /// <summary>
    /// Kept in the same order as FilesPanel.Children, so list indexes match the on-screen order.
    /// </summary>
    private readonly List<JobRow> _files = [];
    private readonly List<string> _rejected = [];
    private PdfConvertOptions _options = new();
    /// <summary>
    /// Null means no folder was chosen; it is passed as is to SaveTo and to the runner.
    /// </summary>
    private string? _folder;
    /// <summary>
    /// Set only by CheckEngines; while true, the Convert button is disabled and Start returns
    /// without enqueuing.
    /// </summary>
    private bool _missingEngine;

    internal ToPdfScreen(ToolsHost host, JobRunner runner, EngineLocator locator)
    {
        InitializeComponent();
        _host = host;
        _runner = runner;
        _locator = locator;
        Relocalize();
    }

    internal void AddFiles(IEnumerable<string> files)
    {
        foreach (var file in files)
        {
            // FamilyOf returning null marks a non-Office extension, so later code can rely on
            // every listed row having a family.
            if (Directory.Exists(file) || OfficeFormats.FamilyOf(Path.GetExtension(file)) is null)
            {
                _rejected.Add(file);
            }
            // A file that is still waiting or converting is not listed again; a finished one may be.
            else if (!_files.Any(row => row.FilePath.Equals(file, StringComparison.OrdinalIgnoreCase) && row.Job?.Status is not (JobStatus.Done or JobStatus.Failed or JobStatus.Cancelled)))
            {
                // RemoveRow is handed to the row as its callback for taking itself out of the
                // list.
                var row = new JobRow(file, _runner, RemoveRow);
                _files.Add(row);
                FilesPanel.Children.Add(row);
            }
        }
        // RenderOptions already calls UpdateAction, but CheckEngines must run afterwards so the
        // button state reflects the new _missingEngine.
        RenderRejected();
        RenderOptions();
        CheckEngines();
    }

    internal void AddHeader(FrameworkElement header)
    {
        ScrollContents.Children.Insert(0, header);
        PageScroll.ScrollToTop();
    }

    private void RemoveRow(JobRow row)
    {
        // Index and focus are read before removal; for example, removing index 2 of 3 rows clamps
        // to index 1 among the remaining 2, so the new last row gets focus.
        var position = _files.IndexOf(row);
        var focused = row.IsKeyboardFocusWithin;
        _files.Remove(row);
        FilesPanel.Children.Remove(row);
        if (focused)
        {
            if (_files.Count > 0) _files[Math.Clamp(position, 0, _files.Count - 1)].Focus();
            else AddButton.Focus();
        }
        RenderOptions();
        CheckEngines();
    }

    /// <summary>Re-applies the visible text in the current language.</summary>
    internal void Relocalize()
    {
        AddButton.Content = ToolsVisual.IconLabel(ToolsVisual.Plus, Strings.Tools_Add, 15, 2.2, 7);
        AutomationProperties.SetName(AddButton, Strings.Tools_Add);
        DropText.Text = Strings.Tools_OrDrop;
        CancelAllButton.Content = Strings.Tools_CancelAll;
        EngineTitle.Text = Strings.Tools_NoEngine;
        EngineDetail.Text = Strings.Tools_NoEngineDetail;
        // Cleared first because this runs on every language change and would otherwise stack
        // duplicate buttons.
        EngineActions.Children.Clear();
        EngineActions.Children.Add(ToolsVisual.Button(Strings.Tools_GetLibreOffice, () => ToolsVisual.Launch(ToolsVisual.LibreOfficeSite), ToolsVisual.AccentLight));
        // Refresh runs before CheckEngines so a newly installed engine hides the banner.
        EngineActions.Children.Add(ToolsVisual.Button(Strings.Tools_CheckAgain, () => { _locator.Refresh(); CheckEngines(); }));
        foreach (var row in _files) row.Relocalize();
        RenderRejected();
        RenderOptions();
    }

    private void RenderRejected()
    {
        RejectedPanel.Children.Clear();
        foreach (var file in _rejected)
            RejectedPanel.Children.Add(ToolsVisual.RejectedRow(file, route => _host.Open(route, [file], false)));
    }

    private void RenderOptions()
    {
        OptionsPanel.Children.Clear();
        // Includes rows that already have jobs, so option groups stay visible for finished files
        // too.
        var families = _files.Select(row => OfficeFormats.FamilyOf(Path.GetExtension(row.FilePath))).ToHashSet();
        if (families.Contains(OfficeFamily.Excel))
        {
            OptionsPanel.Children.Add(Group(Strings.Tools_Excel));
            var stack = new StackPanel();
            var description = ToolsVisual.Text(_options.ExcelScope == ExcelScope.Workbook ? Strings.Tools_EverySheet : Strings.Tools_OnlyActive);
            // The selected segment index is cast directly to ExcelScope, so the label order must
            // follow the enum order.
            var sheets = ToolsVisual.Seg(Strings.Tools_Sheets, [Strings.Tools_WholeWorkbook, Strings.Tools_ActiveSheet], (int)_options.ExcelScope, selected =>
            {
                _options = _options with { ExcelScope = (ExcelScope)selected };
                description.Text = selected == 0 ? Strings.Tools_EverySheet : Strings.Tools_OnlyActive;
            });
            stack.Children.Add(ToolsVisual.Row(Strings.Tools_Sheets, description, sheets));
            var separator = new Border { Height = 1 };
            separator.SetResourceReference(Border.BackgroundProperty, "SliderBg");
            stack.Children.Add(separator);
            var fit = new CheckBox { IsChecked = _options.FitAllColumnsOnOnePage, };
            fit.SetResourceReference(StyleProperty, "SwitchBase");
            AutomationProperties.SetName(fit, Strings.Tools_FitColumns);
            // Each toggle replaces _options with a copy, so a batch that has already started keeps
            // the options it was given.
            fit.Checked += (_, _) => _options = _options with { FitAllColumnsOnOnePage = true };
            fit.Unchecked += (_, _) => _options = _options with { FitAllColumnsOnOnePage = false };
            stack.Children.Add(ToolsVisual.Row(Strings.Tools_FitColumns, Strings.Tools_FitExplanation, fit));
            OptionsPanel.Children.Add(ToolsVisual.Card(stack));
        }
        if (families.Contains(OfficeFamily.PowerPoint))
        {
            var presentation = new StackPanel { Tag = DownloadTag };
            presentation.Children.Add(Group(Strings.Tools_PowerPoint));
            // Maps the segment index to a layout; the label order below must match this array.
            PowerPointLayout[] layouts = [PowerPointLayout.Handouts, PowerPointLayout.Slides, PowerPointLayout.NotesPages];
            var page = ToolsVisual.Seg(Strings.Tools_Slides, [Strings.Tools_AllSlides, Strings.Tools_OneSlidePerPage, Strings.Tools_WithNotes], Array.IndexOf(layouts, _options.PowerPointLayout),
                selected => _options = _options with { PowerPointLayout = layouts[selected] });
            presentation.Children.Add(ToolsVisual.Card(ToolsVisual.Row(Strings.Tools_Slides, Strings.Tools_HiddenSlides, page)));
            OptionsPanel.Children.Add(presentation);
        }
        // Choosing a folder rebuilds the whole options panel so the picker shows the new value.
        var saveFolder = ToolsVisual.SaveTo(Window.GetWindow(this), _folder, chosen =>
        {
            _folder = chosen;
            RenderOptions();
        }, Strings.Tools_NextTo);
        saveFolder.Tag = DownloadTag;
        OptionsPanel.Children.Add(saveFolder);
        UpdateAction();
    }

    private static TextBlock Group(string text)
    {
        var group = ToolsVisual.Text(text, 13, weight: FontWeights.SemiBold);
        group.Margin = new Thickness(4, 4, 0, 10);
        return group;
    }

    internal void CheckEngines()
    {
        // Only fresh rows are checked; the ! is backed by AddFiles, which lists only files with a
        // known family.
        var families = _files.Where(row => row.Job is null)
            .Select(row => OfficeFormats.FamilyOf(Path.GetExtension(row.FilePath))!.Value)
            .Distinct().ToArray();
        // With no fresh rows, every family is checked. An empty list with any engine missing still
        // shows the banner.
        _missingEngine = (families.Length == 0 ? Enum.GetValues<OfficeFamily>() : families)
            .Any(family => _locator.Best(family) is null);
        EngineBanner.Visibility = _missingEngine ? Visibility.Visible : Visibility.Collapsed;
        UpdateAction();
    }

    private void UpdateAction()
    {
        // Fresh rows decide the button; rows that already have jobs only feed the progress text.
        var fresh = _files.Count(row => row.Job is null);
        var jobs = _files.Where(row => row.Job is not null).Select(row => row.Job!).ToArray();
        var working = jobs.Any(job => job.Status is JobStatus.Waiting or JobStatus.Running);
        AddRow.Visibility = working ? Visibility.Collapsed : Visibility.Visible;
        foreach (var child in OptionsPanel.Children.OfType<FrameworkElement>())
            if (child.Tag as string == DownloadTag) child.Visibility = working ? Visibility.Collapsed : Visibility.Visible;
        CancelAllButton.Visibility = working ? Visibility.Visible : Visibility.Collapsed;
        // Three rows with two running and one fresh read as convert 1. With none fresh and some
        // working, the label reads as working. With none fresh and idle, it shows all rows, but
        // the button stays disabled because fresh is 0.
        ConvertButton.Content = working && fresh == 0 ? Strings.Tools_Working : Strings.Format(Strings.Tools_ConvertFiles, fresh == 0 ? _files.Count : fresh);
        ConvertButton.IsEnabled = fresh > 0 && !_missingEngine;
        ConvertButton.Opacity = ConvertButton.IsEnabled ? 1 : 0.45;
        // Batch progress replaces the file count once every row has a job: done, total, failed.
        FileCount.Text = fresh == 0 && jobs.Length > 0
            ? Strings.Format(Strings.Tools_BatchProgress, jobs.Count(job => job.Status == JobStatus.Done), jobs.Length, jobs.Count(job => job.Status == JobStatus.Failed))
            : Strings.Format(Strings.Tools_FileCount, fresh);
    }

    /// <summary>Starts the fresh rows as one batch.</summary>
    /// <param name="useDefaults">Starts with the default settings and folder instead of the current ones.</param>
    internal void Start(bool useDefaults = false)
    {
        // Resets both the options and the folder, then re-renders so the panel matches what is
        // enqueued.
        if (useDefaults)
        {
            _options = new PdfConvertOptions();
            _folder = null;
            RenderOptions();
        }
        // Rechecked here because engines may have changed since the last render.
        CheckEngines();
        var fresh = _files.Where(row => row.Job is null).ToArray();
        if (_missingEngine || fresh.Length == 0) return;

        // Each file becomes its own single-input job, and they all share one batch id.
        var batch = _runner.Enqueue(ToolIds.ToPdf, fresh.Select(row => (IReadOnlyList<string>)[row.FilePath]).ToArray(), _folder, _options);
        foreach (var job in _runner.Jobs.Where(job => job.BatchId == batch))
            fresh.First(row => row.FilePath == job.Inputs[0]).Update(job);
        UpdateAction();
    }

    internal void Update(OfficeJob job)
    {
        // Rows are matched by job id, so rows still without a job are untouched.
        foreach (var row in _files.Where(row => row.Job?.Id == job.Id)) row.Update(job);
        UpdateAction();
    }

    internal void RemoveJob(Guid id)
    {
        // Copied to an array first, because RemoveRow changes _files during the loop.
        foreach (var row in _files.Where(row => row.Job?.Id == id).ToArray())
            RemoveRow(row);
    }

    private void OnAdd(object sender, RoutedEventArgs e) => AddFiles(ToolsVisual.ChooseFiles(Window.GetWindow(this)));

    private void OnConvert(object sender, RoutedEventArgs e) => Start();

    private void OnCancelAll(object sender, RoutedEventArgs e)
    {
        // Only waiting or running jobs are cancelled; rows stay listed and update through later
        // Update calls.
        foreach (var row in _files.Where(row => row.Job?.Status is JobStatus.Waiting or JobStatus.Running))
            _runner.Cancel(row.Job!.Id);
    }
}
