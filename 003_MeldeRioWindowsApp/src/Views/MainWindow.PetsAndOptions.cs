/*
 * Builds the pet-skin cards and connects the settings controls for island, pets, clipboard,
 * screenshot, recording, theme and clipboard folders to `_commands`. Most handlers return early
 * while `_rendering` is set, so values written into controls from state are not sent back as user
 * commands. `BuildPetChoices` records each card's art, grey overlay and crown in `_petPremium` by
 * skin id, and `ShowPetLocks` later reads that map to mark locked skins. `ShowRecordingAudio`
 * keeps the last state in `_recordingState` so device labels are recomputed only when saved
 * devices change. Folder handlers reread `_state` after each command to decide what the text box
 * shows.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow
{
    /// <summary>
    /// Creates one radio card per entry in `PetFaces.Skins`, all in group "PetSkin" so only one can
    /// be checked. It must run before `ShowPetLocks`, which indexes `_petPremium` by each card's
    /// Tag and would throw for a card with no entry.
    /// </summary>
    private void BuildPetChoices()
    {
        foreach (var skin in PetFaces.Skins)
        {
            var preview = PetFaces.Preview(skin);
            var bounce = new TranslateTransform();
            var grow = new ScaleTransform();
            var color = new Image { Source = preview, Height = 64, Stretch = Stretch.Uniform };
            // Gray8 carries no alpha, so the coloured preview is used as an opacity mask to keep
            // transparent areas transparent. Drawn over the colour image at 0.35 opacity, it
            // washes the art toward grey; `ShowPetLocks` sets its visibility.
            var greyBody = new Image
            {
                Source = Greyscale(preview),
                Height = 64,
                Stretch = Stretch.Uniform,
                OpacityMask = new ImageBrush(preview) { Stretch = Stretch.Uniform },
                Opacity = 0.35,
            };
            // The origin (0.5, 1) is the bottom centre, so the scale grows upward from the base.
            // `grow` comes before `bounce` in the group, so the -8 lift is applied after scaling
            // and stays 8 pixels.
            var art = new Grid
            {
                Children = { color, greyBody },
                RenderTransformOrigin = new Point(0.5, 1),
                RenderTransform = new TransformGroup
                {
                    Children = { grow, bounce },
                },
            };
            // The negative top margin raises the badge 6 pixels above the card's top edge, at the
            // right corner.
            var crown = new PremiumBadge
            {
                Width = 22, Height = 21,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, -6, 0, 0),
            };
            var content = new Grid
            {
                Children =
                {
                    new StackPanel
                    {
                        Children =
                        {
                            art,
                            new TextBlock
                            {
                                Text = skin.Name, FontSize = 13,
                                Margin = new Thickness(0, 8, 0, 0),
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            },
                        },
                    },
                    crown,
                },
            };
            // Tag holds the skin id, which `ShowPetLocks` and `OnPetSkinChanged` read back to find
            // the skin.
            var card = new RadioButton
            {
                GroupName = "PetSkin",
                Style = (Style)FindResource("PetSkinCardStyle"),
                Tag = skin.Id,
                Content = content,
            };
            AutomationProperties.SetName(card, skin.Name);
            // `OnPetSkinChanged` ignores checks made while `_rendering` is set, but the hop lambda
            // below has no such guard, so a programmatic check also hops.
            card.Checked += OnPetSkinChanged;
            // 选中时跳一下
            card.Checked += (_, _) => Hop(grow, bounce);
            PetSkinPanel.Children.Add(card);
            // The indexer overwrites, so a repeated skin id keeps only the last card's parts.
            _petPremium[skin.Id] = (art, greyBody, crown);
        }
    }

    /// <summary>
    /// Does nothing when `Motion.Enabled` is false. `BeginAnimation` replaces any animation already
    /// running on each property, so quick repeated checks restart the hop instead of stacking.
    /// </summary>
    private static void Hop(ScaleTransform grow, TranslateTransform bounce)
    {
        if (!Motion.Enabled) return;
        bounce.BeginAnimation(TranslateTransform.YProperty, HopAnimation(0, -8));
        grow.BeginAnimation(ScaleTransform.ScaleXProperty, HopAnimation(1, 1.05));
        grow.BeginAnimation(ScaleTransform.ScaleYProperty, HopAnimation(1, 1.05));
    }

    /// <summary>预览图的灰度版。</summary>
    private static ImageSource? Greyscale(ImageSource? source)
    {
        // Sources that are not bitmaps yield null, which leaves the grey overlay image empty.
        if (source is not BitmapSource bitmap) return null;
        var converted = new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 0);
        // Freezing makes the converted bitmap immutable, so WPF can share it without tracking
        // changes.
        converted.Freeze();
        return converted;
    }

    /// <summary>
    /// For each card it checks `Plan.HasPet`; a locked card gets art at 0.6 opacity, a visible grey
    /// overlay and crown, and a tooltip. Locked names build the hint. With none it shows the
    /// all-unlocked text; with one, that name; with A, B, C it shows "A" + separator + "B" +
    /// `Pets_And` + "C".
    /// </summary>
    private void ShowPetLocks()
    {
        var locked = new List<string>();
        foreach (var card in PetSkinPanel.Children.OfType<RadioButton>())
        {
            var id = (string)card.Tag;
            var isLocked = !Plan.HasPet(id);
            // Throws `KeyNotFoundException` if a card's id was not recorded by `BuildPetChoices`.
            var (art, greyBody, crown) = _petPremium[id];
            art.Opacity = isLocked ? 0.6 : 1;
            greyBody.Visibility = crown.Visibility = Visible(isLocked);
            card.ToolTip = isLocked ? Strings.Pet_PremiumLock : null;
            // `First` throws if the id is not in `PetFaces.Skins`; the cards are built from that
            // same list, so the id is found.
            if (isLocked) locked.Add(PetFaces.Skins.First(s => s.Id == id).Name);
        }
        PetLockHint.Text = locked.Count == 0
            ? Strings.Pets_AllUnlocked
            : Strings.Format(Strings.Pets_PremiumHint, locked.Count == 1
                ? locked[0]
                : string.Join(Strings.ListSeparator, locked.Slice(0, locked.Count - 1)) + Strings.Pets_And + locked[^1]);
    }

    /// <summary>
    /// A locked skin is still applied so it can be previewed; `OfferPremium` runs first to point
    /// the user to membership.
    /// </summary>
    private void OnPetSkinChanged(object sender, RoutedEventArgs e)
    {
        if (_rendering) return;
        if (sender is RadioButton { Tag: string id })
        {
            // 点击仍可预览；未解锁会引导开通会员。
            if (!Plan.HasPet(id)) OfferPremium();
            _commands.SetPetSkin(id);
        }
    }

    /// <summary>
    /// If the account tab is shown, it is checked through `Dispatcher.BeginInvoke`, so the switch
    /// runs after the current Checked event finishes. Otherwise the premium link opens, with
    /// `About_OpenFailed` as the failure message.
    /// </summary>
    private void OfferPremium()
    {
        if (NavAccount.Visibility == Visibility.Visible)
        {
            Dispatcher.BeginInvoke(() => NavAccount.IsChecked = true);
        }
        else OpenLink(AppInfo.PremiumUrl, Strings.About_OpenFailed);
    }

    private void OnIslandTopBarChanged(object sender, RoutedEventArgs e)
    {
        if (_rendering) return;
        // The field keeps the checkbox value, and the island rows are then re-locked using the
        // current notch-shape choice.
        _islandTopBar = IslandTopBarCheck.IsChecked == true;
        _commands.SetIslandTopBar(_islandTopBar);
        LockIslandRows(IslandShapeNotch.IsChecked == true);
    }

    private void OnIslandYieldChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetIslandYield(IslandYieldCheck.IsChecked == true);
    }

    private void OnIslandInCaptureChanged(object sender, RoutedEventArgs e)
    {
        // Reads the checkbox from `sender` rather than a named field, so it acts on whichever
        // checkbox raised the event.
        if (!_rendering) _commands.SetIslandInCapture(((CheckBox)sender).IsChecked == true);
    }

    private void OnPetRoamChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetPetRoamEnabled(PetRoamCheck.IsChecked == true);
    }

    private void OnPetMusicChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetPetMusicEnabled(PetMusicCheck.IsChecked == true);
    }

    private void OnClipboardChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetClipboardIsland(ClipboardCheck.IsChecked == true);
    }

    private void OnQuickPasteChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetQuickPasteEnabled(QuickPasteCheck.IsChecked == true);
    }

    private void OnLanReceiveChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetLanReceiveEnabled(LanReceiveCheck.IsChecked == true);
    }

    private void OnScreenshotChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetScreenshotEnabled(ScreenshotCheck.IsChecked == true);
    }

    /// <summary>
    /// With no state yet, the picker shows `HotkeySpec.Default` and Reset stays enabled. Reset is
    /// disabled only when the saved shortcut equals the default. The hint is reset to the normal
    /// description, clearing any rejection message.
    /// </summary>
    private void ShowShortcut()
    {
        ShortcutButton.Value = _state?.ScreenshotShortcut ?? HotkeySpec.Default;
        ShortcutButton.Refresh();
        HotkeyHint.Text = Strings.Desc_Hotkey;
        // 已是默认就没什么可重置的——禁用而非隐藏
        ResetShortcutButton.IsEnabled = _state is null || _state.ScreenshotShortcut != HotkeySpec.Default;
    }

    /// <summary>
    /// Each call adds more handlers, so calling it twice would send every committed shortcut twice.
    /// A rejection with `cleared` true restores the normal hint; otherwise the hint asks for a
    /// modifier key.
    /// </summary>
    private void WireShortcutPickers()
    {
        ShortcutButton.Committed += spec => _commands.SetScreenshotShortcut(spec);
        ShortcutButton.Rejected += cleared => HotkeyHint.Text = cleared
            ? Strings.Desc_Hotkey
            : Strings.Screenshot_NeedsModifier;
        RecShortcutButton.Committed += spec => _commands.SetRecordingShortcut(spec);
    }

    private void OnChangeShortcut(object sender, RoutedEventArgs e) => StartPicking(ShortcutButton);
    private void OnChangeRecShortcut(object sender, RoutedEventArgs e) => StartPicking(RecShortcutButton);

    /// <summary>
    /// Focuses the picker, then raises its Click event with the picker as source. This goes through
    /// the same Click routing as a real press, so the picker begins capturing keys.
    /// </summary>
    private static void StartPicking(ShortcutPicker picker)
    {
        picker.Focus();
        picker.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, picker));
    }

    private void OnResetShortcut(object sender, RoutedEventArgs e)
        => _commands.SetScreenshotShortcut(HotkeySpec.Default);

    private void OnResetRecShortcut(object sender, RoutedEventArgs e)
        => _commands.SetRecordingShortcut(HotkeySpec.RecordingDefault);

    private void OnRecordingChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetRecordingEnabled(RecordingCheck.IsChecked == true);
    }

    private void OnRecAreaChanged(object sender, RoutedEventArgs e)
    {
        // Unchecked buttons are filtered out, so only the newly selected option sends a command.
        // Region maps to `RecordingArea.Region`; any other button maps to Screen.
        if (!_rendering && sender is RadioButton { IsChecked: true } rb)
            _commands.SetRecordingArea(rb == RecAreaRegion ? RecordingArea.Region : RecordingArea.Screen);
    }

    private void OnRecFpsChanged(object sender, RoutedEventArgs e)
    {
        // `RecFps24` maps to 24, `RecFps60` to 60, and any other checked button to 30.
        if (!_rendering && sender is RadioButton { IsChecked: true } rb)
            _commands.SetRecordingFps(rb == RecFps24 ? 24 : rb == RecFps60 ? 60 : 30);
    }

    private void OnRecCursorChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetRecordingCursor(RecCursorCheck.IsChecked == true);
    }

    private void OnRecHighlightChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetRecordingCursorHighlight(RecHighlightCheck.IsChecked == true);
    }

    private void OnRecSystemChanged(object sender, RoutedEventArgs e)
    {
        // The device id passed is null; a specific device is chosen only through the source menu,
        // which passes the picked id.
        if (!_rendering) _commands.SetRecordingSystemAudio(RecSystemCheck.IsChecked == true, null);
    }

    private void OnRecMicChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetRecordingMicrophone(RecMicCheck.IsChecked == true, null);
    }

    private void OnRecSystemSource(object sender, RoutedEventArgs e)
        => ShowSourceMenu(RecSystemSource, false, _recordingState?.RecordingSpeakerDevice,
            id => _commands.SetRecordingSystemAudio(true, id));

    private void OnRecMicSource(object sender, RoutedEventArgs e)
        => ShowSourceMenu(RecMicSource, true, _recordingState?.RecordingMicrophoneDevice,
            id => _commands.SetRecordingMicrophone(true, id));

    /// <summary>
    /// Lists devices under the anchor, at least as wide as the anchor, and checks the one
    /// `RecordingAudio.Pick` selects for `savedId`. Clicking an item passes that device's id to
    /// `choose`. With no devices the menu is built but never opened.
    /// </summary>
    private static void ShowSourceMenu(Button anchor, bool microphones, string? savedId,
        Action<string?> choose)
    {
        var devices = RecordingAudio.Devices(microphones);
        var selected = RecordingAudio.Pick(devices, savedId);
        var menu = new ContextMenu
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            MinWidth = anchor.ActualWidth,
        };
        foreach (var device in devices)
        {
            var content = new DockPanel { LastChildFill = true };
            if (device.IsDefault)
            {
                // The default label is added before the name and docked right; with
                // `LastChildFill` the name fills the remaining width to its left.
                var tag = new TextBlock
                {
                    Text = Strings.RecSetup_Default, FontSize = 12,
                    Margin = new Thickness(16, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                // A resource reference rather than a fixed brush, so the label follows theme
                // changes.
                tag.SetResourceReference(TextBlock.ForegroundProperty, "TextFaintBrush");
                DockPanel.SetDock(tag, Dock.Right);
                content.Children.Add(tag);
            }
            content.Children.Add(new TextBlock { Text = device.Name, VerticalAlignment = VerticalAlignment.Center });
            var item = new MenuItem { Header = content, IsChecked = device == selected };
            item.Click += (_, _) => choose(device.Id);
            menu.Items.Add(item);
        }
        menu.IsOpen = devices.Count > 0;
    }

    /// <summary>
    /// Device labels and `_hasMicrophone` are recomputed only on the first call or when a saved
    /// device id changes; otherwise the earlier values stay. A missing speaker falls back to the
    /// all-sound label, and a missing microphone to the no-mic label, with `_hasMicrophone` set
    /// false.
    /// </summary>
    private void ShowRecordingAudio(MainWindowState state)
    {
        RecSystemCheck.IsChecked = state.RecordingSystemAudio;
        RecMicCheck.IsChecked = state.RecordingMicrophone;
        RecSystemSource.IsEnabled = state.RecordingSystemAudio;
        // 设备未变时别重查枚举音频端点、别重写按钮标签
        if (_recordingState is null
            || _recordingState.RecordingSpeakerDevice != state.RecordingSpeakerDevice
            || _recordingState.RecordingMicrophoneDevice != state.RecordingMicrophoneDevice)
        {
            RecSystemSourceText.Text = RecordingAudio.Pick(
                RecordingAudio.Devices(false), state.RecordingSpeakerDevice)?.Name
                ?? Strings.RecSetup_AllSound;
            var mic = RecordingAudio.Pick(RecordingAudio.Devices(true), state.RecordingMicrophoneDevice);
            RecMicSourceText.Text = mic?.Name ?? Strings.RecSetup_NoMicShort;
            _hasMicrophone = mic is not null;
        }
        // 没话筒设备就锁按钮
        RecMicCheck.IsEnabled = _hasMicrophone;
        // The microphone source button needs both a detected microphone and microphone recording
        // turned on.
        RecMicSource.IsEnabled = _hasMicrophone && state.RecordingMicrophone;
        // Screen readers hear the button's purpose together with the current source label.
        AutomationProperties.SetName(RecSystemSource,
            Strings.Format(Strings.RecSetup_SystemSource, RecSystemSourceText.Text));
        AutomationProperties.SetName(RecMicSource,
            Strings.Format(Strings.RecSetup_MicSource, RecMicSourceText.Text));
        // Must stay last so the next call compares the new device ids with this call's state.
        _recordingState = state;
    }

    private void OnRecChooseFolder(object sender, RoutedEventArgs e) => _commands.ChooseRecordingFolder();
    private void OnRecOpenFolder(object sender, RoutedEventArgs e) => _commands.OpenRecordingFolder();
    private void OnCodexTrust(object sender, RoutedEventArgs e) => _commands.OpenCodexHooksSettings();
    private void OnStartRecording(object sender, RoutedEventArgs e) => _commands.StartRecording();
    private void OnTakeScreenshot(object sender, RoutedEventArgs e) => _commands.CaptureScreenshot();

    private void OnAddFolder(object sender, RoutedEventArgs e) => AddFolderFromBox();

    private void OnNewFolderTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Whitespace-only text keeps Add disabled. The placeholder checks raw length, so
        // whitespace alone still hides it.
        AddFolderButton.IsEnabled = !string.IsNullOrWhiteSpace(NewFolderBox.Text);
        // 有输入就藏占位，清掉再露
        NewFolderPlaceholder.Visibility = Visible(NewFolderBox.Text.Length == 0);
    }

    private void OnNewFolderKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        // Marking Enter handled stops it from reaching other handlers, such as a default button.
        e.Handled = true;
        AddFolderFromBox();
    }

    private void AddFolderFromBox()
    {
        var name = NewFolderBox.Text.Trim();
        if (name.Length == 0) return;
        // The box is cleared only if `_state` lists more folders after the command than before;
        // otherwise the typed name stays for editing. Focus returns to the box either way.
        var before = _state?.Folders.Count ?? 0;
        _commands.AddClipboardFolder(name);
        if ((_state?.Folders.Count ?? 0) > before) NewFolderBox.Clear();
        NewFolderBox.Focus();
    }

    private void OnFolderNameKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            CommitFolderName((TextBox)sender);
        }
        else if (e.Key == Key.Escape
            && sender is TextBox { Tag: string id } box)
        {
            // 丢弃输入、恢复原名；箱子已删除就只退出编辑
            e.Handled = true;
            // Restores the name from `_state`, or keeps the text if the folder is gone. Clearing
            // focus raises LostFocus, which calls `CommitFolderName`; the restored name equals the
            // stored one, so no rename is sent.
            box.Text = _state?.Folders.FirstOrDefault(f => f.Id == id)?.Name ?? box.Text;
            Keyboard.ClearFocus();
        }
    }

    private void OnFolderNameLostFocus(object sender, RoutedEventArgs e)
        => CommitFolderName((TextBox)sender);

    /// <summary>
    /// Renames only when the trimmed text differs from the stored name. Afterward the box is
    /// rewritten from `_state`, so it shows whatever name the state holds. If the folder has
    /// vanished, nothing is sent.
    /// </summary>
    private void CommitFolderName(TextBox box)
    {
        if (box.Tag is not string id) return;
        // 按当前状态取值
        var folder = _state?.Folders.FirstOrDefault(f => f.Id == id);
        if (folder is null) return;
        var name = box.Text.Trim();
        if (name != folder.Name) _commands.RenameClipboardFolder(id, name);
        box.Text = _state?.Folders.FirstOrDefault(f => f.Id == id)?.Name ?? box.Text;
    }

    private void OnDeleteFolder(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: string id })
            return;
        // 箱子可能已被删除——按状态取、没了就静默
        var folder = _state?.Folders.FirstOrDefault(f => f.Id == id);
        if (folder is null) return;
        var message = Strings.Format(Strings.Folders_DeleteConfirm, folder.Name);
        // Asks for confirmation in a destructive-style dialog; the folder is deleted only when the
        // user confirms.
        if (ConfirmDialog.Ask(this, Strings.Folders_Delete, message,
            Strings.Folders_Delete, destructive: true))
            _commands.DeleteClipboardFolder(id);
    }

    private void OnThemeChanged(object sender, RoutedEventArgs e)
    {
        // `ThemeDark` maps to Dark, `ThemeLight` to Light, and any other checked button to Auto.
        if (!_rendering && sender is RadioButton { IsChecked: true } rb)
            _commands.SetTheme(rb == ThemeDark
                ? ThemePreference.Dark
                : rb == ThemeLight ? ThemePreference.Light : ThemePreference.Auto);
    }

    private void OnIslandThemeChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering && sender is RadioButton { IsChecked: true } rb)
            _commands.SetIslandLight(rb == IslandThemeLight);
    }

    private void OnIslandSizeChanged(object sender,
        RoutedPropertyChangedEventArgs<double> e)
    {
        if (!IsInitialized) return;   // 构造期的赋值不是用户操作
        // The slider value is rounded to a whole percent, for example 87.6 becomes 88. The label
        // updates even while `_rendering` is set; only user changes send the scale.
        var percent = (int)Math.Round(e.NewValue);
        ShowIslandSize(percent);
        if (!_rendering) _commands.SetIslandScale(percent);
    }

    /// <summary>
    /// Setting the slider raises ValueChanged, so `OnIslandSizeChanged` updates the label and sends
    /// the scale. If the slider already shows the default value, no event fires.
    /// </summary>
    private void OnIslandSizeReset(object sender, RoutedEventArgs e)
        => IslandSizeSlider.Value = AppSettings.DefaultIslandScale;
}
