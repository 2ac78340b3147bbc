using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow {
    /// <summary>A nod with give in it — the rim swells a little, then settles.</summary>
    private void Gulp() {
        // The swell is a fixed pixel reach turned into a scale factor, capped at 30%. On a
        // 700-wide shell 14/700 gives 0.02, a 2% swell; Max(…, 1) keeps a not-yet-measured zero
        // width from dividing by zero.
        double swell = Math.Min(0.3, 14 / Math.Max(Shell.ActualWidth, 1));
        double vertical = Math.Min(0.3, 9 / Math.Max(Shell.ActualHeight, 1));
        GulpScale.BeginAnimation(ScaleTransform.ScaleXProperty, WobbleAnimation(swell));
        GulpScale.BeginAnimation(ScaleTransform.ScaleYProperty, WobbleAnimation(vertical));
    }

    /// <summary>
    /// The drop answering back — a quicker, smaller beat than the gulp, widening one way while it
    /// narrows the other.
    /// </summary>
    private void Recoil() {
        double swell = Math.Min(0.3, 14 / Math.Max(Shell.ActualWidth, 1));
        double vertical = Math.Min(0.3, 9 / Math.Max(Shell.ActualHeight, 1));
        // The two axes get opposite signs, so the shell widens while it flattens. With swell 0.02,
        // X peaks at 1.01 and Y dips to 0.984 at 70 ms.
        GulpScale.BeginAnimation(ScaleTransform.ScaleXProperty, RecoilAnimation(swell, 0.5));
        GulpScale.BeginAnimation(ScaleTransform.ScaleYProperty, RecoilAnimation(vertical, -0.8));
    }

    /// <summary>
    /// Keyframes run rest, push, opposite undershoot at 45%, a 15% echo, then rest, all within 340
    /// ms. The sign and size of first decide which way the axis goes first.
    /// </summary>
    private static DoubleAnimationUsingKeyFrames RecoilAnimation(double swell, double first) {
        DoubleAnimationUsingKeyFrames animation = new();
        SineEase settle = new() { EasingMode = EasingMode.EaseInOut };
        foreach ((int ms, double value) in new[]
        {
            (0, 1.0), (70, 1 + swell * first), (170, 1 - swell * first * 0.45),
            (260, 1 + swell * first * 0.15), (340, 1.0),
        }) {
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(ms)), settle));
        }
        return animation;
    }

    /// <summary>Rest → swell → undershoot → small second beat → rest.</summary>
    private static DoubleAnimationUsingKeyFrames WobbleAnimation(double swell) {
        DoubleAnimationUsingKeyFrames animation = new();
        SineEase settle = new() { EasingMode = EasingMode.EaseInOut };
        // Each beat shrinks: full swell at 300 ms, a 30% undershoot, a 12% second beat, then
        // exactly 1.0 at 660 ms so the shell ends at its true size.
        foreach ((int ms, double value) in new[]
        {
            (0, 1.0), (300, 1 + swell), (430, 1 - swell * 0.3), (540, 1 + swell * 0.12), (660, 1.0),
        }) {
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(ms)), settle));
        }
        return animation;
    }

    private bool MusicListening => _petMusicEnabled && _music is { IsPlaying: true };

    /// <summary>The pet's mood from the data in hand.</summary>
    private PetMood CurrentPetMood() => PetPolicy.MoodFor(_snapshot, DateTimeOffset.UtcNow, MusicListening);

    /// <summary>The pet takes the artwork's place on the card while it listens to music.</summary>
    private bool PetListensOnCard => _petEnabled && _music != null
        && CurrentPetMood() == PetMood.Listening;

    private void FillPet() {
        // The resting pet always sleeps and shows even when the pet is turned off; only the other
        // pets and the Zs follow _petEnabled.
        RestPet.Mood = PetMood.Sleeping;
        Visibility away = _petAway ? Visibility.Hidden : Visibility.Visible;
        RestPet.Visibility = away;
        SleepZs.Visibility = _petEnabled ? away : Visibility.Hidden;
        CompactPet.Visibility = _petEnabled ? away : Visibility.Collapsed;
        DonePet.Visibility = _petEnabled ? away : Visibility.Collapsed;
        ExpandedPet.Visibility = _petEnabled ? away : Visibility.Collapsed;
        UpdateCardPicture();
        // The card picture is refreshed before this return so a disabled pet still puts the
        // artwork back.
        if (!_petEnabled) return;
        PetMood mood = CurrentPetMood();
        NowEmpty.Visibility = Visible(_snapshot.Sessions.Count == 0 && _music == null);
        CompactPet.Mood = mood;
        DonePet.Mood = PetMood.Happy;
        ExpandedPet.Mood = mood;
        CardPet.Mood = mood;
        PetCaption.Text = mood switch {
            PetMood.Working => Strings.Pet_Working,
            PetMood.NeedsApproval => Strings.Pet_NeedsApproval,
            PetMood.NeedsInput => Strings.Pet_NeedsInput,
            PetMood.Happy => Strings.Pet_Done,
            _ => Strings.Pet_Sleeping,
        };
    }

    /// <summary>The card's picture holds the artwork — or, while the pet listens, the pet wearing it.</summary>
    private void UpdateCardPicture() {
        ImageBrush? frame = ArtBrushFor(_music?.Artwork);
        bool now = PetListensOnCard && !_petAway;
        if (now) CardArt.Background = Brushes.Transparent; else SetArt(CardArt, frame);
        CardArtFallback.Visibility = Visible(!now && frame == null);
        CardPet.Visibility = now ? Visibility.Visible : Visibility.Collapsed;
    }

    private void CelebrateDone() {
        if (!_petEnabled) return;
        // Render() may have just put the Done card back up; the screen must be up before the pet smiles.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => {
            FillPet();
            DonePet.Celebrate();
            ExpandedPet.Celebrate();
            Glow(Color.FromRgb(0x30, 0xD1, 0x58));
        });
    }

    /// <summary>The plane just left the card — run its take-off when it lands, on whichever surface it took.</summary>
    private void CelebrateSend() {
        if (!_petEnabled) return;
        // The flag survives until a visible pet is found, so a send made while the window is still
        // coming up still gets its celebration.
        _celebrateSend = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, TryCelebrateSend);
    }

    private void TryCelebrateSend() {
        if (!_celebrateSend || !_petEnabled) return;
        if (_petAway && _companion is { IsVisible: true } companion) {
            companion.Celebrate();
        }
        else {
            // The first visible pet in this order gets the take-off; if none is visible the flag
            // stays set and a later call retries.
            PetView? pet = new[] { RestPet, CompactPet, DonePet, ExpandedPet }.FirstOrDefault(p => p.IsVisible);
            if (pet == null) return;   // the window is not up yet — the next frame will
            pet.Celebrate();
        }
        // The flag is cleared only after a pet actually celebrated, so the glow never fires
        // without one.
        _celebrateSend = false;
        Glow(Color.FromRgb(0x30, 0xD1, 0x58));
    }

    private void Glow(Color color) {
        TimeSpan span = TimeSpan.FromMilliseconds(1600);
        CubicEase ease = new() { EasingMode = EasingMode.EaseOut };
        // Each property animates from a flash down to the resting shadow over 1.6 s; the end
        // values must match the shadow's resting look or it will jump when the animation releases.
        ShellShadow.BeginAnimation(DropShadowEffect.ColorProperty,
            new ColorAnimation(color, Color.FromRgb(0x0B, 0x1C, 0x31), span) { EasingFunction = ease });
        ShellShadow.BeginAnimation(DropShadowEffect.OpacityProperty,
            new DoubleAnimation(0.95, 0.25, span) { EasingFunction = ease });
        ShellShadow.BeginAnimation(DropShadowEffect.BlurRadiusProperty,
            new DoubleAnimation(48, 36, span) { EasingFunction = ease });
    }

    /// <summary>Which surface is on stage today — the chips are the source, this is the machinery.</summary>
    private IslandTab EffectiveTab() {
        // A pending ask always forces Now, overriding both the chosen tab and the fallback below.
        if (_snapshot.Pending.Count > 0) return IslandTab.Now;   // an ask outranks whatever tab is open
        IslandTab chosen = _tab switch {
            IslandTab.Clipboard when !ClipboardActive => IslandTab.Now,
            IslandTab.Notes when !NotesActive => IslandTab.Now,
            IslandTab.Bookmarks when !BookmarksActive => IslandTab.Now,
            IslandTab.Friends when !FriendsAvailable => IslandTab.Now,
            IslandTab.Garden when !GardenAvailable => IslandTab.Now,
            IslandTab.Incense when !IncenseAvailable => IslandTab.Now,
            _ => _tab,
        };
        // Friends and Incense are never fallbacks, so with nothing on Now they are reached only by
        // choosing them; Now is the last resort even when empty.
        if (chosen != IslandTab.Now || NowHasContent) return chosen;
        // Nothing to show on Now — fall to the first tab that has something.
        if (ClipboardActive) return IslandTab.Clipboard;
        if (NotesActive) return IslandTab.Notes;
        if (BookmarksActive) return IslandTab.Bookmarks;
        if (GardenAvailable) return IslandTab.Garden;
        return IslandTab.Now;
    }

    internal bool NowHasContent => _snapshot.Sessions.Count > 0 || _music != null || LiveStatuses.Count > 0;

    private void SyncClipboardTabs() {
        bool hasClipboard = ClipboardActive;
        IslandTab tab = EffectiveTab();
        TabChips.Visibility = Visible(hasClipboard || NotesActive || BookmarksActive
            || FriendsAvailable || GardenAvailable || IncenseAvailable);   // one-tab dashboard wears no chips
        // Now keeps its chip while it has content even when another tab is on stage, and also
        // whenever it is the effective tab.
        NowTab.Visibility = Visible(tab == IslandTab.Now || NowHasContent);
        ClipboardTab.Visibility = Visible(hasClipboard);
        NotesTab.Visibility = Visible(NotesActive);
        BookmarksTab.Visibility = Visible(BookmarksActive);
        FriendsTab.Visibility = Visible(FriendsAvailable);
        GardenTab.Visibility = Visible(GardenAvailable);
        IncenseTab.Visibility = Visible(IncenseAvailable);
        bool gardenThirsty = GardenAvailable && GardenThirsty();
        GardenTabDrop.Visibility = Visible(gardenThirsty);
        AutomationProperties.SetHelpText(GardenTab, gardenThirsty ? Strings.Garden_Behind : string.Empty);
        ScreenshotButton.Visibility = Visible(_screenshotButton);
        RecordButton.Visibility = Visible(_recordButton);
        ReceiveButton.Visibility = Visible(_share != null);
        PhoneButton.Visibility = Visible(_share != null && OpenInbox != null);
        QuickSeparator.Visibility = Visibility.Visible;
        PlayerColumn.Width = new GridLength(_music == null ? 0 : 262);   // the player is gone — its column goes with it
        UIElement[] panels = { NowPanel, ClipboardPanel, NotesPanel, BookmarksPanel, FriendsPanel, GardenPanel, IncensePanel };
        // The panel shown before this pass is taken before visibilities change, so the rise-in
        // below plays only on a real switch.
        UIElement? previous = panels.FirstOrDefault(p => p.Visibility == Visibility.Visible);
        NowPanel.Visibility = Visible(tab == IslandTab.Now);
        ClipboardPanel.Visibility = Visible(tab == IslandTab.Clipboard);
        NotesPanel.Visibility = Visible(tab == IslandTab.Notes);
        BookmarksPanel.Visibility = Visible(tab == IslandTab.Bookmarks);
        FriendsPanel.Visibility = Visible(tab == IslandTab.Friends);
        GardenPanel.Visibility = Visible(tab == IslandTab.Garden);
        IncensePanel.Visibility = Visible(tab == IslandTab.Incense);

        // Setting IsChecked raises OnTabChecked; the flag stops that handler from rewriting _tab
        // and calling Render in the middle of this sync.
        _syncingTab = true;
        try {
            NowTab.IsChecked = tab == IslandTab.Now;
            ClipboardTab.IsChecked = tab == IslandTab.Clipboard;
            NotesTab.IsChecked = tab == IslandTab.Notes;
            BookmarksTab.IsChecked = tab == IslandTab.Bookmarks;
            FriendsTab.IsChecked = tab == IslandTab.Friends;
            GardenTab.IsChecked = tab == IslandTab.Garden;
            IncenseTab.IsChecked = tab == IslandTab.Incense;
        }
        finally {
            _syncingTab = false;
        }

        // Rebuilds are held off while dragging so the list under the pointer is not replaced; the
        // dirty flag keeps the rebuild for later.
        if (hasClipboard && _historyDirty && !_dragging) RebuildClipboardList();
        if (NotesActive && _notesDirty) RebuildNotesList();
        // The views come up exactly when their surfaces are on screen.
        bool expanded = DecideNow() == IslandMode.Expanded;
        SyncBookmarks(tab == IslandTab.Bookmarks && expanded);
        FillNowFriends();   // the chip is host data — it shows in collapsed and expanded alike
        if (tab == IslandTab.Friends && expanded) FillFriendsTab();
        else FriendsWatched?.Invoke(false);
        SyncGarden(tab == IslandTab.Garden && expanded);
        SyncIncense(tab == IslandTab.Incense && expanded);
        // Folder pickers reset whenever their tab is not both on stage and expanded, so reopening
        // starts from a closed picker.
        if (!expanded || tab != IslandTab.Clipboard) ClipFolders.Reset();
        if (!expanded || tab != IslandTab.Notes) NoteFolders.Reset();
        if (!expanded) SetBookmarkFocus(false);   // closed while a bookmark held focus
        // Exactly one panel is visible after the assignments above, so First cannot throw.
        UIElement shown = panels.First(p => p.Visibility == Visibility.Visible);
        if (previous != null && !ReferenceEquals(shown, previous)) RiseIn(shown, 8, 400);
    }

    /// <summary>
    /// The hand-off between two things on one card — opacity and a little height under an ease-out:
    /// motion that is finishing, not a carousel.
    /// </summary>
    private static void RiseIn(UIElement element, double fromY, double milliseconds, double delay = 0) {
        TranslateTransform transform = new(0, fromY);
        element.RenderTransform = transform;
        element.BeginAnimation(UIElement.OpacityProperty, Motion.FromTo(0, 1, milliseconds, Motion.EaseOut, delay));
        transform.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(fromY, 0, milliseconds, Motion.EaseOut, delay));
    }

    /// <summary>
    /// Each row comes in a beat later than the one above it, so a rebuild reads as rows arriving rather than a
    /// list repainting itself. The cap keeps a long list from spending seconds arriving: past it the rows fall
    /// together.
    /// </summary>
    private void StaggerIn(ItemsControl list, double step = 45) => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => {
        // The delay grows 45 ms a row and caps at 400 ms: row 3 waits 135 ms, and row 9 onward all
        // wait 400 ms together. Rows without a realized container are skipped.
        for (int i = 0; i < list.Items.Count; i++) {
            if (list.ItemContainerGenerator.ContainerFromIndex(i) is UIElement element)
                RiseIn(element, 8, 400, Math.Min(i * step, 400));
        }
    });

    private void OnTabChecked(object sender, RoutedEventArgs e) {
        // Unchecking also raises events; only the newly checked button is acted on, and syncing
        // passes are ignored.
        if (_syncingTab || sender is not RadioButton { IsChecked: true } tab) return;
        _tab = ReferenceEquals(tab, ClipboardTab) ? IslandTab.Clipboard
             : ReferenceEquals(tab, NotesTab) ? IslandTab.Notes
             : ReferenceEquals(tab, BookmarksTab) ? IslandTab.Bookmarks
             : ReferenceEquals(tab, FriendsTab) ? IslandTab.Friends
             : ReferenceEquals(tab, GardenTab) ? IslandTab.Garden
             : ReferenceEquals(tab, IncenseTab) ? IslandTab.Incense
             : IslandTab.Now;
        Render();
    }

    private void OnHistoryChanged() {
        _historyDirty = true;
        // When not expanded the history only goes dirty; the rebuild happens at the next sync that
        // shows the list.
        if (_mode == IslandMode.Expanded && !_dragging) Render();
    }

    /// <summary>Rows changed in place — rebuild the clipboard list if it is showing.</summary>
    private void RefreshClipRows() {
        _historyDirty = true;
        if (ClipboardPanel.Visibility == Visibility.Visible && !_dragging) RebuildClipboardList();
    }

    /// <summary>The link indicator of a visible clipboard row, resolved after the list's templates realize it.</summary>
    private Button? LinkButtonOf(long entryId) {
        if (ClipList.ItemsSource is not IEnumerable<ClipRow> rows)
            return null;
        ClipRow? row = rows.FirstOrDefault(r => r.Entry.Id == entryId);
        if (row == null)
            return null;
        // Layout is forced here so the row's container exists now rather than after the next
        // layout pass.
        ClipList.UpdateLayout();   // realize the row's template NOW; a poll tick must not wait for layout to find out
        if (ClipList.ItemContainerGenerator.ContainerFromItem(row) is not ContentPresenter container)
            return null;
        return container.ContentTemplate?.FindName("LinkRowButton", container) as Button;
    }

    /// <summary>Repopulate from the history as it stands.</summary>
    private void RebuildClipboardList() {
        ClipboardHistory? history = _history;
        if (history == null) return;
        _historyDirty = false;
        // One timestamp serves every row's relative time and the clock check, so all rows agree on
        // "now".
        DateTimeOffset builtAt = DateTimeOffset.UtcNow;
        _listBuiltAt = builtAt;
        IReadOnlyList<ClipboardFolder> folders = history.Folders;
        string? created = TakeNewFolder(IslandTab.Clipboard, folders);
        if (created != null) _selectedFolderId = created;
        // A folder deleted elsewhere (wall, settings) must not strand the island on an empty ghost list.
        if (_selectedFolderId != null && folders.All(f => f.Id != _selectedFolderId))
            _selectedFolderId = null;
        Dictionary<string, string> folderNames = folders.ToDictionary(f => f.Id, f => f.Name);
        bool inFolder = _selectedFolderId != null;
        var rows = history.ItemsIn(_selectedFolderId)
            .Select(entry => ToClipRow(entry, builtAt, inFolder ? null : folderNames.GetValueOrDefault(entry.FolderId ?? string.Empty), _share != null)
                with { Progress = _linking.GetValueOrDefault(entry.Id) })
            .ToList();
        // Only a folder switch staggers rows in; a refresh of the same folder swaps rows without
        // animation.
        bool refill = _listFolderId != _selectedFolderId;   // a different folder is a different deck, not a tweak of this one
        _listFolderId = _selectedFolderId;
        ClipList.ItemsSource = rows;
        ClipFolders.Show(new FolderView(Strings.Clip_AllItems, AllGlyph, history.Count.ToString(CultureInfo.CurrentCulture),
            SharedFolders(folders, history.CountIn), _selectedFolderId, _selectedFolderId == null));
        if (refill) StaggerIn(ClipList);   // a new folder's rows arrive; a refresh of the same one does not
        ClipEmpty.Visibility = Visible(rows.Count == 0);
        ClipEmpty.Text = inFolder ? Strings.Clip_FolderEmpty : Strings.Clip_Empty;
        // All Items is the whole history, so it is the only place the bulk clear belongs. Pins are what it keeps.
        ClipClearButton.Visibility = Visible(!inFolder);
        // Clear is enabled only when some unpinned entry outside any folder exists, matching what
        // the bulk clear removes.
        ClipClearButton.IsEnabled = history.Items.Any(e => !e.Pinned && e.FolderId == null);
        bool paused = _monitor?.Paused ?? false;
        ClipPauseButton.Content = Icons.Get(paused ? Icons.Play : Icons.Pause);
        ClipPauseButton.ToolTip = paused ? Strings.Clip_Resume : Strings.Clip_Pause;
        AutomationProperties.SetName(ClipPauseButton, paused ? Strings.Clip_Resume : Strings.Clip_Pause);   // the ToolTip is not in the accessibility tree
        ClipHint.Text = paused ? Strings.Clip_PausedNote : Strings.Clip_Hint;   // the one place saying watching has stopped
        ClipHint.SetResourceReference(TextBlock.ForegroundProperty, paused ? "Warning" : "Dim");
    }

    /// <summary>The relative times shown in the clipboard list go stale on their own — recount them every little while.</summary>
    private void RefreshClipboardClock() {
        // The list is rebuilt only when visible, not dragging, and older than ListClockInterval.
        if (ClipboardPanel.Visibility == Visibility.Visible && !_dragging && DateTimeOffset.UtcNow - _listBuiltAt > ListClockInterval) {
            _historyDirty = true;
            RebuildClipboardList();
        }
    }

    /// <summary>
    /// What a click shares FROM for this entry — image bytes (decoded even when the clipboard tagged it text)
    /// or the single local file it came from (which carries the real name, so an imported file reaches the
    /// other side intact). Text and multi-files return null.
    /// </summary>
    internal static (byte[]? Bytes, string? File)? ShareTarget(ClipboardEntry entry) {
        // An image entry shares its PNG or nothing; text and file payloads on it are not
        // considered.
        if (entry.Kind == ClipboardKind.Image) {
            byte[]? png = entry.PngBytes;                              // file-only images decode here too
            return png == null ? null : (png, null);
        }
        // Any non-blank text rules out sharing, even when images or files are attached.
        if (!string.IsNullOrWhiteSpace(entry.Text)) return null;
        IReadOnlyList<ClipImage> images = entry.Images ?? Array.Empty<ClipImage>();
        IReadOnlyList<string> files = entry.Files ?? Array.Empty<string>();
        // One image and no other payload: the bare-bytes handoff. One file and no image: its path. Any other shape has none.
        return images.Count == 1 && files.Count == 0 ? (images[0].Png, null)
            : files.Count == 1 && images.Count == 0 ? (null, files[0])
            : null;
    }

    /// <summary>The one-run summary of a copy bundle — its text when it has any, otherwise what is there.</summary>
    private static string BundlePreview(ClipboardEntry entry) {
        if (!string.IsNullOrWhiteSpace(entry.Text)) return CollapseWhitespace(entry.Text);
        if (entry.Images is { Count: > 0 } images)
            return images.Count == 1 ? Strings.Format(Strings.Clip_Image, images[0].PixelWidth, images[0].PixelHeight)
                                     : Strings.Format(Strings.Clip_Images, images.Count);
        return FilesPreview(entry.Files);
    }

    internal static string CollapseWhitespace(string text) {
        string cut = text.Length > 400 ? text[..400] : text;   // bound the pass on very large copies
        return string.Join(' ', cut.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    private static string FilesPreview(IReadOnlyList<string>? files) {
        if (files is not { Count: > 0 }) return string.Empty;
        // Trailing separators are trimmed so a folder path yields its own name rather than an
        // empty string.
        string first = Path.GetFileName(files[0].TrimEnd('\\', '/'));
        return files.Count == 1 ? first : $"{first} +{files.Count - 1}";
    }
}
