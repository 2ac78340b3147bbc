/*
 * Handles files dropped onto the tools cards and runs the tools dropdown menu. DropOnTools reads
 * the hot card index left by the drag handlers and clears it. A single file dropped on one
 * particular unlocked target starts an in-place edit with a small pop animation. Any other drop
 * folds the island and raises ToolsRequested, and if no handler accepts it, a short notice appears
 * through the same `_sent` slot and width fields that sent confirmations use. The popup host is
 * built on first open, the menu content is rebuilt on every open, and closing the popup refreshes
 * the button and may collapse the island.
 */
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MeldeRio.Windows.App.Garden;
using System.Security.Cryptography;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using WInput = System.Windows.Input;

using R = pelbera.byw;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : IDropHost, IReceivedHost
{
    private void DropOnTools(IReadOnlyList<string> files)
    {
        // `_toolsHot` is -1 when no card is hot, so the target is null unless a drag scan picked
        // one.
        var target = _toolsHot >= 0 ? _toolsDrag?.Targets[_toolsHot] : null;
        Log?.Info(R.aof() + (target?.Id ?? R.aaq()) + R.aoG() + files.Count);
        // The card lookup is bounds-checked separately from the target lookup, so a hot index
        // beyond `_toolsCards` yields a null card while the target may still resolve.
        var card = _toolsHot >= 0 && _toolsHot < _toolsCards.Count ? _toolsCards[_toolsHot].Item1 : null;
        // Hot state is cleared before branching, so both the edit path and the fold path leave no
        // card highlighted.
        _toolsTarget = false;
        _toolsHot = -1;
        // The edit path needs a target with that exact id, the target unlocked, no upload running,
        // and exactly one dropped file (the list pattern `[var path]` fails on zero or several
        // files).
        if (target is not null && target.Id == R.aab() && !target.Locked && _uploadProgress is null && files is [var path])
        {
            // The scale is either the card's RenderTransform itself or the first ScaleTransform
            // inside a TransformGroup. With neither, the pop is skipped but the edit still starts.
            var scale = (card?.RenderTransform as ScaleTransform) ?? (card?.RenderTransform as TransformGroup)?.Children.OfType<ScaleTransform>().FirstOrDefault();
            if (card is not null && scale is not null && Motion.Enabled)
            {
                card.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, R.bz());
                // One animation from 0.96 to 1 over 120 ms is applied to both axes, so the card
                // shrinks slightly and springs back uniformly.
                var pop = new System.Windows.Media.Animation.DoubleAnimation(0.96, 1, TimeSpan.FromMilliseconds(120)) { EasingFunction = Motion.EaseOut };
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, pop);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, pop);
            }
            // Fire-and-forget: the continuation runs only on failure and logs the base exception
            // on the UI context captured here. TaskScheduler.FromCurrentSynchronizationContext
            // throws if no synchronization context is present.
            _ = EditDroppedAsync(path).ContinueWith(t => Log?.Error(R.aoy(), t.Exception!.GetBaseException()),
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
            return;
        }
        _sendFile = null;
        _hovering = false;
        _restRequested = true;
        _toolsFolding = true;
        Render();
        CollapseUnlessHeld();
        // A locked target still folds the island but raises no request and shows no notice.
        if (target?.Locked == true) return;
        // A missing handler or a false result shows the notice. A null target passes a null id
        // together with all dropped files.
        if (ToolsRequested?.Invoke(target?.Id, files, target?.Start == true) != true) ShowToolsNotice();
    }

    private void ShowToolsNotice()
    {
        // The notice expires 1.6 seconds from now, and the same instant becomes the wide-layout
        // deadline.
        _sent = (Strings.Tools_OpenedIn, R.aog() + Strings.Tools_Title, DateTimeOffset.UtcNow.AddSeconds(1.6));
        _toolsNoticeUntil = _sentWideUntil = _sent.Value.Until;
        _sentWidth = FoldMs;
        _toolsFolding = true;
        Render();
    }

    private void FillToolsNotice()
    {
        bool word = ToolsNotice;
        ToolsNoticeArt.Visibility = Visible(word);
        // The ears appear only in notch mode while the notice is not shown.
        EarLeft.Visibility = EarRight.Visibility = Visible(_notch && !word);
        SentView.Cursor = word ? WInput.Cursors.Hand : WInput.Cursors.Arrow;
        if (!word) return;
        // The sent confirmation's dot, tick and bang glyphs are hidden so that only the notice art
        // remains.
        SentDot.Visibility = SentTickPath.Visibility = SentBang.Visibility = Visibility.Collapsed;
        System.Windows.Automation.AutomationProperties.SetName(SentView, Strings.Tools_OpenedIn + R.aJ() + Strings.Tools_Title);
    }

    private bool ToolsMenuOpen => ToolsMenuPopup.IsOpen;

    /// <summary>
    /// This is true only while the popup is open and the pointer is over its host grid.
    /// </summary>
    private bool PointerOnToolsMenu => ToolsMenuOpen && _toolsMenuHost?.IsMouseOver == true;

    private void OnToolsMenuClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (ToolsMenuOpen) CloseToolsMenu(); else OpenToolsMenu();
    }

    private void OpenToolsMenu()
    {
        // One-time setup: the handlers below are subscribed only on the first open, so they are
        // not duplicated.
        if (_toolsMenuBox is null)
        {
            _toolsMenuBox = ToolsMenu.Box();
            _toolsMenuBox.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, R.aCZ());
            _toolsMenuHost = new System.Windows.Controls.Grid { Background = Brushes.Transparent, Children = { _toolsMenuBox } };
            _toolsMenuHost.MouseEnter += OnShellMouseEnter;
            _toolsMenuHost.MouseLeave += OnShellMouseLeave;
            ToolsMenuPopup.Child = _toolsMenuHost;
            ToolsMenuPopup.PlacementTarget = ExpandedView;
            // Capture exclusion is reapplied on every open because the popup gets a native window
            // each time it opens.
            ToolsMenuPopup.Opened += (_, _) => OverlayNative.SetCaptureExcluded(ToolsMenuPopup, !_showInCapture);
            ToolsButton.Expanded = () => ToolsMenuOpen;
            ToolsButton.ExpandMenu = OpenToolsMenu;
            ToolsButton.CollapseMenu = CloseToolsMenu;
            // A mouse-down anywhere in the island that is outside both the button and the menu
            // closes the menu.
            PreviewMouseDown += (_, _) => { if (ToolsMenuOpen && !ToolsButton.IsMouseOver && !PointerOnToolsMenu) CloseToolsMenu(); };
        }
        FreeToolUses.RefreshIfStaleAsync();
        // The flag is true when the brush's luminance is above 0.5. It is false if the resource is
        // missing or is not a SolidColorBrush.
        var dark = TryFindResource(R.aCZ()) is System.Windows.Media.SolidColorBrush b
            && WallpaperTone.Luminance(System.Drawing.Color.FromArgb(b.Color.R, b.Color.G, b.Color.B)) > .5;
        // The content is rebuilt each time. Picking an entry closes the menu first, then requests
        // that tool with no files.
        _toolsMenuBox!.Child = ToolsMenu.Build(null, dark, id =>
        {
            CloseToolsMenu();
            ToolsRequested?.Invoke(id, null, false);
        });
        _toolsMenuBox.UpdateLayout();
        var buttonLeft = ToolsButton.TranslatePoint(new(), ExpandedView).X;
        var centreX = buttonLeft + ToolsButton.ActualWidth / 2;
        // The menu is centred under the button for a 520-wide menu and clamped to the view with an
        // 8 margin, then shifted by -20. For example, centreX 300 in an 800-wide view gives
        // 300-260=40, clamped to [8,272] stays 40, and the offset becomes 20.
        ToolsMenuPopup.HorizontalOffset = Math.Clamp(centreX - 260, 8, Math.Max(8, ExpandedView.ActualWidth - 528)) - 20;
        ToolsMenuPopup.VerticalOffset = ToolsButton.TranslatePoint(new(), ExpandedView).Y + ToolsButton.ActualHeight + 8 - 20;
        ToolsMenuPopup.IsOpen = true;
        ToolsButton.StateChanged();
        // The animation origin is the button centre as a fraction of the menu width. With the
        // example above, (300-20-20)/520 = 0.5, which is the middle.
        ToolsMenu.Animate(_toolsMenuBox, Math.Clamp((centreX - ToolsMenuPopup.HorizontalOffset - 20) / 520, 0, 1));
    }

    private void CloseToolsMenu()
    {
        // Setting IsOpen false raises Closed, which runs OnToolsMenuClosed.
        if (ToolsMenuOpen) ToolsMenuPopup.IsOpen = false;
    }

    private void OnToolsMenuClosed(object? sender, EventArgs e)
    {
        ToolsButton.StateChanged();
        // Closing the menu collapses the island only when it is expanded, and CollapseUnlessHeld
        // decides whether it really collapses.
        if (_mode == IslandMode.Expanded) CollapseUnlessHeld();
    }
}
