/*
 * Builds and refreshes two groups of settings tiles, island skins shown as picture pills and music
 * island themes shown as small islands, plus the phone panel on the Me page. AddSkinTile and
 * BuildMusicThemeTiles create each tile once and keep it in _skinTiles or _themeTiles. The
 * Localize methods later rewrite only text on those stored tiles, and the Render methods set
 * checked, locked, dimmed and enabled state from a MainWindowState. A skin check goes to _commands
 * unless _rendering is set, which stops a check set by rendering from coming back as a command.
 * FillMePhone picks the full or compact phone panel from account and friends state, and OnMeAction
 * either navigates or toggles the QR and repaints.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow
{
    /// <summary>Paints one skin tile — the pill with the picture cropped to fit it.</summary>
    private void AddSkinTile(Panel panel, string id, Func<string> name, Func<string> sub, IslandSkin? skin)
    {
        // Built fresh for every tile. Reusing one brush or one border across all of the
        // tiles fails silently: WPF keeps a single visual parent per object, so whichever
        // tile was painted last claimed both, and only the last tile had a picture on it.
        Border pill = new()
        {
            Height = SkinPillHeight, CornerRadius = new CornerRadius(13),
            Margin = new Thickness(0, 4, 0, 0), VerticalAlignment = VerticalAlignment.Top,
            Background = new SolidColorBrush(Color.FromRgb(0x11, 0x11, 0x14)),
        };
        // Two small rounded white bars sit inside the pill, inset by MapPad: a 30-wide one on the
        // left at alpha 191 and a 14-wide one on the right at alpha 140.
        pill.Child = new Grid
        {
            Children =
            {
                new Border
                {
                    Width = 30, Height = 4, CornerRadius = new CornerRadius(2),
                    Background = new SolidColorBrush(Color.FromArgb(191, 255, 255, 255)),
                    HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(MapPad, 0, 0, 0),
                },
                new Border
                {
                    Width = 14, Height = 4, CornerRadius = new CornerRadius(2),
                    Background = new SolidColorBrush(Color.FromArgb(140, 255, 255, 255)),
                    HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, MapPad, 0),
                },
            },
        };
        // Only a real skin gets the picture, scrim, colour dots and badge; a null skin keeps the
        // plain dark pill.
        if (skin is not null)
        {
            // Fill stretches whatever part of the picture the Viewbox selects over the whole pill,
            // so SkinCrop alone decides the crop.
            var brush = new ImageBrush { Stretch = Stretch.Fill };
            // The picture is decoded only once the tile is first shown.
            pill.IsVisibleChanged += (_, e) =>
            {
                // NewValue is true when the pill becomes visible, and the null check means Load,
                // given 480, runs at most once per tile.
                if ((bool)e.NewValue && brush.ImageSource is null)
                    brush.ImageSource = IslandSkin.Load(skin.Picture, 480);
            };
            // The grid's translucent background lies over the picture as a scrim, with alpha
            // Round(255 × PillScrim), so a PillScrim of 0.4 gives alpha 102.
            pill.Background = brush;
            ((Grid)pill.Child).Background = new SolidColorBrush(Color.FromArgb(
                (byte)Math.Round(255 * skin.PillScrim), 0x11, 0x11, 0x14));
            // The crop depends on the pill's width, so the Viewbox is recomputed on every size
            // change.
            pill.SizeChanged += (_, e) => brush.Viewbox = SkinCrop(skin, e.NewSize.Width);
        }

        TextBlock nameText = new() { FontSize = 13, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        TextBlock subText = new()
        {
            FontSize = 11.5, Margin = new Thickness(0, 3, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // A resource reference, not a fixed brush, so the muted colour follows later changes to
        // that theme resource.
        subText.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextMuted);

        // Without a skin the second line is just the subtitle; with one, the colour dots are
        // placed to its left.
        FrameworkElement content = subText;
        if (skin is not null)
        {
            StackPanel dots = ColorDots(skin.Neon);
            dots.Margin = new Thickness(0, 3, 5, 0);
            dots.ToolTip = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Strings.ThemeColors_SkinColors, skin.Name());
            content = new StackPanel { Orientation = Orientation.Horizontal, Children = { dots, subText } };
        }

        Grid card = new()
        {
            Children = { pill, new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Children = { nameText, content } } },
        };
        // Only skin tiles get a badge, and RenderIslandSkins shows it just while the tile is
        // locked.
        PremiumBadge? badge = null;
        if (skin is not null)
        {
            badge = new PremiumBadge
            {
                Width = 22, Height = 21,
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom,
            };
            card.Children.Add(badge);
        }

        // The shared group name makes the tiles exclusive, and Tag carries the id that
        // OnIslandSkinChecked reads back.
        RadioButton button = new()
        {
            GroupName = ThemeKeys.IslandSkinGroup,
            Style = (Style)FindResource(ThemeKeys.ThemeTile),
            Tag = id,
            Content = card,
        };
        button.Checked += OnIslandSkinChecked;
        panel.Children.Add(button);
        // Name and subtitle are stored as functions, so LocalizeIslandSkins can evaluate them
        // again after a language change.
        _skinTiles.Add(new SkinTile(id, name, sub, button, nameText, subText, pill, badge));
    }

    /// <summary>How much of the picture is cut off each side to fit a tile's pill.</summary>
    private static Rect SkinCrop(IslandSkin skin, double width)
    {
        // Scales the pill up to a panel TileIslandHeight tall with the same shape; a pill twice as
        // wide as tall maps to a panel 2 × TileIslandHeight wide.
        double panelWidth = width * TileIslandHeight / SkinPillHeight;
        (double drawWidth, double drawHeight, double offsetX, double offsetY) = IslandSkins.Place(
            skin.Aspect, panelWidth, TileIslandHeight, skin.PillAnchor, skin.PillZoom);
        // Place gives the drawn picture's size and offset inside that panel; the rect turns them
        // into fractions of the picture, as the brush's Viewbox units are relative. For drawWidth
        // 400, offsetX −50 and panelWidth 300, x is 0.125 and width 0.75.
        return new Rect(-offsetX / drawWidth, -offsetY / drawHeight, panelWidth / drawWidth, TileIslandHeight / drawHeight);
    }

    private void LocalizeIslandSkins()
    {
        IslandSkinTitle.Text = Strings.IslandSkin_Title;
        IslandSkinText.Text = Strings.IslandSkin_Text;
        // The free note receives one fewer than the number of skins in IslandSkins.All.
        IslandSkinFreeText.Text = string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Strings.IslandSkin_FreeNote, IslandSkins.All.Count - 1);
        IslandSkinGetPremium.Content = Strings.Account_GetPremium;
        foreach ((TextBlock title, Func<string> group) in _skinGroupTitles) title.Text = group();
        foreach (SkinTile tile in _skinTiles)
        {
            tile.NameText.Text = tile.Name();
            tile.SubText.Text = tile.Sub();
            // The tile's content is a composite card, so the automation name is set explicitly
            // from the localized skin name.
            System.Windows.Automation.AutomationProperties.SetName(tile.Button, tile.Name());
        }
    }

    private void RenderIslandSkins(MainWindowState state)
    {
        IslandSkinFreeNote.Visibility = Plan.IsPremium ? Visibility.Collapsed : Visibility.Visible;
        // When Effective returns null, the default skin id is checked instead.
        string current = IslandSkins.Effective(state.IslandSkin, Plan.IsPremium)?.Id ?? ThemeKeys.SkinDefaultId;
        foreach (SkinTile tile in _skinTiles)
        {
            tile.Button.IsChecked = tile.Id == current;
            // Locked tiles are dimmed, tooltipped and badged but not disabled, so clicking one
            // still raises Checked.
            bool locked = !IslandSkins.CanChoose(tile.Id, Plan.IsPremium);
            tile.Pill.Opacity = locked ? 0.6 : 1;
            tile.Button.ToolTip = locked ? Strings.IslandSkin_PremiumLock : null;
            if (tile.Badge is not null) tile.Badge.Visibility = locked ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void OnIslandSkinChecked(object sender, RoutedEventArgs e)
    {
        // Ignores checks made while rendering, and any sender that is not a radio button with a
        // string Tag.
        if (_rendering || sender is not RadioButton { Tag: string id }) return;
        // For a skin the plan can't choose, OfferPremium runs first, and the id is then passed to
        // _commands either way.
        if (!IslandSkins.CanChoose(id, Plan.IsPremium)) OfferPremium();
        _commands.SetIslandSkin(id);
    }

    // === ME — the phone surface, told apart by state ===

    /// <summary>
    /// One path, two states, picked up front by what the PC knows about the phone: the full
    /// panel while no phone is linked, a compact one once it is. The QR can only be shown
    /// while signed in.
    /// </summary>
    private void FillMePhone()
    {
        // Linked means an account email is known; the compact panel needs that and a phone in the
        // friends state.
        bool linked = _account.Email is not null;
        bool phone = linked && _friendsState.Phone;
        MeFull.Visibility = phone ? Visibility.Collapsed : Visibility.Visible;
        MeCompact.Visibility = phone ? Visibility.Visible : Visibility.Collapsed;

        MeTitle.Text = MeCompactTitle.Text = Strings.Me_Title;
        MeNew.Text = Strings.Me_New;
        // The description and the sign-in warning both switch on the signed-in state.
        MeDesc.Text = linked ? Strings.Me_Desc : Strings.Me_DescOut;
        MeWarn.Visibility = linked ? Visibility.Collapsed : Visibility.Visible;
        MeWarnText.Text = Strings.Me_SignInFirst;
        // Falls back to a generic phone label when the phone name is null or empty.
        MeInUse.Text = Strings.Format(Strings.Me_InUse,
            string.IsNullOrEmpty(_friendsState.PhoneName) ? Strings.Capture_YourPhone : _friendsState.PhoneName);

        // The QR appears only when signed in and toggled on by OnMeAction; _meQr alone has no
        // effect while signed out.
        bool showQr = linked && _meQr;
        // Signed out, the main action leads to the account page; signed in, it toggles the QR.
        MeAction.Content = !linked ? Strings.Me_GoToAccount
            : showQr ? Strings.Me_HideQr : Strings.Me_ShowQr;
        MeCompactAction.Content = showQr ? Strings.Me_HideQr : Strings.Me_ShowQr;
        MeQr.Visibility = showQr ? Visibility.Visible : Visibility.Collapsed;
        System.Windows.Automation.AutomationProperties.SetName(MeQrImage, Strings.Me_QrName);

        // The QR texts below are filled only while the QR is shown.
        if (!showQr) return;
        // The pairing code is fixed, so the bitmap is drawn once and kept.
        MeQrImage.Source ??= Pairing.QrCodeRenderer.Render(MeUrl, false);
        MeQrTitle.Text = Strings.Me_QrTitle;
        MeQrStep1.Text = ThemeKeys.GlyphStep1 + Strings.Me_QrStep1;
        // showQr implies an email, so the empty-string fallback only guards the null check.
        MeQrStep2.Text = ThemeKeys.GlyphStep2 + Strings.Format(Strings.Me_QrStep2, _account.Email ?? string.Empty);
        MeQrStep3.Text = ThemeKeys.GlyphStep3 + Strings.Me_QrStep3;
        MeQrFoot.Text = Strings.Me_QrFoot;
    }

    /// <summary>The one action — it leads to the account page when signed out, else shows or hides the QR.</summary>
    private void OnMeAction(object sender, RoutedEventArgs e)
    {
        // Signed out, checking the account nav item moves there, and _meQr is left unchanged.
        if (_account.Email is null) { NavAccount.IsChecked = true; return; }
        _meQr = !_meQr;
        FillMePhone();
    }

    /// <summary>Music island themes — each tile shows a small island drawn in its own theme.</summary>
    private void BuildMusicThemeTiles()
    {
        // One tile per theme in MusicThemes.All, each with its own island, effect and parts.
        foreach (MusicTheme theme in MusicThemes.All)
        {
            (Grid island, MusicFx fx, MusicFxParts parts) = TileIsland(theme.Id);
            // The 24-high Viewbox scales the island down uniformly; FitTileIsland divides by the
            // same 24 so that its scaled width matches the tile.
            Viewbox logo = new()
            {
                Height = 24, Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 4, 0, 0), Child = island,
            };

            TextBlock nameText = new() { FontSize = 13, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
            TextBlock subText = new()
            {
                FontSize = 11.5, Margin = new Thickness(0, 3, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis,
            };
            subText.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextMuted);
            // Colour dots appear only for themes listed in MusicColors.Themes, painted with the
            // TileCover colours.
            StackPanel? dots = MusicColors.Themes.Contains(theme.Id) ? ColorDots(TileCover) : null;

            FrameworkElement content = nameText;
            if (dots is not null)
            {
                dots.Margin = new Thickness(5, 1, 0, 0);
                content = new StackPanel { Orientation = Orientation.Horizontal, Children = { nameText, dots } };
            }

            Grid card = new()
            {
                Children = { logo, new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Children = { content, subText } } },
            };
            RadioButton button = new()
            {
                GroupName = ThemeKeys.MusicThemeGroup,
                Style = (Style)FindResource(ThemeKeys.ThemeTile),
                Tag = theme.Id,
                Content = card,
            };
            // The island is made while the window is off screen, so the fit is remade each
            // time the tile's size changes. The still has to follow, or it stays at the old size.
            card.SizeChanged += (_, e) =>
            {
                // Refits first, then redraws the still so it matches the new island width.
                FitTileIsland(island, parts, e.NewSize.Width);
                DrawStill(fx, island);
            };
            button.Checked += OnMusicThemeChecked;
            MusicThemePanel.Children.Add(button);
            _themeTiles.Add(new ThemeTile(theme, button, fx, island, nameText, subText, dots));
            // Draws a first still right away, before any size change arrives.
            DrawStill(fx, island);
        }

        // The same 7-unit right gap separates the skin dots and the cover art from their labels.
        Thickness gap = new(0, 0, 7, 0);
        _coverChoiceArt.Margin = gap;
        _skinChoiceDots.Margin = gap;
        ThemeColorsSkin.Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { _skinChoiceDots, _skinChoiceText } };
        ThemeColorsCover.Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { _coverChoiceArt, _coverChoiceText } };
    }

    /// <summary>Two round dots — the pair that stands for a set of colours.</summary>
    private static StackPanel ColorDots((System.Windows.Media.Color, System.Windows.Media.Color) tones)
    {
        StackPanel dots = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // The left margin is Count × 3, so the first dot gets 0 and the second 3.
        foreach (var tone in new[] { tones.Item1, tones.Item2 })
        {
            dots.Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = 8, Height = 8, Margin = new Thickness(dots.Children.Count * 3, 0, 0, 0),
                Fill = new SolidColorBrush(tone),
                Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(31, 0, 0, 0)),
                StrokeThickness = 1,
            });
        }
        return dots;
    }

    /// <summary>
    /// Expects the two ellipses that ColorDots creates, at indexes 0 and 1.
    /// </summary>
    private static void PaintDots(StackPanel dots, (System.Windows.Media.Color, System.Windows.Media.Color) tones)
    {
        ((System.Windows.Shapes.Ellipse)dots.Children[0]).Fill = new SolidColorBrush(tones.Item1);
        ((System.Windows.Shapes.Ellipse)dots.Children[1]).Fill = new SolidColorBrush(tones.Item2);
    }

    private static (Grid, MusicFx, MusicFxParts) TileIsland(string id)
    {
        // Reuses the island's parts with the inner tint hidden and a drop shadow cast downwards
        // (Direction 270) under the background.
        MusicFxParts parts = new();
        parts.InnerTint.Visibility = Visibility.Collapsed;
        parts.BgFill.Effect = new System.Windows.Media.Effects.DropShadowEffect
        {
            Color = System.Windows.Media.Colors.Black, BlurRadius = 16, ShadowDepth = 6, Direction = 270,
            Opacity = 0.5, RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance,
        };
        // Each tile's effect runs its own theme with the dark palette over the shared TileCover.
        MusicFx fx = new(parts) { Theme = id, Palette = MusicFxPalette.Dark, Cover = TileCover };

        Border logo = new()
        {
            Width = SkinPillHeight, Height = SkinPillHeight, CornerRadius = new CornerRadius(8),
            Margin = new Thickness(6, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center,
            Background = new LinearGradientBrush(System.Windows.Media.Color.FromRgb(139, 92, 246), System.Windows.Media.Color.FromRgb(249, 115, 22), 45),
        };
        Border line = new()
        {
            Height = 6, MaxWidth = 95, CornerRadius = new CornerRadius(3),
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(140, 255, 255, 255)),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Logo docks left and indicator right; the line, added last, fills the space between them.
        DockPanel.SetDock(logo, Dock.Left);
        DockPanel.SetDock(parts.Indicator, Dock.Right);
        parts.Indicator.Margin = new Thickness(8, 0, 13, 0);
        DockPanel left = new() { Children = { logo, parts.Indicator, line } };

        // Grid children stack in order, so parts.Top is drawn above the dock panel and the inner
        // and outer layers.
        Grid island = new() { Width = 222, Height = TileIslandHeight, Children = { parts.Outer, parts.Inner, left, parts.Top } };
        return (island, fx, parts);
    }

    /// <summary>Scales the tile island to the tile's width and clips its inner layer to match.</summary>
    private static void FitTileIsland(Grid island, MusicFxParts parts, double tileWidth)
    {
        // A zero or negative width, as in a layout pass before sizing, leaves the island as it is.
        if (tileWidth <= 0) return;
        // The Viewbox shrinks TileIslandHeight to 24, so the width is enlarged by the same ratio;
        // with an island height of 48, a 150-wide tile gets a 300-wide island that shows 150 wide.
        island.Width = Math.Round(tileWidth * TileIslandHeight / 24);
        // Clips the inner layer to the new width with 19-unit rounded corners.
        parts.Inner.Clip = new System.Windows.Media.RectangleGeometry(
            new Rect(0, 0, island.Width, TileIslandHeight), 19, 19);
    }

    private void LocalizeMusicThemes()
    {
        MusicThemeTitle.Text = Strings.MusicTheme_Title;
        MusicThemeText.Text = Strings.MusicTheme_Text;
        MusicThemeEdgeNote.Text = Strings.MusicTheme_EdgeNote;
        ThemeColorsTitle.Text = Strings.ThemeColors_Title;
        _skinChoiceText.Text = Strings.ThemeColors_Skin;
        _coverChoiceText.Text = Strings.ThemeColors_Cover;
        System.Windows.Automation.AutomationProperties.SetName(ThemeColorsChoice, Strings.ThemeColors_Title);
        MusicThemeNotchNote.Text = Strings.Settings_MusicTheme_Notch;
        TopBarLyricsText.Text = Strings.Settings_TopBarLyrics_Text;
        LabelRow(TopBarLyricsCheck, TopBarLyricsTitle, Strings.Settings_TopBarLyrics);
        // Only theme names are localized here; subtitles are set in RenderMusicThemes.
        foreach (ThemeTile tile in _themeTiles) tile.Name.Text = tile.Theme.Name();
    }

    private void RenderMusicThemes(MainWindowState state)
    {
        // Themes are off while the music island is off; the panel is then dimmed to 0.45 and
        // disabled.
        _musicThemesOff = !state.MusicIsland;
        string current = MusicThemes.Effective(state.MusicTheme);
        MusicThemeNote.Text = _musicThemesOff ? Strings.MusicTheme_NeedsNowPlaying : string.Empty;
        // The note is shown only when it has text.
        MusicThemeNote.Visibility = MusicThemeNote.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        IslandSkin? edged = IslandSkins.Effective(state.IslandSkin, Plan.IsPremium);
        // The edge note shows whenever a skin is in effect for the current plan.
        MusicThemeEdgeNote.Visibility = edged is null ? Visibility.Collapsed : Visibility.Visible;
        RenderThemeColors(state, edged);
        // The notch note and the lyrics row apply only while there is a strip.
        bool strip = IslandWindow.HasStrip(state.IslandNotch, state.IslandTopBar);
        MusicThemeNotchNote.Visibility = TopBarLyricsRow.Visibility = strip ? Visibility.Visible : Visibility.Collapsed;
        TopBarLyricsCheck.IsChecked = state.TopBarLyrics;
        MusicThemePanel.Opacity = _musicThemesOff ? 0.45 : 1;
        MusicThemePanel.IsEnabled = !_musicThemesOff;
        foreach (ThemeTile tile in _themeTiles)
        {
            string id = tile.Theme.Id;
            tile.Button.IsChecked = id == current;
            // The default theme is labelled as default and every other theme as free.
            tile.Sub.Text = id == ThemeKeys.MusicDefaultTheme ? Strings.MusicTheme_Default : Strings.MusicTheme_Free;
            System.Windows.Automation.AutomationProperties.SetName(tile.Button, tile.Theme.Name());
        }
    }
}
