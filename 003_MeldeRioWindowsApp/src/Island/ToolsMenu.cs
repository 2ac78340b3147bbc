/*
 * Builds the island's AI tools popup as a WPF element tree, along with the automation peers that
 * let assistive tools read it as a menu. Build walks each column of tool ids in order, looks every
 * id up in the catalog, and starts a new captioned group whenever the group name changes. Each row
 * calls picked with its id, and a final row calls picked with null to open the full tools window.
 * Box supplies the shadowed container and Animate plays its arrival. ToolsBarButton gets its open
 * state and actions from delegates assigned elsewhere; StateChanged has to be called after each
 * open or close so automation sees the new state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Office.Engines;

namespace MeldeRio.Windows.App.Island;

/// The "AI tools" menu and the dock bar's "open the AI tools" button.
internal static class ToolsMenu
{
    // The rows' template: transparent at rest, the island's button fill on hover or keyboard focus.
    internal static readonly ControlTemplate RowTemplate =
        (ControlTemplate)XamlReader.Parse("""
            <ControlTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" TargetType="{x:Type Button}">
                <Border x:Name="R" CornerRadius="10" Background="Transparent" Padding="{TemplateBinding Padding}" SnapsToDevicePixels="True">
                    <ContentPresenter HorizontalAlignment="{TemplateBinding HorizontalContentAlignment}" VerticalAlignment="{TemplateBinding VerticalContentAlignment}" RecognizesAccessKey="True"/>
                </Border>
                <ControlTemplate.Triggers>
                    <Trigger Property="IsMouseOver" Value="True"><Setter TargetName="R" Property="Background" Value="{DynamicResource island.button.normal}"/></Trigger>
                    <Trigger Property="IsKeyboardFocused" Value="True"><Setter TargetName="R" Property="Background" Value="{DynamicResource island.button.normal}"/></Trigger>
                </ControlTemplate.Triggers>
            </ControlTemplate>
            """);

    // The menu box: rounded, padded, with room around it for the drop shadow.
    internal static System.Windows.Controls.Border Box() => new()
    {
        Width = 520, CornerRadius = new CornerRadius(16), Padding = new Thickness(6), Margin = new Thickness(20),
        Effect = new DropShadowEffect { BlurRadius = 32, ShadowDepth = 8, Direction = 270, Opacity = 0.35, Color = Colors.Black },
    };

    /// <param name="noEngine">Whether no engine is available for the rows that need one; null falls back to the engine availability check.</param>
    internal static ToolsMenuPanel Build(bool? noEngine, bool islandLight, Action<string> picked)
    {
        // Read once so that the per-row premium checks and the legend strip below agree on whether
        // uses are limited.
        var limited = FreeToolUses.Limited;
        var now = DateTimeOffset.Now; // one read behind every premium row
        var menu = new ToolsMenuPanel();
        AutomationProperties.SetName(menu, Strings.Tools_Title);

        // The header row: the title, with the offline tier's label on the right.
        var head = new DockPanel { Margin = new Thickness(10, 8, 10, 6) };
        // Enumerable.First throws if the mark collection for this icon is empty.
        var localIcon = ToolsVisual.Icon(System.Linq.Enumerable.First(ToolsVisual.Mark[ToolsIcon.Local]), 13, ToolsVisual.Accent, 13);
        localIcon.Background = Brushes.Transparent;
        localIcon.Margin = new Thickness(0, 0, 5, 0);
        var brand = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        brand.Children.Add(localIcon);
        brand.Children.Add(ToolsVisual.Text(Strings.Tools_Local, 11.5, ToolsVisual.Accent));
        // Right-docked pieces go in before the title, because the DockPanel's last child fills
        // whatever width is left.
        DockPanel.SetDock(brand, Dock.Right);
        head.Children.Add(brand);
        head.Children.Add(ToolsVisual.Text(Strings.Tools_Title, 13, ToolsVisual.Ink, FontWeights.Bold));
        menu.Children.Add(head);

        // Two equal star-sized columns, each filled from one entry of PopupColumns.
        var columns = new Grid();
        columns.ColumnDefinitions.Add(new ColumnDefinition());
        columns.ColumnDefinitions.Add(new ColumnDefinition());
        for (var c = 0; c < ToolsEntry.PopupColumns.Length; c++)
        {
            var column = new StackPanel { Margin = new Thickness(2, 0, 2, 0) };
            // Reset for each column, so a group that carries over into the next column gets its
            // own caption there.
            string? group = null;
            ToolsMenuGroup? box = null;
            foreach (var id in ToolsEntry.PopupColumns[c])
            {
                // Single throws if the catalog has no entry with this id, or more than one.
                var entry = ToolsCatalog.All.Single(t => t.Id == id);
                // A caption opens whenever this entry's group differs from the previous row's
                // group in the same column. The same group appearing again after a different one
                // therefore gets a second caption.
                if (group != entry.Group)
                {
                    box = new ToolsMenuGroup { Margin = new Thickness(0, 2, 0, 4) };
                    AutomationProperties.SetName(box, entry.Group);
                    var label = ToolsVisual.Text(entry.Group, 11.5, ToolsVisual.Accent, FontWeights.Bold);
                    label.Margin = new Thickness(10, 6, 0, 4);
                    box.Children.Add(label);
                    column.Children.Add(box);
                    group = entry.Group;
                }
                // Only the notes tool and the AI entry can need setup: notes needs any engine, and
                // the AI entry needs a Word engine. A non-null noEngine overrides both checks. For
                // example, noEngine false means neither needs setup, while null asks
                // ToolsEngineAvailability.
                var needsSetup = id == ToolsFlow.NotesID
                    ? noEngine ?? !ToolsEngineAvailability.Any
                    : id == ToolsFlow.AIEntryID && (noEngine ?? !ToolsEngineAvailability.Has(OfficeFamily.Word));
                var row = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                var title = ToolsVisual.Text(entry.Name, 13, ToolsVisual.Ink, FontWeights.SemiBold);
                title.Opacity = needsSetup ? 0.5 : 1;
                row.Children.Add(title);
                // A row that needs setup is never treated as premium, so it gets no badge and no
                // used or offline note. Offline wins over used for the note, the glyph and the
                // automation name.
                var premium = limited && FreeToolUses.IsPremiumTool(id) && !needsSetup;
                var used = premium && FreeToolUses.IsUsedUp(id);
                var offline = premium && FreeToolUses.Offline;
                if (used || offline)
                {
                    // The offline case shows a lock with the needs-connection text. The used case
                    // shows a clock with the next free-use time, taken from the single now read at
                    // the top.
                    var note = ToolsVisual.Text(offline ? Strings.Tools_NeedsConnection : Strings.Format(Strings.Tools_FreeAgain, FreeToolUses.NextUseText(now, true)), 11.5, offline ? ToolsVisual.Accent : ToolsVisual.Warning, FontWeights.SemiBold);
                    var mark = ToolsVisual.Glyph(
                        offline ? ToolsVisual.LockClosed : ToolsVisual.Clock,
                        offline ? ToolsVisual.Accent : ToolsVisual.Warning, 12, 2, 5);
                    var line = new StackPanel { Orientation = Orientation.Horizontal };
                    line.Children.Add(mark);
                    line.Children.Add(note);
                    row.Children.Add(line);
                }
                if (needsSetup)
                {
                    var setup = ToolsVisual.Text(id == ToolsFlow.AIEntryID ? Strings.Tools_NeedsWord : Strings.Tools_PopupNeedsEngine, 11.5, ToolsVisual.Accent, FontWeights.SemiBold);
                    // Replaces the accent foreground passed to Text with a fixed color picked by
                    // whether the island is light.
                    setup.Foreground = new SolidColorBrush(islandLight ? Color.FromRgb(0xB4, 0x53, 0x09) : Color.FromRgb(0xFF, 0x9F, 0x0A));
                    row.Children.Add(setup);
                }
                // The tile background is a resource reference, so it follows the island's theme
                // brush when that resource changes.
                var icon = IslandWindow.EntryArt(entry.Icon, 26, 8, false, 16);
                icon.Margin = new Thickness(0, 0, 10, 0);
                icon.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "island.button.normal");
                icon.Opacity = needsSetup ? 0.5 : 1;
                DockPanel.SetDock(icon, Dock.Left);
                var status = new DockPanel();
                status.Children.Add(icon);
                // Right-docked markers: the dots for setup, then the badge for premium. Because
                // needsSetup rules out premium, at most one of them appears.
                if (needsSetup)
                {
                    // The setup marker: a three-dot glyph after the title wherever a tool is unreachable.
                    var more = new System.Windows.Shapes.Path { Data = Geometry.Parse("M 6.5,1 A 1.5,1.5 0 1 1 6.51,1 M 11.5,1 A 1.5,1.5 0 1 1 11.51,1 M 1.5,1 A 1.5,1.5 0 1 1 1.51,1"), Width = 13, Height = 13, Stretch = Stretch.Uniform, StrokeThickness = 1.1916666666666667, Margin = new Thickness(4, 0, 0, 0), StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round };
                    more.SetResourceReference(Shape.StrokeProperty, ToolsVisual.Accent);
                    DockPanel.SetDock(more, Dock.Right);
                    status.Children.Add(more);
                }
                if (premium)
                {
                    var badge = new PremiumBadge { Width = 16, Height = 15, Still = true, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                    DockPanel.SetDock(badge, Dock.Right);
                    status.Children.Add(badge);
                }
                // Added last so the title stack fills the space between the icon and the
                // right-hand markers.
                status.Children.Add(row);
                // Rows don't take focus on click. Hover or keyboard focus lights the background
                // through RowTemplate.
                var pick = new ToolsMenuRow
                {
                    MinHeight = 36, Padding = new Thickness(3, 3, 8, 3), HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Template = RowTemplate, Cursor = Cursors.Hand, Focusable = false, Content = status,
                };
                // Name priority is setup, then offline, then used, then premium, then the plain
                // name. The used name calls NextUseText with false where the visible note passes
                // true, and it appends the drop name.
                AutomationProperties.SetName(pick, needsSetup ? Strings.Format(Strings.Tools_SetupHelp, entry.Name)
                    : offline ? Strings.Format(Strings.Tools_PremiumOfflineName, entry.Name)
                    : used ? Strings.Format(Strings.Tools_PremiumUsedName, entry.Name, FreeToolUses.NextUseText(now, false)) + " " + Strings.Tools_PremiumDropName
                    : premium ? Strings.Format(Strings.Tools_PremiumLeft, entry.Name) : entry.Name);
                // Each loop pass captures its own id, so every row reports the tool it was built
                // for.
                pick.Click += (_, _) => picked(id);
                // Box was set by the caption branch on the first entry whose group differs from
                // null.
                box!.Children.Add(pick);
            }
            Grid.SetColumn(column, c);
            columns.Children.Add(column);
        }
        menu.Children.Add(columns);

        // The footer exists only when uses are limited, matching the rows that can carry badges.
        if (limited)
        {
            // The premium legend: the badge stands for premium, the summary gives the uses left or the offline state.
            var summary = ToolsVisual.Text(FreeToolUses.Offline ? Strings.Tools_PopupLegendOffline : Strings.Format(Strings.Tools_PopupLeft, FreeToolUses.Left, FreeToolUses.Tools.Length), 11.5, ToolsVisual.Warning, FontWeights.SemiBold);
            // The summary docks right and goes in first, so the legend takes the remaining width
            // and ellipsizes, not the count.
            DockPanel.SetDock(summary, Dock.Right);
            var legend = ToolsVisual.Text(Strings.Tools_PopupLegend, 11.5, ToolsVisual.Accent);
            legend.Margin = new Thickness(8, 0, 8, 0);
            // The legend ellipsizes when the strip won't fit both.
            legend.TextTrimming = TextTrimming.CharacterEllipsis;
            legend.TextWrapping = TextWrapping.NoWrap;
            var strip = new DockPanel { MinHeight = 30, Margin = new Thickness(10, 0, 10, 0) };
            strip.Children.Add(summary);
            strip.Children.Add(new PremiumBadge { Width = 15, Height = 14, Still = true, VerticalAlignment = VerticalAlignment.Center });
            strip.Children.Add(legend);
            var foot = new System.Windows.Controls.Border { BorderThickness = new Thickness(0, 1, 0, 0), Margin = new Thickness(0, 2, 0, 0), Child = strip };
            foot.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "island.divider");
            // The strip's texts are separate elements, so the footer gets one combined name joined
            // by the separator.
            AutomationProperties.SetName(foot, Strings.Tools_PopupLegend + Strings.Separator + summary.Text);
            menu.Children.Add(foot);
        }

        // The row that opens the full tools window, below a divider: burger, title, lock.
        var burger = ToolsVisual.Icon(System.Linq.Enumerable.First(ToolsVisual.Mark[ToolsIcon.MainWindow]), 15, ToolsVisual.Ink, 15);
        burger.Background = Brushes.Transparent;
        burger.Margin = new Thickness(0, 0, 10, 0);
        DockPanel.SetDock(burger, Dock.Left);
        var lockIcon = ToolsVisual.Icon(System.Linq.Enumerable.First(ToolsVisual.Mark[ToolsIcon.Lock]), 13, ToolsVisual.Accent, 13);
        lockIcon.Background = Brushes.Transparent;
        lockIcon.Margin = new Thickness(0);
        DockPanel.SetDock(lockIcon, Dock.Right);
        var content = new DockPanel();
        content.Children.Add(burger);
        content.Children.Add(lockIcon);
        content.Children.Add(ToolsVisual.Text(Strings.Tools_OpenTools, 13, ToolsVisual.Ink, FontWeights.SemiBold));
        var window = new System.Windows.Controls.Button
        {
            Height = 38, Content = content, Template = RowTemplate,
            Padding = new Thickness(8, 0, 8, 0), Cursor = Cursors.Hand, HorizontalContentAlignment = HorizontalAlignment.Stretch, Focusable = false,
        };
        // A one-pixel Border whose background is the divider brush, separating the tool rows from
        // the open-window row.
        var seam = new System.Windows.Controls.Border { Height = 1, Margin = new Thickness(0, 2, 0, 0) };
        seam.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "island.divider");
        menu.Children.Add(seam);
        AutomationProperties.SetName(window, Strings.Tools_OpenTools);
        // Null is the signal for opening the full tools window, so picked handlers must expect it
        // despite the non-nullable string type.
        window.Click += (_, _) => picked(null!);
        menu.Children.Add(window);
        return menu;
    }

    /// The menu's arrival: a fade, plus a slight scale and slide when motion is enabled.
    internal static void Animate(System.Windows.Controls.Border box, double originX)
    {
        // A fresh scale and slide per call; assigning the group replaces any earlier
        // RenderTransform on the box.
        var scale = new ScaleTransform();
        var slide = new TranslateTransform();
        // The origin's x is a fraction of the box's width and its y is the top edge, so the scale
        // grows out of that point along the top.
        box.RenderTransformOrigin = new Point(originX, 0);
        box.RenderTransform = new TransformGroup { Children = { scale, slide } };
        // The fade always runs: 160 ms with motion enabled, 120 ms without.
        box.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, (Duration)TimeSpan.FromMilliseconds(Motion.Enabled ? 160 : 120)) { EasingFunction = Motion.EaseOut });
        // Without motion the transforms stay at identity, leaving only the fade.
        if (!Motion.Enabled) return;
        // Scale runs from 0.98 to 1 and the slide from 4 units up to 0, both over the same 160 ms
        // as the fade.
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(0.98, 1, 160, Motion.EaseOut));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(0.98, 1, 160, Motion.EaseOut));
        slide.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(-4, 0, 160, Motion.EaseOut));
    }
}

/// The menu panel, exposed to automation as a menu.
internal sealed class ToolsMenuPanel : StackPanel
{
    /// <summary>
    /// Reports the panel to automation as a Menu rather than a plain pane.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new MenuPeer(this);

    private sealed class MenuPeer(ToolsMenuPanel menu) : FrameworkElementAutomationPeer(menu)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Menu;
    }
}

/// The automation group for each of the menu's captioned row groups.
internal sealed class ToolsMenuGroup : StackPanel
{
    /// <summary>
    /// Reports each captioned block as a Group; its name is set to the group caption in Build.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new GroupPeer(this);

    private sealed class GroupPeer(ToolsMenuGroup group) : FrameworkElementAutomationPeer(group)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;
    }
}

/// The dock bar's AI tools trigger: the button that opens the tools menu, carrying its one automation fact the same way the bar's other providers do: ExpandCollapse.
internal sealed class ToolsBarButton : System.Windows.Controls.Button
{
    /// Whether the tools menu is up right now, for the ExpandCollapse state (the island layer wires its jobs).
    internal Func<bool> Expanded { get; set; } = () => false;
    /// <summary>
    /// No-op defaults keep the peer callable before the island layer assigns the real actions.
    /// </summary>
    internal Action ExpandMenu { get; set; } = () => { };
    internal Action CollapseMenu { get; set; } = () => { };

    /// <summary>
    /// The custom peer adds the ExpandCollapse pattern on top of the normal button behavior.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new ToolsBarPeer(this);

    // Raises the peer's state change when the menu comes and goes.
    internal void StateChanged() => (UIElementAutomationPeer.FromElement(this) as ToolsBarPeer)?.Changed();

    private sealed class ToolsBarPeer(ToolsBarButton button) : ButtonAutomationPeer(button), IExpandCollapseProvider
    {
        /// <summary>
        /// Returns the peer itself for ExpandCollapse; every other pattern request falls through to
        /// the button peer, which keeps Invoke.
        /// </summary>
        public override object? GetPattern(PatternInterface patternInterface) => patternInterface == PatternInterface.ExpandCollapse ? this : base.GetPattern(patternInterface);
        /// <summary>
        /// Read live from the delegate on each query, so it is only as current as the island
        /// layer's answer.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState => button.Expanded() ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
        public void Expand() => button.ExpandMenu();
        public void Collapse() => button.CollapseMenu();

        /// <summary>
        /// Must run after the state flips: once the menu has just opened, Expanded() is true, so
        /// the event reports Collapsed moving to Expanded.
        /// </summary>
        internal void Changed() => RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
            button.Expanded() ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded, ExpandCollapseState); // from is the state just before this change
    }
}

/// A menu row, exposed to automation as a menu item.
internal sealed class ToolsMenuRow : System.Windows.Controls.Button
{
    /// <summary>
    /// Exposes each tool row as a MenuItem, while the button peer underneath still supplies
    /// invoking by automation.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new RowPeer(this);

    private sealed class RowPeer(ToolsMenuRow row) : ButtonAutomationPeer(row)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.MenuItem;
    }
}
