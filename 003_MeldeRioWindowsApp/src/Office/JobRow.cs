/*
 * Shows one tool job as a focusable list row. The row holds a file badge, the file name, a tool
 * subtitle, a failure line, status text, a progress bar and status-dependent action buttons. The
 * constructor builds the visual tree once. Update then refreshes the text, colours, visibility and
 * automation name on every job report, and rebuilds the buttons only when the status changes.
 * Relocalize re-renders everything after a language change. Removal tells the runner first, when a
 * job exists, and then hands the row to the owner's callback so the owner can detach it. Compact
 * mode moves the actions to a second row and uses an icon button for revealing the folder.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;
using LibraryJob = MeldeRio.Windows.Office.Jobs.OfficeJob;
using Status = MeldeRio.Windows.Office.Jobs.JobStatus;

namespace MeldeRio.Windows.App.Office;

/// <summary>The shared tool-job presentation: the full-page list and the compact drawer both render it.</summary>
internal sealed class JobRow : Border
{
    private readonly JobRunner _runner;
    private readonly Action<JobRow> _remove;
    private readonly TextBlock _status;
    private readonly TextBlock _meta;
    private readonly Border _ok;
    private readonly DockPanel _failure;
    private readonly TextBlock _subtitle;
    private readonly StackPanel _actions;
    private readonly Border _progressFill;
    private readonly Border _progress;
    private readonly bool _compact;
    /// <summary>
    /// Status the buttons in _actions were last built for. It stays null until the first Update, so
    /// that call always rebuilds the buttons the constructor made for the no-job state.
    /// </summary>
    private Status? _renderedStatus;

    internal string FilePath { get; }

    internal LibraryJob? Job { get; private set; }

    /// <summary>
    /// Extract-pages jobs get their own label. Other jobs take the catalog name that matches their
    /// tool id. With no job or an unknown id, the label falls back to Tools_ToPdf.
    /// </summary>
    private string ToolName =>
        Job?.ToolId == ToolIds.ExtractPages
            ? Strings.Tools_ExtractPages
            : ToolsCatalog.All.FirstOrDefault(t => t.Id == Job?.ToolId)?.Name ?? Strings.Tools_ToPdf;

    /// <summary>
    /// Replaces the status text and colours it as danger when error is set. It also rewrites the
    /// automation name as file name, separator, detail. A later Update overwrites all three.
    /// </summary>
    internal void SetDetail(string detail, bool error = false)
    {
        _meta.Text = detail;
        _meta.SetResourceReference(TextBlock.ForegroundProperty, error ? ToolsKeys.Danger : ToolsKeys.TextSecondary);
        AutomationProperties.SetName(this, Path.GetFileName(FilePath) + ToolsKeys.MessageSeparator + detail);
    }

    /// <summary>
    /// Walks up the ancestors, using the logical parent whenever an element has no visual parent,
    /// until it reaches a ToolsHost or runs out. A found host handles the retry; otherwise the
    /// runner retries the job by id.
    /// </summary>
    private void Retry(LibraryJob job)
    {
        DependencyObject? current = this;
        while (current is not null and not ToolsHost)
            current = System.Windows.Media.VisualTreeHelper.GetParent(current)
                      ?? System.Windows.LogicalTreeHelper.GetParent(current);
        if (current is ToolsHost host) host.Retry(job);
        else _runner.Retry(job.Id);
    }

    internal JobRow(string file, JobRunner runner, Action<JobRow> remove, bool compact = false, bool showTool = false)
    {
        _compact = compact;
        _runner = runner;
        _remove = remove;
        FilePath = file;
        Focusable = true;
        KeyboardNavigation.SetIsTabStop(this, true);
        SetResourceReference(FocusVisualStyleProperty, ToolsKeys.FocusVisual);
        Background = System.Windows.Media.Brushes.Transparent;
        SetResourceReference(BorderBrushProperty, ToolsKeys.NeutralLight);
        BorderThickness = new Thickness(0, 0, 0, 1);
        MinHeight = 60;
        Padding = new Thickness(16, 10, 16, 10);
        // The four columns hold the badge, the stretching labels, the status text and the actions.
        // The second row is used only by compact actions.
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var badge = ToolsVisual.Badge(file);
        grid.Children.Add(badge);
        var labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        var name = ToolsVisual.Text(Path.GetFileName(file), 14, ToolsKeys.Ink,
            System.Windows.FontWeights.SemiBold);
        name.TextWrapping = TextWrapping.NoWrap;
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        name.ToolTip = file;
        // Failure text sits beside a warning glyph inside _failure, which stays collapsed unless
        // the job has failed.
        _status = ToolsVisual.Text(ToolsKeys.Empty, 12.5, ToolsKeys.Danger, System.Windows.FontWeights.SemiBold);
        _failure = new DockPanel { Visibility = Visibility.Collapsed };
        var glyph = ToolsVisual.Glyph(ToolsKeys.Warning, ToolsKeys.Danger, 13, 2.2, 5);
        glyph.VerticalAlignment = VerticalAlignment.Top;
        glyph.Margin = new Thickness(0, 2, 5, 0);
        _failure.Children.Add(glyph);
        _failure.Children.Add(_status);
        _meta = ToolsVisual.Text(ToolsVisual.FileMeta(file), 12.5, ToolsKeys.TextSecondary);
        _meta.VerticalAlignment = VerticalAlignment.Center;
        _ok = ToolsVisual.Glyph(ToolsKeys.Check, ToolsKeys.Green, 14, 2.4, 5);
        _ok.Visibility = Visibility.Collapsed;
        var meta = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        meta.Children.Add(_ok);
        meta.Children.Add(_meta);
        Grid.SetColumn(meta, 2);
        grid.Children.Add(meta);
        _subtitle = ToolsVisual.Text(Strings.Tools_ToPdf, 12.5, ToolsKeys.TextSecondary);
        // The tool subtitle appears in compact mode or when showTool asks for it.
        _subtitle.Visibility = compact || showTool ? Visibility.Visible : Visibility.Collapsed;
        labels.Children.Add(name);
        labels.Children.Add(_subtitle);
        labels.Children.Add(_failure);
        _progressFill = new Border { CornerRadius = new CornerRadius(4), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        _progress = new Border { Height = 4, CornerRadius = new CornerRadius(4), MaxWidth = 320,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 0),
            Visibility = Visibility.Collapsed };
        _progress.SetResourceReference(BackgroundProperty, ToolsKeys.ProgressTrack);
        _progressFill.SetResourceReference(BackgroundProperty, ToolsKeys.Accent);
        _progress.Child = _progressFill;
        // The fill width is a fraction of the track's ActualWidth, so it must be recomputed
        // whenever the track resizes.
        _progress.SizeChanged += (_, _) => SetProgress();
        labels.Children.Add(_progress);
        // The track follows the label column's width but never exceeds 320, which matches its
        // MaxWidth.
        labels.SizeChanged += (_, _) => _progress.Width = Math.Min(320, labels.ActualWidth);
        Grid.SetColumn(labels, 1);
        grid.Children.Add(labels);
        _actions = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center };
        // In compact mode the actions span all four columns of row 1 under the labels. Otherwise
        // they take the last column of the single row.
        Grid.SetColumn(_actions, compact ? 0 : 3);
        Grid.SetColumnSpan(_actions, compact ? 4 : 1);
        Grid.SetRow(_actions, compact ? 1 : 0);
        if (compact) _actions.Margin = new Thickness(0, 8, 0, 0);
        grid.Children.Add(_actions);
        Child = grid;
        // Delete removes the row only when the row itself holds focus, not a child button. It is
        // ignored while the job is running; waiting, finished or job-less rows can be deleted.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key is not Key.Delete || !ReferenceEquals(e.OriginalSource, this) || Job is { Status: Status.Running })
                return;
            Remove();
            e.Handled = true;
        };
        // Builds the initial buttons, which are only the remove icon since Job is still null, and
        // sets the first automation name.
        Relocalize();
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new RowPeer(this);

    /// <summary>
    /// Reports the row to UI Automation as a list item.
    /// </summary>
    private sealed class RowPeer(JobRow owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override string GetClassNameCore() => ToolsKeys.ListItemClass;

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;
    }

    internal void Update(LibraryJob job)
    {
        Job = job;
        // Rebuilding only on a status change keeps progress ticks from recreating the buttons.
        if (_renderedStatus != job.Status)
        {
            BuildActions();
            _renderedStatus = job.Status;
        }
        // Progress is a fraction, so 0.456 becomes 46 for the percent strings.
        var percent = Math.Round(job.Progress * 100);
        // A compress result that kept the original file shows the no-gain message instead of a
        // size, and it never gets the green success styling.
        var keptOriginal = job.Result is MeldeRio.Windows.Office.Pdf.CompressResult { KeptOriginal: true };
        var size = keptOriginal ? Strings.Tools_CompressNoGain : ToolsVisual.Size(job.OutputBytes);
        // Failure text is computed for every status, falling back to Unknown when Error is null.
        // It becomes visible only for Failed.
        var failure = ToolsCatalog.ErrorText(job.Error ?? MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Unknown,
            job.EncryptedPdfTooLarge);
        _meta.Text = job.Status switch
        {
            Status.Waiting => Strings.Tools_Waiting,
            Status.Running => Strings.Format(Strings.Tools_Converting, percent),
            Status.Done => size,
            Status.Cancelled => Strings.Tools_Cancelled,
            _ => ToolsKeys.Empty
        };
        _status.Text = failure;
        _failure.Visibility = job.Status == Status.Failed ? Visibility.Visible : Visibility.Collapsed;
        var high = job.Status == Status.Done && !keptOriginal;
        _ok.Visibility = high ? Visibility.Visible : Visibility.Collapsed;
        _meta.SetResourceReference(TextBlock.ForegroundProperty, high ? ToolsKeys.Green : ToolsKeys.TextSecondary);
        _meta.FontWeight = high ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal;
        _progress.Visibility = job.Status == Status.Running ? Visibility.Visible : Visibility.Collapsed;
        SetProgress();
        // Spoken summary for the automation name. Done adds the Open and Show folder hints. Failed
        // strips trailing periods from the failure sentence before adding the retry hint. Waiting
        // and Cancelled reuse the status text.
        var activity = job.Status switch
        {
            Status.Running => Strings.Format(Strings.Tools_Percent, percent),
            Status.Done when keptOriginal => Strings.Tools_CompressNoGain,
            Status.Done => Strings.Format(Strings.Tools_Done, size) + ToolsKeys.SentenceSeparator +
                                Strings.Tools_Open + ToolsKeys.MessageSeparator + Strings.Tools_ShowFolder,
            Status.Failed => Strings.Format(Strings.Tools_Failed, failure).TrimEnd('.') + ToolsKeys.SentenceSeparator +
                             Strings.Tools_Retry,
            _ => _meta.Text
        };
        _subtitle.Text = ToolName;
        AutomationProperties.SetName(this, Path.GetFileName(FilePath) + ToolsKeys.MessageSeparator + ToolName +
                                           ToolsKeys.MessageSeparator + activity);
    }

    /// <summary>
    /// Fill width equals track width times progress, so a 320 track at 0.25 gives 80. With no job
    /// the width is 0.
    /// </summary>
    private void SetProgress() => _progressFill.Width =
        Math.Max(0, _progress.ActualWidth * (Job?.Progress ?? 0));

    /// <summary>
    /// Buttons are rebuilt unconditionally because their labels are localized. With a job, Update
    /// redoes all the text. Without one, the automation name uses the default To PDF tool label.
    /// </summary>
    internal void Relocalize()
    {
        BuildActions();
        _subtitle.Text = ToolName;
        if (Job is { } job) Update(job);
        else
            AutomationProperties.SetName(this,
                Path.GetFileName(FilePath) + ToolsKeys.MessageSeparator + Strings.Tools_ToPdf + ToolsKeys.MessageSeparator + _meta.Text);
    }

    /// <summary>
    /// The first matching case wins, so a row shows only one of four button sets.
    /// </summary>
    private void BuildActions()
    {
        _actions.Children.Clear();
        // Waiting and running jobs offer only Cancel.
        if (Job is { Status: Status.Waiting or Status.Running } active)
        {
            _actions.Children.Add(ToolsVisual.Button(Strings.Tools_Cancel, () => _runner.Cancel(active.Id), ToolsKeys.ButtonSecondary, true));
            return;
        }
        // Open and Show folder act on the first output only. A Done job with no outputs falls
        // through to Remove.
        if (Job is { Status: Status.Done } &&
            Job.Outputs.FirstOrDefault() is { } path)
        {
            _actions.Children.Add(ToolsVisual.Button(Strings.Tools_Open, () => ToolsVisual.Launch(path, false), ToolsKeys.ButtonSecondary, true));
            // Compact rows use a folder icon to save width.
            var reveal = _compact
                ? ToolsVisual.IconButton(ToolsKeys.Folder, () => ToolsVisual.Launch(path, true), Strings.Tools_ShowFolder, 16, 2)
                : ToolsVisual.Button(Strings.Tools_ShowFolder, () => ToolsVisual.Launch(path, true), ToolsKeys.ButtonSecondary, true);
            reveal.ToolTip = Strings.Tools_ShowFolder;
            _actions.Children.Add(reveal);
            return;
        }
        // A retryable failed or cancelled job shows Retry in place of Remove.
        if (Job is { Status: Status.Failed or Status.Cancelled } failed && Retryable(failed))
        {
            _actions.Children.Add(ToolsVisual.Button(Strings.Tools_Retry, () => Retry(failed), ToolsKeys.ButtonSecondary, true));
            return;
        }
        // Remove is an icon for rows without a job. Rows with a job, such as non-retryable
        // failures or outputless Done jobs, get a text button.
        var delete = Job is null
            ? ToolsVisual.IconButton(ToolsKeys.Close, Remove, Strings.Tools_Remove, 14, 2.2)
            : ToolsVisual.Button(Strings.Tools_Remove, Remove, ToolsKeys.ButtonSecondary, true);
        AutomationProperties.SetName(delete, Strings.Tools_Remove + ToolsKeys.Space + Path.GetFileName(FilePath));
        delete.ToolTip = Strings.Tools_Remove;
        _actions.Children.Add(delete);
    }

    /// <summary>
    /// Cancelled jobs are always retryable. Failed jobs are retryable only when they have no error
    /// kind, or a Cancelled or Unknown one.
    /// </summary>
    private static bool Retryable(LibraryJob job) =>
        job.Status == Status.Cancelled ||
        job.Error
            is null
            or MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Cancelled
            or MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Unknown;

    private void Remove()
    {
        // The runner forgets the job first; the callback then lets the owner drop the row.
        if (Job is { } job) _runner.Remove(job.Id);
        _remove(this);
    }
}
