using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The library's folders: a header with the plan's cap, a meter, an "All buttons" row, the folder
/// list, and the add/rename/delete row. Adding or renaming a folder is an inline commit, Return
/// keeps and Esc puts back. Deleting opens a confirm row in place.
///
/// When the cap is reached, the add opens the upsell instead. Folder rows and "All buttons" are
/// drop targets whose answer comes from the caller.
/// </summary>
internal sealed partial class FolderColumn : UserControl
{
    // 0xFFE2B04A, frozen once.
    private static readonly Brush GoldInk = Frozen(Color.FromRgb(0xE2, 0xB0, 0x4A));

    private FolderView? _view;
    private bool _adding, _upsell;
    private string? _editingId, _confirmId;
    // The row whose reveal plays when the next Draw lays it out.
    private string? _rowInId;

    public FolderColumn()
    {
        InitializeComponent();

        // "All buttons" takes drops too, reported with no folder.
        AllRow.AllowDrop = true;
        AllRow.DragEnter += (_, e) => DragOverFolder(null, AllRow, e);
        AllRow.DragOver += (_, e) => DragOverFolder(null, AllRow, e);
        AllRow.DragLeave += (_, e) => EndDrag(AllRow, e);
        AllRow.Drop += (_, e) => DropOnFolder(null, AllRow, e);
    }

    /// <summary>Fires with the folder that should now be the current view; null is All buttons.</summary>
    public event Action<string?>? Picked;

    /// <summary>Fires with the trimmed name.</summary>
    public event Action<string>? CreateRequested;

    public event Action<string, string>? RenameRequested;

    public event Action<string>? DeleteRequested;

    /// <summary>Fires when the upsell's button is pressed.</summary>
    public event Action? PremiumRequested;

    /// <summary>Fires before an add, a rename or a delete confirm opens, which want the keyboard.</summary>
    public event Action? KeyboardWanted;

    /// <summary>
    /// A folder row is a drop target; the handler sets the args' Effects, and None refuses the drop.
    /// The folder is null on "All buttons".
    /// </summary>
    public event Action<string?, DragEventArgs>? FolderDragOver;

    public event Action<string?, DragEventArgs>? FolderDrop;

    /// <summary>Whether a text box in this column has the keyboard focus.</summary>
    public bool Typing => Keyboard.FocusedElement is TextBox t && IsAncestorOf(t);

    /// <summary>Whether a folder is being typed or waited on, which Esc gives back before it leaves.</summary>
    private bool Busy => _adding || _upsell || _editingId != null || _confirmId != null;

    /// <summary>Shown every time the island opens, so the meter and the cap read correctly.</summary>
    public void Show(FolderView view)
    {
        _view = view;
        Draw();
    }

    /// <summary>Puts away an open add, upsell, rename or delete confirm; does nothing when none is open.</summary>
    public void Reset()
    {
        // Skips the redraw when nothing is open, so an idle reset leaves a running meter animation
        // alone.
        if (!Busy) return;
        _adding = _upsell = false;
        _editingId = _confirmId = null;
        Draw();
    }

    /// <summary>True if there was something to give back.</summary>
    public bool Escape()
    {
        // Returns false when nothing was open, so the caller can let Esc close the island itself.
        if (!Busy) return false;

        Reset();
        return true;
    }

    /// <summary>Opens the upsell in place of an add.</summary>
    public void ShowUpsell()
    {
        _adding = false;
        _upsell = true;
        Draw();
        RowIn(Upsell);
    }

    private void Draw()
    {
        if (_view is not { } view) return;

        HeaderLabel.Text = Strings.Bm_Folders;
        HeaderCap.Text = view.Cap ?? string.Empty;
        Tint(HeaderCap, view.CapFull, "IslandDim");
        NewFolderButton.ToolTip = view.Upsell is { } && view.FullTip is { } ? view.FullTip : Strings.Bm_NewFolder;
        System.Windows.Automation.AutomationProperties.SetName(NewFolderButton, Strings.Bm_NewFolder);

        AllIcon.Data = view.AllGlyph;
        AllName.Text = view.AllLabel;
        System.Windows.Automation.AutomationProperties.SetName(AllRow, view.AllLabel);
        AllRow.Tag = view.AllSelected;
        AllName.FontWeight = view.AllSelected ? FontWeights.Bold : FontWeights.Normal;
        AllCount.Text = view.AllCount;
        AllCount.FontWeight = view.AllCountFull ? FontWeights.Bold : FontWeights.Normal;
        Tint(AllCount, view.AllCountFull, "IslandDim");

        // The upsell shows only while asked for and while the view still offers a line; a view
        // that drops its line hides it even with _upsell set.
        var upselling = _upsell && view.Upsell is { };
        Upsell.Visibility = upselling ? Visibility.Visible : Visibility.Collapsed;
        if (view.Upsell is { } line)
        {
            // The sentence is one unit to translate, so the caller passes it whole and the gold
            // lands across the split it falls on rather than on a fixed English word's.
            var split = line.IndexOf(PendingChange.Seam, StringComparison.Ordinal);
            // When the seam is found, the lead keeps the text up to and including the seam's first
            // character, and the rest skips two characters from the seam's start, so whatever
            // follows that first character is dropped between the runs. With no seam, the whole
            // line is gold and the rest is empty.
            UpsellLead.Text = split < 0 ? line : line[..(split + 1)];
            UpsellRest.Text = split < 0 ? string.Empty : line[(split + 2)..];
        }

        UpsellButton.Content = Strings.Bm_GetPremium;
        UpsellClose.ToolTip = Strings.Bm_Close;
        System.Windows.Automation.AutomationProperties.SetName(UpsellClose, Strings.Bm_Close);

        NewRow.Visibility = _adding ? Visibility.Visible : Visibility.Collapsed;
        NewInput.Tag = Strings.Bm_FolderName;
        System.Windows.Automation.AutomationProperties.SetName(NewInput, Strings.Bm_FolderName);
        NewCommit.ToolTip = Strings.Bm_Create;
        System.Windows.Automation.AutomationProperties.SetName(NewCommit, Strings.Bm_Create);

        // Rows are rebuilt on every Draw, so a row's mode comes only from _editingId and
        // _confirmId here. At most one row is renaming or confirming, and renaming wins if both
        // held the same id.
        FolderList.ItemsSource = view.Folders
            .Select(f => new FolderRowView(f,
                f.Id == view.Selected,
                f.Id == _editingId ? FolderRowMode.Renaming
                    : f.Id == _confirmId ? FolderRowMode.Confirming
                    : FolderRowMode.Resting))
            .ToList();

        // A row that was just revealed plays once the list has laid it out, since the click that
        // asked for the reveal is answered by this Draw rather than by a click on the row.
        if (_rowInId is { } id)
        {
            _rowInId = null;
            // Deferred to Loaded priority so the item container exists when RowElement looks it
            // up; run now, ContainerFromItem would find nothing for the freshly set ItemsSource
            // and RowIn would get null.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => RowIn(RowElement(id)));
        }

        Meter.Visibility = view.Meter is null ? Visibility.Collapsed : Visibility.Visible;
        if (view.Meter is (var label, var count, var fraction, var full))
        {
            MeterLabel.Text = label;
            MeterText.Text = count;
            Tint(MeterText, full, "IslandWarn");
            if (full) MeterFill.Background = GoldInk;
            else MeterFill.SetResourceReference(Border.BackgroundProperty, "IslandAck");

            // The target width is read from the track's ActualWidth after layout, so the fill
            // matches the track on the first show too. The fraction is clamped to 0..1, so a count
            // over the cap still stops at the track's end; with a 200-wide track and 0.35 the fill
            // grows to 70.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => MeterFill.BeginAnimation(FrameworkElement.WidthProperty,
                Motion.To(MeterTrack.ActualWidth * Math.Clamp(fraction, 0, 1), 500, Motion.EaseOut)));
        }
    }

    // All buttons ---------------------------------------------------------------------------------

    private void OnAllClick(object sender, MouseButtonEventArgs e) => Pick(null);

    private void OnAllKey(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter && e.Key != Key.Space) return;

        e.Handled = true;
        Pick(null);
    }

    private void Pick(string? id)
    {
        // Picking closes any open rename or confirm; the caller is expected to call Show, which
        // draws the closed state.
        _editingId = _confirmId = null;
        Picked?.Invoke(id);
    }

    // Folder rows ---------------------------------------------------------------------------------

    private void OnFolderClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.Tag is not FolderRowView row) return;

        // Only the name, the icon and the count pick the folder; the buttons on the row are their
        // own and a bubbled click from one of them should not be the same gesture.
        if (InsideButton(e.OriginalSource as DependencyObject, sender as DependencyObject)) return;

        Pick(row.Entry.Id);
    }

    private void OnFolderKey(object sender, KeyEventArgs e)
    {
        // Only keys pressed on the row itself count; keys bubbling up from the rename box or the
        // row's buttons would otherwise pick, rename or delete.
        if (sender is not FrameworkElement { Tag: FolderRowView row } || !ReferenceEquals(e.OriginalSource, sender)) return;

        switch (e.Key)
        {
            case Key.Enter:
            case Key.Space:
                Pick(row.Entry.Id);
                break;
            case Key.F2:
                StartRename(row.Entry.Id);
                break;
            case Key.Delete:
                AskDelete(row.Entry.Id);
                break;
            default:
                return;
        }

        e.Handled = true;
    }

    private void OnNewFolder(object sender, RoutedEventArgs e)
    {
        KeyboardWanted?.Invoke();
        _editingId = _confirmId = null;
        // While the view offers an upsell line, the add never opens; the upsell takes its place.
        if (_view?.Upsell is { })
        {
            ShowUpsell();
            return;
        }

        _upsell = false;
        _adding = true;
        NewInput.Text = string.Empty;
        Draw();
        RowIn(NewRow);
        // Focus waits for the Input pass, once NewRow is visible, since a collapsed box cannot
        // take it.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => NewInput.Focus());
    }

    private void OnNewKey(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            CommitNew();
        }
        else if (e.Key == Key.Escape)
        {
            e.Handled = true;
            _adding = false;
            Draw();
        }
    }

    private void OnNewCommit(object sender, RoutedEventArgs e) => CommitNew();

    private void CommitNew()
    {
        // Trimmed before the check, so a name of only spaces closes the row without a request.
        var name = NewInput.Text.Trim();
        _adding = false;
        // The row closes before the event fires, so a handler that calls Show or Reset redraws
        // over a settled column.
        Draw();

        if (name.Length > 0) CreateRequested?.Invoke(name);
    }

    private void OnUpsellClose(object sender, RoutedEventArgs e)
    {
        _upsell = false;
        Draw();
    }

    private void OnGetPremium(object sender, RoutedEventArgs e)
    {
        _upsell = false;
        Draw();
        PremiumRequested?.Invoke();
    }

    // Rename and delete ---------------------------------------------------------------------------

    private void OnRename(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: FolderRowView row }) StartRename(row.Entry.Id);
    }

    private void StartRename(string id)
    {
        KeyboardWanted?.Invoke();
        _adding = _upsell = false;
        _confirmId = null;
        // Marks this row for the reveal that plays after the Draw lays it out.
        _editingId = _rowInId = id;
        Draw();
    }

    /// <summary>Focuses a rename box or a delete confirm as it becomes visible, with a box's text
    /// selected. Reacts to the visibility rather than the swap, because an item that just arrived
    /// in the panel's layout can take focus away from a field being shown on the same turn.</summary>
    private void OnInputShown(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Fires on both showing and hiding; only showing moves the focus.
        if (sender is UIElement { IsVisible: true } element) Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            element.Focus();
            (element as TextBox)?.SelectAll();
        });
    }

    private void OnRenameKey(object sender, KeyEventArgs e)
    {
        if (sender is not TextBox { Tag: FolderRowView row } box) return;

        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            CommitRename(row, box.Text);
        }
        else if (e.Key == Key.Escape)
        {
            e.Handled = true;
            _editingId = null;
            Draw();
            FocusRow(row.Entry.Id);
        }
    }

    private void OnRenameCommit(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: FolderRowView row, Parent: DockPanel panel }) return;

        var box = panel.Children.OfType<TextBox>().FirstOrDefault();

        if (box is { }) CommitRename(row, box.Text);
    }

    private void CommitRename(FolderRowView row, string name)
    {
        _editingId = null;
        Draw();
        name = name.Trim();
        // An empty or unchanged name closes the box without a request, and focus still goes back
        // to the row.
        if (name.Length > 0 && name != row.Entry.Name) RenameRequested?.Invoke(row.Entry.Id, name);

        FocusRow(row.Entry.Id);
    }

    private void OnAskDelete(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: FolderRowView row }) AskDelete(row.Entry.Id);
    }

    private void AskDelete(string id)
    {
        KeyboardWanted?.Invoke();
        _adding = _upsell = false;
        _editingId = null;
        // The confirm row is revealed the same way as a rename, after layout.
        _confirmId = _rowInId = id;
        Draw();
    }

    private void OnCancelDelete(object sender, RoutedEventArgs e)
    {
        var was = _confirmId;
        _confirmId = null;
        Draw();
        if (was is { }) FocusRow(was);
    }

    private void OnConfirmDelete(object sender, RoutedEventArgs e)
    {
        // The id comes from the button's own row, not from _confirmId, which Draw is about to
        // clear.
        if (sender is not FrameworkElement { Tag: FolderRowView row }) return;

        _confirmId = null;
        Draw();
        DeleteRequested?.Invoke(row.Entry.Id);
    }

    // Drag targets ---------------------------------------------------------------------------------

    private void OnFolderDragOver(object sender, DragEventArgs e)
    {
        if (sender is Border row && row.Tag is FolderRowView view) DragOverFolder(view.Entry.Id, row, e);
    }

    private void OnFolderDragLeave(object sender, DragEventArgs e) => EndDrag(sender as Border, e);

    private void OnFolderDrop(object sender, DragEventArgs e)
    {
        if (sender is Border row && row.Tag is FolderRowView view) DropOnFolder(view.Entry.Id, row, e);
    }

    private void DragOverFolder(string? id, Border row, DragEventArgs e)
    {
        // Starts at None, so only a handler that accepts the drag lights the row.
        e.Effects = DragDropEffects.None;
        FolderDragOver?.Invoke(id, e);
        e.Handled = true;
        Light(row, e.Effects != DragDropEffects.None);
    }

    private void EndDrag(Border? row, DragEventArgs e)
    {
        Light(row, false);
        e.Handled = true;
    }

    private void DropOnFolder(string? id, Border row, DragEventArgs e)
    {
        Light(row, false);
        e.Handled = true;
        // The row is put out and the event handled before the caller runs, so a handler that
        // throws or starts slow work still leaves no lit row behind.
        FolderDrop?.Invoke(id, e);
    }

    // A row with a glow layer shows it; a row without one gets the target fill as its background.
    private static void Light(Border? row, bool on)
    {
        // The template's rows and AllRow both hold a Grid whose first child is the glow Border, so
        // they take this branch; the background path only serves a row of another shape.
        if (row is { Child: Grid { Children: [Border glow, ..] } })
        {
            glow.Opacity = on ? 1 : 0;
            return;
        }

        if (row is { } && on) row.SetResourceReference(Border.BackgroundProperty, "IslandTarget");
        else row?.ClearValue(Border.BackgroundProperty);
    }

    private FrameworkElement? RowElement(string id)
    {
        if (FolderList.ItemsSource is not IEnumerable<FolderRowView> rows
            || rows.FirstOrDefault(r => r.Entry.Id == id) is not { } view) return null;

        return FolderList.ItemContainerGenerator.ContainerFromItem(view) as FrameworkElement;
    }

    /// <summary>
    /// Runs at Input priority, after the Draw that rebuilt the list has produced the new
    /// containers.
    /// </summary>
    private void FocusRow(string id) => Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
    {
        var container = RowElement(id);
        // The first child is the row's Border.
        if (container is { } && VisualTreeHelper.GetChildrenCount(container) > 0
            && VisualTreeHelper.GetChild(container, 0) is Grid { Children: [Border border, ..] })
            border.Focus();
    });

    // Fades, lowers and grows a row into place.
    private static void RowIn(FrameworkElement? row)
    {
        // RowElement returns null when the container is not generated yet; then nothing animates.
        if (row is null) return;

        const double drop = 8;
        const double fromScale = 0.97;
        var rise = new TranslateTransform(0, -drop);
        var size = new ScaleTransform(fromScale, fromScale);
        row.RenderTransformOrigin = new Point(0.5, 0.5);
        // The scale comes before the move, so the row shrinks about its centre and then drops by
        // the full 8, not a scaled 7.76.
        row.RenderTransform = new TransformGroup { Children = { size, rise } };

        row.BeginAnimation(UIElement.OpacityProperty, Motion.FromTo(0, 1, 450, Motion.RowIn));
        rise.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(-drop, 0, 450, Motion.RowIn));
        size.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(fromScale, 1, 450, Motion.RowIn));
        size.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(fromScale, 1, 450, Motion.RowIn));
    }

    private static bool InsideButton(DependencyObject? node, DependencyObject? stop)
    {
        while (node is not null && !ReferenceEquals(node, stop))
        {
            if (node is ButtonBase) return true;

            // Text runs and other non-visuals have no visual parent, so the logical tree carries
            // the walk past them.
            node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node);
        }

        return false;
    }

    private static void Tint(FrameworkContentElement text, bool gold, string key)
    {
        // Gold is set as a fixed brush; otherwise the colour follows the theme resource, so it
        // changes with the theme.
        if (gold) text.SetValue(TextElement.ForegroundProperty, GoldInk);
        else text.SetResourceReference(TextElement.ForegroundProperty, key);
    }

    private static void Tint(TextBlock text, bool gold, string key)
    {
        if (gold) text.Foreground = GoldInk;
        else text.SetResourceReference(TextBlock.ForegroundProperty, key);
    }

    private static Brush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}
