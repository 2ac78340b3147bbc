using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>The zones the popup splits a dragged file into.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>
    /// HEIF has no decoder in the box: the card names the file while nothing else
    /// holds the popup.
    /// </summary>
    private bool HeifShowing => _heifFile is not null && !_uploadHover && _uploadProgress is null && !LanPicking && !FriendPicking;

    /// <summary>
    /// The sent card counts as an error only while its end time is the one set by the error path.
    /// </summary>
    private bool SentError => _sent is { } flight && flight.Until == _sentErrorUntil;

    /// <summary>Editing follows the hover, like the other zones, and steps back while the tools zone has it.</summary>
    private bool EditZoneShown => _uploadHover && _dragEdit && !_draggingText && !ToolsZoneShown;

    /// <summary>
    /// The cloud and bookmark zones show unless a drag is hovering that does not offer them; the
    /// others show only while hovering.
    /// </summary>
    private int DropZoneCount
        => (_uploadHover && !_dragCloud ? 0 : 1) +
           (_uploadHover && _dragLan && LanAvailable ? 1 : 0) +
           (_uploadHover && _dragFriend ? 1 : 0) +
           (PersonalZoneShown ? 1 : 0) +
           (ToolsZoneShown ? 1 : 0) +
           (_bookmarks is not null && !(_uploadHover && !_dragBookmark) ? 1 : 0) +
           (EditZoneShown ? 1 : 0);

    /// <summary>Five zones take a wider window, six and more the widest.</summary>
    private double DropWidth => DropZoneCount < 5 ? Dims[IslandView.Drop].Width : DropZoneCount < 6 ? FiveZonesWidth : 760;

    /// <summary>
    /// Exactly one picture: the picture editor reads one file. A file the decoders
    /// cannot open is offered anyway, so that failure reads as what it is instead of
    /// the file not being a picture.
    /// </summary>
    private bool CanEdit(IReadOnlyList<string>? paths)
        => PictureEditor is not null && paths is { Count: 1 } one
           && ImagePreparer.LooksLikeImage(one[0]) && File.Exists(one[0]);

    private void FillEditZone()
    {
        var shown = EditZoneShown;
        EditZone.Visibility = Visible(shown);
        // A zero-width column lets the hidden zone take no room in the star-sized grid.
        EditColumn.Width = shown ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        DropView.Width = DropWidth;
        ScrollZones(DropZoneCount);
        EditTitle.Text = Strings.Drop_Edit;
        EditHint.Text = Strings.Drop_EditHint;
        if (shown && _dragEditName is { } name)
            AutomationProperties.SetName(EditZone, Strings.Format(Strings.Drop_EditName, name));
        Highlight(EditZone, EditFill, EditFrame, EditIcon, shown && _editTarget);
        // Text drags tighten at four zones, file drags at five.
        FitZones(DropZoneCount >= 5 || (_draggingText && DropZoneCount >= 4));
    }

    /// <summary>Wraps while the zones fit, slides once they cannot.</summary>
    private void ScrollZones(int count)
    {
        // Up to six zones wrap; from seven the row gets a fixed width and slides. For example,
        // seven zones give 7 × ScrolledZoneWidth + 6 × ZoneGap.
        var scrolled = count > 6;
        ZonesScroll.HorizontalScrollBarVisibility = scrolled ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Disabled;
        Zones.Width = scrolled ? count * ScrolledZoneWidth + (count - 1) * ZoneGap : double.NaN;
        // While hovering, the scroll position is kept so the zone under the pointer does not jump
        // away.
        if (scrolled && _uploadHover) return;
        ZonesScroll.ScrollToHorizontalOffset(0);
    }

    private void OnZonesScrolled(object sender, ScrollChangedEventArgs e)
    {
        var viewer = (ScrollViewer)sender;
        var width = viewer.ActualWidth;
        var before = viewer.HorizontalOffset > .5;
        var beyond = viewer.HorizontalOffset < viewer.ScrollableWidth - .5;
        // With no width or nothing hidden on either side, the mask is removed.
        if (width <= 0 || (!before && !beyond))
        {
            viewer.OpacityMask = null;
            return;
        }
        // The fade covers 40 px on each side, capped at 30% of the width; at 200 px wide it is
        // 0.2.
        var fade = Math.Min(.3, 40 / width);
        var mask = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0),
            GradientStops =
            [
                new GradientStop(before ? Colors.Transparent : Colors.Black, 0),
                new GradientStop(Colors.Black, fade),
                new GradientStop(Colors.Black, 1 - fade),
                new GradientStop(beyond ? Colors.Transparent : Colors.Black, 1),
            ],
        };
        // The brush is frozen because it is never changed after it is built.
        mask.Freeze();
        viewer.OpacityMask = mask;
    }

    /// <summary>Tighter type once five zones share the row.</summary>
    private void FitZones(bool five)
    {
        CloudUpgradeText.Text = LanUpgradeText.Text = BookmarkUpgrade.Text
            = five ? Strings.Drop_UpgradeShort : Strings.Bm_Upgrade;
        // The upgrade labels are always refreshed; the title and hint layout is redone only when
        // the mode flips.
        if (_fitFive == five) return;
        _fitFive = five;
        foreach (var text in new[] { UploadTitle, LanTitle, FriendTitle, PersonalTitle, ToolsTitle, BookmarkTitle, BookmarkFullTitle, EditTitle })
        {
            text.TextWrapping = five ? TextWrapping.Wrap : TextWrapping.NoWrap;
            text.TextAlignment = TextAlignment.Center;
            text.MaxHeight = five ? 36.45 : double.PositiveInfinity;
            text.Margin = new Thickness(0, five || text == BookmarkFullTitle ? 6 : 8, 0, 0);
        }
        foreach (var text in new[] { UploadHint, LanHint, FriendHint, PersonalHint, ToolsHint, BookmarkHint, BookmarkFullHint, EditHint })
        {
            text.MaxHeight = five ? 32.4 : double.PositiveInfinity;
            text.TextTrimming = TextTrimming.CharacterEllipsis;
        }
    }

    /// <summary>
    /// Opens a dropped picture in the editor: a file that will not decode stops here
    /// instead of painting a broken editor. The pen pops first, and the read goes
    /// to a thread, so the 120 ms pop plays while the decode runs.
    /// </summary>
    private async Task EditDroppedAsync(string path)
    {
        // The hover is held during the decode so the zones stay on screen while the pen pops.
        _uploadHover = true;

        if (EditZone.IsVisible) PopPen();
        var resolving = Task.Run(() => ImagePreparer.Open(path));
        // The shorter of the two waits never cuts the pop short; without Motion only the decode is
        // awaited.
        await Task.WhenAll(resolving, Task.Delay(Motion.Enabled ? 120 : 0));
        // The drag state is cleared before the result is used, so neither the failure path nor the
        // editor path leaves it set.
        _uploadHover = _editTarget = _dragEdit = false;
        _sendFile = null;
        var (decoded, heif) = resolving.Result;
        var name = Path.GetFileName(path);
        if (decoded is null)
        {
            Log?.Info("edit: not decodable, heif=" + heif);
            if (heif) ShowHeif(name);
            else ShowEditUnreadable(name);
            return;
        }
        Render();
        CollapseUnlessHeld();
        // The editor's result is ignored here.
        PictureEditor?.Invoke(decoded, _ => { });
    }

    /// <summary>A playful tick of the pen: it grows, wiggles and settles.</summary>
    private void PopPen()
    {
        // Without Motion the pen stays still.
        if (!Motion.Enabled) return;
        // The XAML is expected to hold a ScaleTransform at index 0 and a RotateTransform at index
        // 1; any other order makes these casts fail.
        var group = (TransformGroup)EditPop.RenderTransform;
        var scale = (ScaleTransform)group.Children[0];
        var rotation = (RotateTransform)group.Children[1];
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, PopScale(1.2, 1));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, PopScale(1.2, 1));
        rotation.BeginAnimation(RotateTransform.AngleProperty, PopScale(-8, 0));
    }

    /// <summary>
    /// "Can't open" as an error, the file's name below, held for three seconds.
    /// </summary>
    private void ShowEditUnreadable(string name)
    {
        _sent = (Strings.Edit_CantOpen, name, DateTimeOffset.UtcNow + TimeSpan.FromSeconds(3));
        _sentWarnUntil = null;
        // SentError compares against this end time, which marks this card as an error and not a
        // success.
        _sentErrorUntil = _sent.Value.Until;
        AutomationProperties.SetName(SentView, Strings.Format(Strings.Edit_CantOpenSpoken, name));
        Render();
    }

    /// <summary>A HEIF picture needs the store's extension; the card names the file and offers it.</summary>
    private void ShowHeif(string name)
    {
        _heifFile = name;
        HeifTitle.Text = Strings.Edit_NeedsHeif;
        HeifDetail.Text = Strings.Format(Strings.Edit_HeifDetail, name);
        HeifStoreText.Text = Strings.Edit_GetHeif;
        HeifStore.IsEnabled = true;
        AutomationProperties.SetName(HeifClose, Strings.Edit_Dismiss);
        AutomationProperties.SetName(EditHeifView, Strings.Format(Strings.Edit_HeifSpoken, name));
        // The timer is built once; later cards only restart it.
        if (_heifTimer is null)
        {
            _heifTimer = new DispatcherTimer();
            _heifTimer.Tick += (_, _) => CloseHeif();
        }
        HoldHeif(TimeSpan.FromSeconds(8));
        Render();
        Pop(HeifIcon, 0);
    }

    /// <summary>Restarts the close timer with the given hold.</summary>
    private void HoldHeif(TimeSpan time)
    {
        // The null-forgiving operator relies on ShowHeif having created the timer first.
        _heifTimer!.Stop();
        _heifTimer.Interval = time;
        _heifTimer.Start();
    }

    /// <summary>Moving off the card counts as leaving it; being on it holds the close still.</summary>
    private void OnHeifHover(object sender, MouseEventArgs e)
    {
        // Once the store is opening, hovering no longer holds the card, so its short close goes
        // ahead.
        if (_heifFile is null || !HeifStore.IsEnabled) return;
        if (EditHeifView.IsMouseOver) _heifTimer?.Stop();
        else HoldHeif(TimeSpan.FromSeconds(8));
    }

    private void OnHeifClose(object sender, RoutedEventArgs e) => CloseHeif();

    private void OnHeifStore(object sender, RoutedEventArgs e)
    {
        PhotoFile.OpenHeifStore();
        HeifStoreText.Text = Strings.Edit_OpeningStore;
        HeifStore.IsEnabled = false;
        // The card stays only briefly after the store is launched.
        HoldHeif(TimeSpan.FromSeconds(1.2));
    }

    private void CloseHeif()
    {
        _heifTimer?.Stop();
        // The timer fires even after a manual close, so a second close is skipped.
        if (_heifFile is null) return;
        _heifFile = null;
        Render();
        CollapseUnlessHeld();
    }
}
