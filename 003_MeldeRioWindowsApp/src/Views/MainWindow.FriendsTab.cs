/*
 * Builds and runs the Friends tab of the main window, plus the island skin tiles. Most handlers
 * call an async method on `_friends`, then set the visibility, brushes and text of named notice
 * elements, and finally call ShowFriends so the tab shows the new state. Shared flags
 * (`_confirmRemove`, `_redeeming`, `_inviting`, `_rendering`, `_inviteFace`) carry state between
 * handlers and renders. The busy flags are set before ShowFriends runs and cleared in `finally`
 * blocks, so a render always sees whether an operation is still pending. The skin group headings
 * register their text blocks with text functions in `_skinGroupTitles` instead of setting the text
 * directly.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Core.Share;
using Path = System.IO.Path;
using Vector = System.Windows.Vector;
using WinPoint = System.Windows.Point;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow
{
    #region Friends tab

    // The confirm a friend's row turns into before they leave the list: keep them, or remove them.
    private Border RemoveConfirm(string uid, string name)
    {
        // Cancel clears the pending removal before redrawing, so the next ShowFriends has no
        // removal left to show for this row.
        var cancel = new Button { Style = (Style)FindResource(ChromeStyles.Secondary), Height = 30, Content = Strings.Friends_Cancel };
        cancel.Click += (_, _) =>
        {
            _confirmRemove = null;
            ShowFriends();
        };

        var remove = new Button { Style = (Style)FindResource(ChromeStyles.Danger), Height = 30, Margin = new Thickness(8, 0, 0, 0), Content = Strings.Friends_RemoveButton };
        remove.Click += async (_, _) =>
        {
            // Disabled while RemoveAsync is awaited, so a second click cannot start a second
            // removal for the same uid.
            remove.IsEnabled = false;
            try
            {
                // `_confirmRemove` is cleared only when the removal succeeds. On a
                // FriendsException or ShareException the button is re-enabled and the confirm
                // stays, so the user can try again. Other exception types are not caught here.
                await _friends!.RemoveAsync(uid);
                _confirmRemove = null;
            }
            catch (Exception ex) when (ex is FriendsException or ShareException)
            {
                remove.IsEnabled = true;
            }

            // Runs after either outcome, once the await has finished.
            ShowFriends();
        };

        var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        buttons.Children.Add(cancel);
        buttons.Children.Add(remove);
        // Docked right and added before the text, so the DockPanel's last child, the message,
        // fills the remaining width and wraps within it.
        DockPanel.SetDock(buttons, Dock.Right);

        var border = new Border
        {
            Margin = new Thickness(16, 0, 16, 14),
            Padding = new Thickness(14, 10, 14, 10),
            CornerRadius = new CornerRadius(14),
            Background = (Brush)FindResource(ThemeKeys.SurfaceBad)
        };
        var dock = new DockPanel();
        dock.Children.Add(buttons);
        dock.Children.Add(new TextBlock
        {
            Text = Strings.Format(Strings.Friends_RemoveConfirm, name),
            FontSize = 13,
            Foreground = (Brush)FindResource(ThemeKeys.TextPrimary),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        });
        border.Child = dock;
        return border;
    }

    private void BuildStickerPicker()
    {
        // Cleared first so that calling this again does not leave duplicate buttons.
        FriendsStickerPicker.Children.Clear();

        // The quiet paw until one is picked — the real one where owned, the default face otherwise.
        var preview = Plan.HasPet(_state?.PetId ?? PetFaces.DefaultPet) ? _state?.PetId ?? PetFaces.DefaultPet : PetFaces.DefaultPet;
        // The leading null stands for "no sticker". Each face, including null, is stored in the
        // button's Tag for MarkSticker to compare.
        foreach (var face in new string?[] { null }.Concat(PetFaces.StickerFaces))
        {
            var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // The null entry gets text only and no image.
            if (face != null) content.Children.Add(new System.Windows.Controls.Image { Source = PetFaces.Sticker(preview, face), Height = 24, Margin = new Thickness(0, 0, 6, 0) });
            content.Children.Add(new TextBlock { Text = face == null ? Strings.Friends_NoSticker : Strings.Sticker(face), VerticalAlignment = VerticalAlignment.Center });
            var button = new Button { Style = (Style)FindResource(ChromeStyles.Secondary), Height = 36, Padding = new Thickness(10, 0, 12, 0), Margin = new Thickness(0, 0, 8, 8), Content = content, Tag = face };
            button.Click += (_, _) =>
            {
                // Each foreach iteration has its own `face` variable, so every button's lambda
                // keeps its own face.
                _inviteFace = face;
                MarkSticker();
            };
            FriendsStickerPicker.Children.Add(button);
        }

        // Marks the current `_inviteFace` straight after a rebuild, so an earlier pick stays
        // highlighted.
        MarkSticker();
    }

    // Picking a sticker is no state change and no re-render — the restyle the music picker does.
    private void MarkSticker()
    {
        // The cast holds because BuildStickerPicker adds only Buttons to this panel.
        foreach (Button b in FriendsStickerPicker.Children)
        {
            // null == null is true, so the no-sticker button is the one marked when `_inviteFace`
            // is null.
            var on = (string?)b.Tag == _inviteFace;
            b.Background = (Brush)FindResource(on ? ThemeKeys.Primary : ThemeKeys.ButtonBackground);
            b.Foreground = (Brush)FindResource(on ? ThemeKeys.PrimaryForeground : ThemeKeys.TextPrimary);
            // Exposes the selection to UI Automation. Unselected buttons get an empty status.
            AutomationProperties.SetItemStatus(b, on ? Strings.Picker_Selected : string.Empty);
        }
    }

    // Watching follows the tab being on screen — and while it is, the statuses count as seen.
    private void WatchFriends()
    {
        // On only when the window is shown, not minimized, and the Friends page is visible. Any
        // other case passes false.
        var on = IsVisible && WindowState != WindowState.Minimized && PageFriends.Visibility == Visibility.Visible;
        _friends?.SetWatching(Tab.Friends, on);
        // Runs on every call while on, not only when watching starts.
        if (on) _friends?.MarkStatusesSeen();
    }

    // The empty notice's link: the My Account tab, where Sign in is.
    private void OnFriendsToAccount(object sender, RoutedEventArgs e) => NavAccount.IsChecked = true;

    // The error notice's retry.
    private async void OnFriendsRetry(object sender, RoutedEventArgs e)
    {
        // Does nothing while there is no friends service.
        if (_friends != null) await _friends.RetryAsync();
    }

    // Copy, confirm-replace and add mirror the account tab's two flows.
    private void OnFriendsCopyCode(object sender, RoutedEventArgs e)
    {
        // The null-forgiving operator assumes `_friendsState` is set whenever this button can be
        // clicked. A null code, or a failed TrySet, leaves the copied notice hidden.
        var code = _friendsState!.Code;
        if (code != null && ClipboardRetry.TrySet(code)) FriendsCodeCopied.Visibility = Visibility.Visible;
    }

    private void OnFriendsAskRotate(object sender, RoutedEventArgs e)
    {
        // Swaps the idle row for the confirm row. Cancel below swaps them back.
        FriendsRotateConfirm.Visibility = Visibility.Visible;
        FriendsRotateIdle.Visibility = Visibility.Collapsed;
    }

    private void OnFriendsRotateCancel(object sender, RoutedEventArgs e)
    {
        FriendsRotateConfirm.Visibility = Visibility.Collapsed;
        FriendsRotateIdle.Visibility = Visibility.Visible;
    }

    private async void OnFriendsRotate(object sender, RoutedEventArgs e)
    {
        if (_friends == null) return;
        // Disabled during the await so a double click cannot rotate twice.
        FriendsRotateDo.IsEnabled = false;
        try
        {
            await _friends.RotateCodeAsync();
            FriendsRotated.Text = Strings.Friends_Changed;
            // The copied notice is hidden because whatever was copied is now the old code.
            FriendsCodeCopied.Visibility = Visibility.Collapsed;
        }
        catch (Exception ex) when (ex is FriendsException or ShareException)
        {
            // Rate limiting gets its own text. Every other caught failure shows the generic one.
            FriendsRotated.Text = ex is FriendsException f && f.Error == FriendsError.Ratelimited ? Strings.Friends_RateLimited : Strings.Friends_Failed;
        }

        // After either outcome the button comes back, the result line is shown, and the cancel
        // handler returns the row to idle.
        FriendsRotateDo.IsEnabled = true;
        FriendsRotated.Visibility = Visibility.Visible;
        OnFriendsRotateCancel(sender, e);
    }

    // Eight alphanumerics in display form — the code box's input mask.
    private void OnFriendsCodeTyped(object sender, TextChangedEventArgs e)
    {
        var upper = new string(FriendsCodeBox.Text.ToUpperInvariant().Where(char.IsLetterOrDigit).Take(8).ToArray());
        var form = upper.Length > 4 ? upper[..4] + "-" + upper[4..] : upper;
        // Writes back only when the text differs. Setting Text raises TextChanged again, and that
        // second pass produces the same form, so the loop stops. The caret moves to the end of the
        // text.
        if (form != FriendsCodeBox.Text) { FriendsCodeBox.Text = form; FriendsCodeBox.CaretIndex = form.Length; }
        // Redraws on every keystroke, not only when the text was reformatted.
        ShowFriends();
    }

    private void OnFriendsCodeKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Enter follows the same enabled state as the Add button, so it cannot bypass that gating.
        if (e.Key == Key.Enter && FriendsAddButton.IsEnabled) OnFriendsAdd(sender, e);
    }

    // A claim: on success the preset-colors notice, on failure the specific why in its place.
    private async void OnFriendsAdd(object sender, RoutedEventArgs e)
    {
        // `_redeeming` blocks re-entry from Enter or a second click. It is set before ShowFriends
        // so that render sees the busy state.
        if (_friends == null || _redeeming) return;
        _redeeming = true;
        ShowFriends();
        try
        {
            // The code is sent as shown in the box, hyphen included.
            var who = await _friends.RedeemAsync(FriendsCodeBox.Text);
            // A friend without a name is shown with the Unnamed text.
            ShowRedeem(Redeem.Ok, Strings.Format(Strings.Friends_Added, who.Name ?? Strings.Friends_Unnamed));
            // Clearing the box raises OnFriendsCodeTyped, which also redraws.
            FriendsCodeBox.Text = string.Empty;
        }
        catch (FriendsException ex) when (ex.Error == FriendsError.Already) { ShowRedeem(Redeem.Info, Strings.Friends_Already); }
        catch (FriendsException ex) when (ex.Error == FriendsError.Limit)
        {
            // Only the user's own limit uses the Limit kind, which brings the premium link. The
            // other side's limit shows as a plain error.
            if (ex.Who == LimitWho.You) ShowRedeem(Redeem.Limit, Strings.Friends_LimitYou);
            else ShowRedeem(Redeem.Error, Strings.Friends_LimitThem);
        }

        catch (FriendsException ex) when (ex.Error == FriendsError.Mismatch) { ShowRedeem(Redeem.Error, Strings.Friends_Wrong); }
        catch (FriendsException ex) when (ex.Error == FriendsError.Ratelimited) { ShowRedeem(Redeem.Error, Strings.Friends_RateLimited); }
        catch (FriendsException) { ShowRedeem(Redeem.Error, Strings.Friends_Failed); }
        catch (ShareException) { ShowRedeem(Redeem.Error, Strings.Friends_Failed); }
        finally
        {
            // Cleared in `finally` so a failed claim never leaves the form stuck busy.
            _redeeming = false;
            ShowFriends();
        }
    }

    // Which kind of result the notice is — the four use four of the app's own pairings.
    private void ShowRedeem(string kind, string text)
    {
        // The result notice takes the place of the Enter hint.
        FriendsRedeemResult.Visibility = Visibility.Visible;
        FriendsEnterHint.Visibility = Visibility.Collapsed;
        FriendsRedeemText.Text = text;
        (FriendsRedeemResult.Background, FriendsRedeemText.Foreground) = kind switch
        {
            Redeem.Ok => ((Brush)FindResource(ThemeKeys.SurfaceGood), (Brush)FindResource(ThemeKeys.TextSuccess)),
            Redeem.Info => ((Brush)FindResource(ThemeKeys.Primary), (Brush)FindResource(ThemeKeys.TextPrimary)),
            Redeem.Limit => ((Brush)FindResource(ThemeKeys.SurfaceWarn), (Brush)FindResource(ThemeKeys.TextWarn)),
            _ => ((Brush)FindResource(ThemeKeys.SurfaceBad), (Brush)FindResource(ThemeKeys.TextDanger))
        };
        // The premium link appears only with the Limit kind.
        FriendsRedeemPremium.Visibility = Visible(kind == Redeem.Limit);
    }

    // The premium doorway the own-limit notice offers.
    private void OnFriendsPremium(object sender, RoutedEventArgs e) => ShowPremium();

    // The invite: generate the link with the picked sticker, copy it, and show it as the record.
    private async void OnFriendsInvite(object sender, RoutedEventArgs e)
    {
        // Same re-entry guard pattern as OnFriendsAdd, using `_inviting`.
        if (_friends == null || _inviting) return;
        _inviting = true;
        ShowFriends();
        try
        {
            var made = await _friends.InviteAsync(_inviteFace);
            // When copying fails, the notice uses the neutral Primary surface with empty text, but
            // the link is still shown.
            var copied = ClipboardRetry.TrySet(made.Url.AbsoluteUri);
            FriendsInviteResult.Visibility = Visibility.Visible;
            FriendsInviteResult.Background = (Brush)FindResource(copied ? ThemeKeys.SurfaceGood : ThemeKeys.Primary);
            FriendsInviteResultText.Foreground = (Brush)FindResource(copied ? ThemeKeys.TextSuccess : ThemeKeys.TextPrimary);
            FriendsInviteResultText.Text = copied ? Strings.Friends_InviteCopied : string.Empty;
            FriendsInviteLink.Text = made.Url.Host + made.Url.AbsolutePath;
        }
        catch (Exception ex) when (ex is FriendsException or ShareException)
        {
            FriendsInviteResult.Visibility = Visibility.Visible;
            FriendsInviteResult.Background = (Brush)FindResource(ThemeKeys.SurfaceBad);
            FriendsInviteResultText.Foreground = (Brush)FindResource(ThemeKeys.TextDanger);
            FriendsInviteResultText.Text = ex is FriendsException f && f.Error == FriendsError.Ratelimited ? Strings.Friends_RateLimited : Strings.Friends_Failed;
            // On failure the previous link is cleared, so no stale invite stays on screen.
            FriendsInviteLink.Text = string.Empty;
        }
        finally
        {
            _inviting = false;
            ShowFriends();
        }
    }

    // The checkboxes' changes are written at once. Re-rendering ticks them, which fires the
    // handler — a render's changes are guarded off.
    private async void OnFriendsShowInvite(object sender, RoutedEventArgs e)
    {
        // Skipped while a render sets the box. Caught failures are ignored, and an indeterminate
        // check counts as false.
        if (!_rendering && _friends != null)
            try { await _friends.SetShowInviteAsync(FriendsShowInviteCheck.IsChecked ?? false); }
            catch (Exception ex) when (ex is FriendsException or ShareException) { }
    }

    private async void OnFriendsShowActive(object sender, RoutedEventArgs e)
    {
        // Same render guard as OnFriendsShowInvite.
        if (!_rendering && _friends != null) await _friends.SetShowActiveAsync(FriendsShowActiveCheck.IsChecked ?? false);
    }

    // The island's skin tiles, one group per set: a heading, then five tiles across. The first set
    // leads with the no-skin tile, and the free skin sorts first in its group.
    private void BuildIslandSkinTiles()
    {
        // Titles are functions so the text can be read again in the current language. The numbers
        // match IslandSkins' Set values 1 to 3.
        var groups = new (Func<string> Title, int Set)[]
        {
            (() => Strings.IslandSkin_GroupScenery, 1),
            (() => Strings.IslandSkin_GroupCharacters, 2),
            (() => Strings.IslandSkin_GroupAfterDark, 3)
        };
        foreach (var (title, set) in groups)
        {
            var skins = IslandSkins.All.Where(s => s.Set == set).ToList();
            // The count excludes the no-skin tile. Only set 3 gets the NEW badge, and only before
            // AfterDarkNewUntil. Set 1 is flagged first.
            AddSkinGroupTitle(title, skins.Count, set == 3 && DateTime.Today < AfterDarkNewUntil, set == 1);
            // A fixed grid of five columns, filled row by row, left to right.
            var grid = new UniformGrid { Columns = 5 };
            IslandSkinPanel.Children.Add(grid);
            // The no-skin tile leads only the first group and has no skin object.
            if (set == 1) AddSkinTile(grid, IslandSkins.NoneId, () => Strings.IslandSkin_None, () => Strings.IslandSkin_NoneSub, null);
            // OrderBy on a bool puts false first, so the free skin leads. OrderBy is stable, so
            // the rest keep their order from IslandSkins.All.
            foreach (var skin in skins.OrderBy(s => s.Id != IslandSkins.FreeId))
                AddSkinTile(grid, skin.Id, skin.Name, () => skin.Id == IslandSkins.FreeId ? Strings.MusicTheme_Free : Strings.IslandSkin_Premium, skin);
        }
    }

    // A group heading with its count, and a NEW badge while the set is new; the texts are kept so
    // they can be written again in the current language.
    private void AddSkinGroupTitle(Func<string> title, int count, bool isNew, bool first)
    {
        var name = new TextBlock { FontSize = 12, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
        var number = new TextBlock
        {
            Text = count.ToString(CultureInfo.CurrentCulture),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Opacity = 0.75,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Resource references follow theme changes, unlike the one-time FindResource reads.
        name.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextSecondary);
        number.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextSecondary);
        // The first group has no top margin. Later groups get 6 to separate them from the grid
        // above.
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, first ? 0 : 6, 0, 10) };
        row.Children.Add(name);
        row.Children.Add(number);
        if (isNew)
        {
            var badge = new Border { Padding = new Thickness(7, 1, 7, 1), CornerRadius = new CornerRadius(8), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            badge.SetResourceReference(Border.BackgroundProperty, ThemeKeys.Accent);
            var badgeText = new TextBlock { FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = System.Windows.Media.Brushes.White };
            badge.Child = badgeText;
            row.Children.Add(badge);
            // Neither the badge nor the heading gets its Text here. Both are registered in
            // `_skinGroupTitles` with the function that yields their text.
            _skinGroupTitles.Add((badgeText, () => Strings.Features_New));
        }

        _skinGroupTitles.Add((name, title));
        IslandSkinPanel.Children.Add(row);
    }

    private void OnIslandSkinGetPremium(object sender, System.Windows.RoutedEventArgs e)
        => OfferPremium();

    #endregion
}
