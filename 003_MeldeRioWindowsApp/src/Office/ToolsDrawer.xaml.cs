/*
 * Keeps one compact JobRow per job id, with the newest at the top, and creates each row on its
 * first Update. The empty message and the footer swap visibility as rows come and go. Escape and
 * the close button call the owner's close action, and Clear asks the runner to clear finished
 * jobs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class JobsDrawer : System.Windows.Controls.UserControl
{
    private readonly JobRunner _runner;
    private readonly Action _close;
    private readonly Dictionary<Guid, JobRow> _rows = new();

    internal JobsDrawer(JobRunner runner, Action close)
    {
        InitializeComponent();
        _runner = runner;
        _close = close;
        // Tab cycles within the drawer instead of leaving it.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        Relocalize();
    }

    internal void Update(OfficeJob job)
    {
        if (!_rows.TryGetValue(job.Id, out var row))
        {
            // The row's remove callback routes back to RemoveJob. The first input path names the
            // row, so every job must have at least one input.
            row = new JobRow(job.Inputs[0], _runner, _ => RemoveJob(job.Id), compact: true, showTool: false);
            _rows.Add(job.Id, row);
            // Inserting at index 0 puts the newest job first.
            Rows.Children.Insert(0, row);
        }

        row.Update(job);
        EmptyText.Visibility = Visibility.Collapsed;
        Footer.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Unknown ids are ignored, but the empty-state visibility is still recomputed.
    /// </summary>
    internal void RemoveJob(Guid id)
    {
        if (_rows.Remove(id, out var row)) Rows.Children.Remove(row);
        EmptyText.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        Footer.Visibility = _rows.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    internal void Relocalize()
    {
        TitleText.Text = Strings.Tools_Jobs;
        EmptyText.Text = Strings.Tools_Empty;
        ClearButton.Content = Strings.Tools_Clear;
        AutomationProperties.SetName(this, Strings.Tools_Jobs);
        AutomationProperties.SetName(CloseButton, Strings.Tools_Close);
        foreach (var row in _rows.Values) row.Relocalize();
    }

    internal void FocusClose() => CloseButton.Focus();

    private void OnClose(object sender, RoutedEventArgs e) => _close();

    private void OnClear(object sender, RoutedEventArgs e) => _runner.ClearFinished();

    private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key is not Key.Escape)
            return;
        _close();
        e.Handled = true;
    }
}
