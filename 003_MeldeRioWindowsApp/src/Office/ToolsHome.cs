/*
 * Holds a batch of dropped or chosen files, shows them in a drop area, and builds a catalogue of
 * tool tiles grouped by section, each enabled only when the catalogue accepts the current set.
 * Relocalize rebuilds the drop area and all tiles from scratch from the file list, then calls
 * UpdatePremium, which swaps the premium tiles' description slots and accessible names by
 * free-use, offline and checking state. Picking a tile passes a copy of the list to the host and
 * marks the batch as handed off, so the next addition replaces it. A recent-jobs list keeps one
 * row per job id, created on the first Update and dropped by RemoveJob.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using Path = System.IO.Path;

namespace MeldeRio.Windows.App.Office;

/// <summary>Tools > Tools: drop one file or a set, choose a tool for it.</summary>
internal sealed partial class ToolsHome : UserControl
{
    /// <summary>
    /// Ordered file paths with no directories and no case-insensitive duplicates; this order is
    /// both the display order and the order handed to the host.
    /// </summary>
    private readonly List<string> _files = [];
    /// <summary>
    /// One row per job id, kept in step with the children of RecentRows.
    /// </summary>
    private readonly Dictionary<Guid, JobRow> _jobs = [];
    private readonly ToolsHost _host;
    /// <summary>
    /// Lets SetDragging ignore repeated enters, and lets a late fade-out see that a new drag has
    /// begun.
    /// </summary>
    private bool _dragging;
    // Grids that reflow with the window: two tiles to a row while the groups are narrow,
    // three otherwise.
    private readonly List<UniformGrid> _tileGrids = [];
    /// <summary>
    /// ActualWidth is 0 before the first layout, so grids start at three columns; a width of 500
    /// gives two and 620 gives three.
    /// </summary>
    private int TileColumns =>
        Groups.ActualWidth is > 0 and < 620 ? 2 : 3;
    // Premium tiles, so their description slot and name can follow the free-use state.
    private readonly Dictionary<string, (Button Tile, ToolEntry Tool, ContentControl Slot, PremiumBadge Badge)>
        _premiumTiles = new(StringComparer.Ordinal);
    /// <summary>
    /// Id of the premium tool whose use is being checked, or null; only one at a time.
    /// </summary>
    private string? _checking;
    // The files rode across in a hand-off. The next drop or choice starts the batch over
    // instead of joining what arrived that way.
    private bool _handedOff;

    internal ToolsHome(ToolsHost host)
    {
        _host = host;
        InitializeComponent();
        // Only the grids listed in _tileGrids reflow, and Relocalize refills that list on every
        // rebuild.
        Groups.SizeChanged += (_, _) =>
        {
            foreach (var tiles in _tileGrids) tiles.Columns = TileColumns;
        };
        // Builds the drop area and catalogue for the initial, empty set.
        Relocalize();
    }

    internal IReadOnlyList<string> Files => _files;

    /// <summary>
    /// With replace, or after a hand-off, the list is cleared first: after picking a tool for
    /// a.pdf, dropping b.pdf leaves only b.pdf. Folders are skipped, and "A.PDF" is skipped while
    /// "a.pdf" is present. The rebuild re-evaluates which tiles are usable.
    /// </summary>
    internal void AddFiles(IEnumerable<string> files, bool replace = false)
    {
        if (replace || _handedOff) _files.Clear();
        // Cleared even when nothing new arrives, so the next addition joins the set.
        _handedOff = false;
        foreach (var file in files)
        {
            if (!Directory.Exists(file) &&
                !_files.Contains(file, StringComparer.OrdinalIgnoreCase)) _files.Add(file);
        }
        Relocalize();
    }

    /// <summary>
    /// Rebuilds everything from _files and the current strings, so it runs both on a language
    /// change and after every change to the set.
    /// </summary>
    internal void Relocalize()
    {
        RecentTitle.Text = Strings.Tools_Recent;
        EmptyText.Text = Strings.Tools_Empty;
        DropContents.Children.Clear();
        if (_files.Count == 0)
        {
            var empty = new DockPanel();
            var choose = ToolsVisual.Button(Strings.Tools_Choose, Choose, Ink.Ink2, false);
            DockPanel.SetDock(choose, Dock.Right);
            empty.Children.Add(choose);
            empty.Children.Add(ToolsVisual.Icon(ToolsKeys.FolderOpen, 48, Ink.Ink3, 22, 2));
            var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            copy.Children.Add(ToolsVisual.Text(Strings.Tools_Drop, 15, Ink.Ink1, FontWeights.SemiBold));
            copy.Children.Add(ToolsVisual.Text(Strings.Tools_Formats, 13, Ink.Ink2));
            empty.Children.Add(copy);
            DropContents.Children.Add(empty);
        }
        else
        {
            // Each row can be removed on its own.
            foreach (var file in _files.ToArray())
            {
                var row = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
                // Each closure captures its own path, so a remove button drops just that file and
                // then rebuilds the page.
                var remove = ToolsVisual.IconButton(ToolsKeys.Close, () =>
                {
                    _files.Remove(file);
                    Relocalize();
                }, Strings.Tools_Remove, 14, 2.2);
                // The file name in the accessible name tells the remove buttons apart for screen
                // readers.
                AutomationProperties.SetName(remove, Strings.Tools_Remove + ": " + Path.GetFileName(file));
                DockPanel.SetDock(remove, Dock.Right);
                row.Children.Add(remove);
                row.Children.Add(ToolsVisual.Badge(file));
                var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                copy.Children.Add(ToolsVisual.Text(Path.GetFileName(file), 14, Ink.Ink1, FontWeights.SemiBold));
                copy.Children.Add(ToolsVisual.Text(ToolsVisual.FileSize(file), 12.5, Ink.Ink2));
                row.Children.Add(copy);
                DropContents.Children.Add(row);
            }
            // A single file gets the singular prompt; two or more get the plural one.
            DropContents.Children.Add(ToolsVisual.Text(
                _files.Count == 1 ? Strings.Tools_PickTool : Strings.Tools_PickToolMany, 13, Ink.Ink2));
        }

        Groups.Children.Clear();
        _tileGrids.Clear();
        _premiumTiles.Clear();
        // Groups with a single tile share a two-column grid below the others.
        var groups = new UniformGrid { Columns = 2, Margin = new Thickness(-6, 0, -6, 0) };
        // LINQ GroupBy keeps the catalogue's order, both for the groups and for the tools within
        // each.
        foreach (var section in ToolsCatalog.All.GroupBy(t => t.Group))
        {
            var block = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            block.Children.Add(ToolsVisual.Text(section.Key, 13, Ink.Ink2, FontWeights.SemiBold));
            var tiles = new UniformGrid
            {
                Columns = section.Count() == 1 ? 1 : TileColumns,
                Margin = new Thickness(-5, 10, -5, 0)
            };
            // Only grids with more than one tile follow the width.
            if (section.Count() > 1) _tileGrids.Add(tiles);
            foreach (var tool in section)
            {
                // Asks about the whole set at once; a tile is disabled unless the catalogue
                // accepts every file together.
                var usable = ToolsCatalog.CanUse(tool.Id, _files);
                var tile = ToolsVisual.Button("", () => Pick(tool.Id), Ink.Ink2, false);
                tile.IsEnabled = usable;
                tile.HorizontalAlignment = HorizontalAlignment.Stretch;
                tile.Margin = new Thickness(5, 0, 5, 10);
                var row = new DockPanel();
                row.Children.Add(ToolsVisual.Icon(tool.Icon, 36, Ink.Ink1, 20, 1.8));
                var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                var name = ToolsVisual.Text(tool.Name, 14.5, Ink.Ink1, FontWeights.SemiBold);
                name.TextWrapping = TextWrapping.Wrap;
                name.TextTrimming = TextTrimming.CharacterEllipsis;
                copy.Children.Add(name);
                var slot = new ContentControl { Content = Description(tool), Focusable = false, IsTabStop = false };
                copy.Children.Add(slot);
                row.Children.Add(copy);
                tile.Content = row;
                // Names the file to blame in the can't-use text: the first file the tool rejects
                // on its own, else the first file, else "". With [a.docx, b.png] and a tool that
                // rejects b.png alone, b.png is named; if each file passes alone but the set
                // fails, a.docx is named.
                var blocked = _files.FirstOrDefault(f => !ToolsCatalog.CanUse(tool.Id, [f])) ?? _files.FirstOrDefault() ?? "";
                AutomationProperties.SetName(tile, usable ? tool.Name + ": " + tool.Description
                    : Strings.Format(Strings.Tools_CantUse, tool.Name, Path.GetFileName(blocked)));
                // The tooltip mirrors the accessible name; UpdatePremium later overwrites both on
                // enabled premium tiles.
                tile.ToolTip = AutomationProperties.GetName(tile);
                if (FreeToolUses.IsPremiumTool(tool.Id))
                {
                    // Premium tools carry a badge at the copy's top right.
                    copy.Margin = new Thickness(0, 0, 16, 0);
                    var badge = new PremiumBadge
                    {
                        Width = 18, Height = 17, Still = true,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(0, -2, -4, 0)
                    };
                    // The row is detached from the button before joining the Grid, since a WPF
                    // element can have only one logical parent.
                    tile.Content = null;
                    tile.Content = new Grid { Children = { row, badge } };
                    // Registered so UpdatePremium can reach this tile's slot, badge and name
                    // without another rebuild.
                    _premiumTiles[tool.Id] = (tile, tool, slot, badge);
                }
                tiles.Children.Add(tile);
            }
            block.Children.Add(tiles);
            // One-tile groups sit side by side in the shared grid.
            if (section.Count() == 1)
            {
                block.Margin = new Thickness(6, 0, 6, 14);
                groups.Children.Add(block);
            }
            else Groups.Children.Add(block);
        }
        // Added last, so the shared grid of one-tile groups sits below every multi-tile group.
        Groups.Children.Add(groups);

        // Runs after the tiles are registered, since it only touches entries in _premiumTiles.
        UpdatePremium();
        foreach (var row in _jobs.Values) row.Relocalize();
        // Resets the outline, whose dash and colour depend on whether files are loaded.
        SetDragging(false);
        // The groups enter one after another.
        var delay = 0.0;
        // Each top-level block starts 40 ms after the one before it, at 0, 40, 80 ms; the shared
        // grid comes last.
        foreach (FrameworkElement block in Groups.Children) { ToolsVisual.Enter(block, 0, 12, 500, delay); delay += 40; }
    }

    // Refreshes the free-use line and the premium tiles' descriptions and names.
    internal void UpdatePremium()
    {
        var limited = FreeToolUses.Limited;
        var now = DateTimeOffset.Now;
        QuotaSlot.Content = limited ? Quota(now) : null;
        QuotaSlot.Visibility = limited ? Visibility.Visible : Visibility.Collapsed;
        // Each premium tile is brought in line with the same limited state and timestamp.
        foreach (var (id, entry) in _premiumTiles)
        {
            var (tile, tool, slot, badge) = entry;
            badge.Visibility = limited ? Visibility.Visible : Visibility.Collapsed;
            var used = FreeToolUses.IsUsedUp(id);
            var offline = FreeToolUses.Offline;
            var checking = _checking == id;
            // A status line replaces the description only while uses are limited; checking
            // outranks offline, and offline outranks used up.
            var inkButton = limited && (used || offline || checking);
            FrameworkElement content = !inkButton ? Description(tool)
                : checking ? Status(ToolsKeys.RotateCw, Strings.Tools_Checking, Ink.Ink2)
                : offline ? Status(ToolsKeys.CloudOff, Strings.Tools_NeedsConnection, Ink.Ink2)
                : Status(ToolsKeys.Clock,
                    Strings.Format(Strings.Tools_FreeAgain, FreeToolUses.NextUseText(now, true)), Ink.Blue);
            // Tags identify what a slot shows: "" for a description, icon plus text for a status.
            // Content is swapped and animated only when the tag differs, so repeat calls in the
            // same state don't restart the entrance, while a changed next-use time still swaps it.
            if (!Equals((slot.Content as FrameworkElement)?.Tag, content.Tag))
            {
                slot.Content = content;
                ToolsVisual.Enter(content, 0, 0, 200, 0);
            }
            // Disabled tiles keep the can't-use name set by Relocalize.
            if (tile.IsEnabled)
            {
                var name = !limited ? tool.Name + ": " + tool.Description
                    : checking ? tool.Name + ". " + Strings.Tools_CheckingFull
                    : offline ? Strings.Format(Strings.Tools_PremiumOfflineName, tool.Name)
                    : used ? Strings.Format(Strings.Tools_PremiumUsedName, tool.Name,
                        FreeToolUses.NextUseText(now, false))
                    : Strings.Format(Strings.Tools_PremiumLeftName, tool.Name, tool.Description);
                AutomationProperties.SetName(tile, name);
                tile.ToolTip = name;
            }
        }
    }

    // A tool's description, tagged so a state line can take its place.
    private static TextBlock Description(ToolEntry tool)
    {
        var text = ToolsVisual.Text(tool.Description, 12, Ink.Ink2);
        // At most two lines, then an ellipsis.
        text.MaxHeight = 32;
        text.LineHeight = 16;
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        // The empty tag marks a plain description for the comparison in UpdatePremium.
        text.Tag = "";
        return text;
    }

    private static StackPanel Status(string icon, string text, string ink)
    {
        // The checking icon turns; the state icons sit still.
        FrameworkElement mark = icon == ToolsKeys.RotateCw ? ToolsVisual.Spinner(ink, 12)
            : ToolsVisual.Glyph(icon, ink, 12, 2, 5);
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(mark);
        var copy = ToolsVisual.Text(text, 12, ink, FontWeights.SemiBold);
        copy.TextWrapping = TextWrapping.Wrap;
        copy.TextTrimming = TextTrimming.CharacterEllipsis;
        row.Children.Add(copy);
        // Icon plus text forms the tag that UpdatePremium compares, so the same status isn't
        // rebuilt.
        row.Tag = icon + text;
        return row;
    }

    // The free-use line above the catalogue: how many premium uses remain and when the next
    // one returns, or, offline, a panel of its own with a retry.
    private FrameworkElement Quota(DateTimeOffset now)
    {
        // Offline, the count of uses left is replaced by a notice and a retry button.
        if (FreeToolUses.Offline)
        {
            var retry = ToolsVisual.Button(Strings.Tools_TryAgain,
                () => FreeToolUses.RefreshAsync(), Ink.Blue, true);
            DockPanel.SetDock(retry, Dock.Right);
            var text = ToolsVisual.Text(Strings.Tools_FreeOffline, 12.5, Ink.Ink1);
            text.Margin = new Thickness(10, 0, 10, 0);
            var offline = new Border
            {
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(14, 10, 10, 10),
                Child = new DockPanel
                {
                    Children =
                    {
                        retry,
                        ToolsVisual.Glyph(ToolsKeys.CloudOff, Ink.Ink2, 18, 2, 0),
                        text
                    }
                }
            };
            offline.SetResourceReference(Border.BackgroundProperty, "Controls.Tile");
            // The polite live setting lets screen readers announce the notice when it appears.
            AutomationProperties.SetLiveSetting(offline, AutomationLiveSetting.Polite);
            AutomationProperties.SetName(offline, Strings.Tools_FreeOffline);
            return offline;
        }
        // Formatted with the uses left, the length of FreeToolUses.Tools and the time the next use
        // returns.
        var left = ToolsVisual.Text(Strings.Format(Strings.Tools_FreeLeft, FreeToolUses.Left,
                FreeToolUses.Tools.Length, FreeToolUses.NextUseText(now, true)),
            12.5, Ink.Blue, FontWeights.SemiBold);
        left.TextWrapping = TextWrapping.Wrap;
        // Tabular numerals keep the line's width steady as the counts change.
        Typography.SetNumeralAlignment(left, FontNumeralAlignment.Tabular);
        // Docked right, so the legend, added last, fills the remaining width.
        DockPanel.SetDock(left, Dock.Right);
        var legend = ToolsVisual.Text(Strings.Tools_FreeLegend, 12.5, Ink.Ink2);
        legend.Margin = new Thickness(10, 0, 12, 0);
        legend.TextTrimming = TextTrimming.CharacterEllipsis;
        legend.TextWrapping = TextWrapping.Wrap;
        return new DockPanel
        {
            MinHeight = 22, Margin = new Thickness(4, 0, 0, 0),
            Children = { left, new PremiumBadge { Width = 18, Height = 17, Still = true }, legend }
        };
    }

    // Marks a premium tool as being checked, or clears the mark.
    internal void SetChecking(string? toolId, bool checking)
    {
        // Clearing resets the mark whichever tool id is passed.
        _checking = checking ? toolId : null;
        if (_premiumTiles.TryGetValue(toolId!, out var entry))
            AutomationProperties.SetItemStatus(entry.Tile,
                checking ? Strings.Tools_CheckingFull : "");
        // Refreshes every premium tile, so the previous tool loses its checking line too.
        UpdatePremium();
    }

    // Keeps the current files, so the next drop or choice joins them instead of starting over.
    internal void KeepFiles() => _handedOff = false;

    internal void Pick(string toolId)
    {
        // Only a non-empty batch counts as handed off; picking with no files leaves the next drop
        // joining as usual.
        _handedOff = _files.Count > 0;
        // The spread passes a new collection, so later changes to _files don't reach the opened
        // tool.
        _host.Open(toolId, [.. _files], false);
    }

    private void Choose()
    {
        // Chosen files join the current set unless it was handed off.
        AddFiles(ToolsVisual.ChooseFiles(Window.GetWindow(this)));
    }

    // Puts a header at the top of the page and scrolls up to it.
    internal void AddHeader(FrameworkElement header)
    {
        // Each call inserts a new header above everything already on the page.
        Blocks.Children.Insert(0, header);
        PageScroll.ScrollToTop();
    }

    internal void SetDragging(bool dragging)
    {
        // A drag reports entering over and over; only the first one counts.
        if (dragging && _dragging) return;
        _dragging = dragging;
        // The outline is dashed only when idle with no files loaded.
        DropOutline.StrokeDashArray = dragging || _files.Count > 0 ? null
            : [3, 2];
        // A loaded set keeps its own border.
        DropOutline.SetResourceReference(Shape.StrokeProperty,
            dragging ? "Accent.Border" : _files.Count > 0 ? "Accent.Outline" : "Controls.Outline");
        // The surface fades between its plain and tinted brush, and takes the plain one
        // back as a resource reference once the fade out ends.
        var target = (Brush)FindResource(dragging ? "Accent.Subtle" : "Controls.Tile");
        // A fresh brush is animated rather than the current background, which may be a shared
        // resource brush.
        if (DropSurface.Background is SolidColorBrush from && target is SolidColorBrush to)
        {
            var copy = new SolidColorBrush(from.Color);
            DropSurface.Background = copy;
            var fade = new ColorAnimation(to.Color,
                TimeSpan.FromMilliseconds(Motion.Enabled ? 200 : 0));
            // After fading out, the surface reattaches the resource reference so theme changes
            // reach it; the check skips this if a new drag began mid-fade.
            if (!dragging) fade.Completed += (_, _) =>
            {
                if (!_dragging) DropSurface.SetResourceReference(Control.BackgroundProperty,
                    "Controls.Tile");
            };
            copy.BeginAnimation(SolidColorBrush.ColorProperty, fade);
        }
        else DropSurface.Background = target;
    }

    // Creates the row the first time a job appears, and updates the same one after.
    internal void Update(OfficeJob job, JobRunner runner)
    {
        // A row is built from the job's first input the first time its id appears; later calls
        // update the same row.
        if (!_jobs.TryGetValue(job.Id, out var row))
        {
            row = new JobRow(job.Inputs[0], runner, _ => RemoveJob(job.Id), false, true);
            _jobs.Add(job.Id, row);
            // Inserted at the top, so the newest job is listed first.
            RecentRows.Children.Insert(0, row);
        }
        row.Update(job);
        // Any job showing hides the empty text.
        EmptyText.Visibility = Visibility.Collapsed;
    }

    // Drops a job's row, and shows the empty text once none are left.
    internal void RemoveJob(Guid id)
    {
        // An unknown id removes nothing, but the empty text is still recomputed from the remaining
        // count.
        if (_jobs.Remove(id, out var row))
            RecentRows.Children.Remove(row);
        EmptyText.Visibility = _jobs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}
