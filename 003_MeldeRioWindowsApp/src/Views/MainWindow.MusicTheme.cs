using System.Windows;
using System.Windows.Controls;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;

using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Views;


/// <summary>Music settings → Theme. Which backdrop plays while music is on.</summary>
internal sealed partial class MainWindow
{
	/// <summary>Fills either "Theme colors" option's preview pill: the two hues a skin would use over the current cover, or the art itself.</summary>
	private void RenderThemeColors(MainWindowState state, IslandSkin? skin)
	{
		// Null when there is no usable cover; the dark palette's sky and accent stand in so Pick
		// always gets a pair.
		var tones = MusicColors.Load(state.MusicThemeCoverTones);
		var pair = MusicColors.Pick(state.MusicThemeColors, skin, tones ?? (MusicFxPalette.Dark.Sky, MusicFxPalette.Dark.Accent));
		// Album forces the cover's hues even when a skin is set, so the skin option counts as
		// chosen only for other values.
		var useSkin = skin != null && state.MusicThemeColors != MusicColors.Album;

		// Without a skin there is nothing to choose between, so the whole row is hidden.
		ThemeColorsRow.Visibility = skin != null ? Visibility.Visible : Visibility.Collapsed;
		ThemeColorsSkin.IsChecked = useSkin;
		ThemeColorsCover.IsChecked = !useSkin;
		ThemeColorsHelp.Text = useSkin
			? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ThemeColors_HelpSkin, skin!.Name())
			: Strings.ThemeColors_HelpCover + (tones == null ? Strings.ThemeColors_NoArt : string.Empty);

		// The skin's own preview keeps the colours it ships with.
		if (skin != null) PaintDots(_skinChoiceDots, skin.Neon);

		var art = state.CoverArt;
		// With no art the pill gets a flat fill and its child placeholder is shown instead.
		_coverChoiceArt.Background = art is null ? new System.Windows.Media.SolidColorBrush(NoArtFill) : new System.Windows.Media.ImageBrush(art) { Stretch = System.Windows.Media.Stretch.UniformToFill };
		_coverChoiceArt.Child.Visibility = art is null ? Visibility.Visible : Visibility.Collapsed;

		// Only a tile whose colours would change redraws its still.
		foreach (var tile in _themeTiles.Where(t => t.Dots != null && (t.Fx.Cover.Item1 != pair.Item1 || t.Fx.Cover.Item2 != pair.Item2)))
		{
			tile.Fx.Cover = pair;
			PaintDots(tile.Dots!, pair);
			DrawStill(tile.Fx, tile.Island);
		}
	}

	private void OnThemeColorsChecked(object sender, RoutedEventArgs e)
	{
		// Setting IsChecked above raises Checked; the flag keeps a render from writing the setting
		// back.
		if (_rendering) return;
		if (sender is RadioButton { Tag: string choice }) _commands.SetMusicThemeColors(choice);
	}

	private void OnMusicThemeChecked(object sender, RoutedEventArgs e)
	{
		if (_rendering || sender is not RadioButton { Tag: string choice }) return;
		_commands.SetMusicTheme(choice);
	}

	private void OnTopBarLyricsChanged(object sender, RoutedEventArgs e)
	{
		if (_rendering) return;
		_commands.SetTopBarLyrics(TopBarLyricsCheck.IsChecked == true);
	}

	/// <summary>One finished frame at steady music, so a tile shows the band settled at its calm speed rather than forever warming up.</summary>
	private static void DrawStill(MusicFx fx, System.Windows.Controls.Grid island)
	{
		var feed = new FakeBeat();
		var size = new Size(island.Width, TileIslandHeight);

		fx.Restart(0);
		for (var n = 0; n < 40; n++)
		{
			// 40 steps of a sixtieth of a second is about two thirds of a second of steady beat
			// before the frame is kept.
			fx.Step(1.0 / 60, feed.Next(1.0 / 60), true, false);
			fx.Draw(size, new CornerRadius(19), size, false);
		}
	}
}
