/*
 * Shows page thumbnails as a multi-select list for UI Automation. Each tile is a toggle button
 * whose checked state stands for selection. Space keys and automation Select, AddToSelection and
 * RemoveFromSelection all go through the tile's ChangeSelection callback, so the owner decides the
 * new selection. Check changes then raise the selection automation events. The canvas peer reports
 * its children and the current selection through the SelectedTiles callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using pelbera;

namespace MeldeRio.Windows.App.Office;

internal sealed class PdfOrganizeCanvas : Canvas
{
    /// <summary>
    /// The default of no selected tiles keeps GetChildrenCore and GetSelection valid before an
    /// owner sets this.
    /// </summary>
    internal Func<PdfOrganizeTile[]> SelectedTiles { get; set; } = static () => [];

    protected override AutomationPeer OnCreateAutomationPeer() => new PagesPeer(this);

    private sealed class PagesPeer(PdfOrganizeCanvas owner) : FrameworkElementAutomationPeer(owner), ISelectionProvider
    {
        protected override string GetClassNameCore() => pelbera.Resources.st.aNE();
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;
        protected override bool IsControlElementCore() => true;
        protected override bool IsContentElementCore() => true;

        /// <summary>
        /// Selected tiles that are not children of the canvas are still reported. Distinct stops a
        /// tile from appearing twice, and ordering by TabIndex gives automation the visual page
        /// order.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
            => owner.Children.OfType<PdfOrganizeTile>()
                .Concat(owner.SelectedTiles()).Distinct().OrderBy(tile => tile.TabIndex)
                .Select(CreatePeerForElement).ToList();

        public override object GetPattern(PatternInterface pattern)
            => pattern == PatternInterface.Selection ? this : base.GetPattern(pattern);

        public bool CanSelectMultiple => true;
        public bool IsSelectionRequired => false;

        public IRawElementProviderSimple[] GetSelection()
        {
            // Children are rebuilt first, so the peers created for selected tiles match the
            // current child list.
            ResetChildrenCache();
            GetChildren();
            return owner.SelectedTiles().Select(tile => ProviderFromPeer(CreatePeerForElement(tile))).ToArray();
        }
    }
}

internal sealed class PdfOrganizeTile : ToggleButton
{
    internal PdfOrganizeCanvas SelectionOwner { get; init; }
    internal Action<bool?> ChangeSelection { get; init; }
    public double OutlineHeight { get; init; }

    protected override AutomationPeer OnCreateAutomationPeer() => new PagePeer(this);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            // Space asks the owner to flip this tile's selection instead of letting ToggleButton
            // toggle itself.
            ChangeSelection(IsChecked != true);
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        // The key-up is swallowed as well, because ButtonBase would otherwise click and toggle on
        // Space release.
        if (e.Key == Key.Space) e.Handled = true;
        else base.OnKeyUp(e);
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        NotifySelection(true);
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);
        NotifySelection(false);
    }

    private void NotifySelection(bool selected)
    {
        AutomationPeer peer = UIElementAutomationPeer.FromElement(this);
        if (peer == null) return;
        // The old value is reported as the opposite of the new one, since this runs only after a
        // real check change.
        peer.RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, !selected, selected);
        peer.RaiseAutomationEvent(selected ? AutomationEvents.SelectionItemPatternOnElementSelected
            : AutomationEvents.SelectionItemPatternOnElementRemovedFromSelection);
    }

    private sealed class PagePeer(PdfOrganizeTile owner) : ToggleButtonAutomationPeer(owner), ISelectionItemProvider
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;
        protected override List<AutomationPeer> GetChildrenCore() => [];
        /// <summary>
        /// A tile removed from its parent counts as offscreen.
        /// </summary>
        protected override bool IsOffscreenCore() => owner.Parent == null || base.IsOffscreenCore();

        /// <summary>
        /// Hiding Toggle makes clients use SelectionItem, so every change goes through
        /// ChangeSelection.
        /// </summary>
        public override object GetPattern(PatternInterface pattern) => pattern switch
        {
            PatternInterface.Toggle => null,
            PatternInterface.SelectionItem => this,
            _ => base.GetPattern(pattern)
        };

        public bool IsSelected => owner.IsChecked == true;
        public IRawElementProviderSimple SelectionContainer
            => ProviderFromPeer(CreatePeerForElement(owner.SelectionOwner));
        /// <summary>
        /// Select passes null and leaves its meaning to the callback. The invalidated event tells
        /// clients the whole selection may have changed.
        /// </summary>
        public void Select() { Change(null); RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated); }
        public void AddToSelection() => Change(true);
        public void RemoveFromSelection() => Change(false);

        private void Change(bool? selected)
        {
            // UI Automation expects ElementNotEnabledException when acting on a disabled element.
            if (!owner.IsEnabled) throw new ElementNotEnabledException();
            owner.ChangeSelection(selected);
        }
    }
}
