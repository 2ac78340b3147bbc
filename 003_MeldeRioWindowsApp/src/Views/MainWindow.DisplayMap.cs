/*
 * Keeps the Screen settings field and its small display map in step with the connected displays
 * and the display the island is assigned to. WireScreens redraws on display changes and lets
 * Escape end identifying. ShowIslandScreen and LocalizeScreens both lead to RenderScreens, which
 * sorts displays into live, chosen and gone, then sets the field's label, notes and enabled state.
 * With more than one display it hands off to RenderMap, which rebuilds the tiles through
 * MapDisplay and moves the island bar. State carried between renders includes _liveDevices,
 * _seenDisplays, _newDisplays, _newDisplaysToPop, _mapDrawn and _barPlaced.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MeldeRio.Windows.App.Infrastructure;
using Microsoft.Win32;

using Brushes = System.Windows.Media.Brushes;
using MediaColor = System.Windows.Media.Color;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Views;


/// <summary>The Screen field: which display the island is shown on.</summary>
internal sealed partial class MainWindow
{
	private void WireScreens()
	{
		// A display coming, going or changing redraws the picker.
		EventHandler changed = (_, _) => Dispatcher.BeginInvoke(RenderScreens);
		SystemEvents.DisplaySettingsChanged += changed;
		// SystemEvents is static, so the handler is removed on close; otherwise the event would
		// keep referencing this window.
		Closed += (_, _) => SystemEvents.DisplaySettingsChanged -= changed;

		// Escape ends identifying from the keyboard.
		PreviewKeyDown += (_, e) =>
		{
			// Escape is only handled while identify windows are open, so at other times the key
			// passes through.
			if (e.Key == Key.Escape && _identifyWindows.Count > 0) { EndIdentify(); e.Handled = true; }
		};
	}

	private void LocalizeScreens()
	{
		ScreenTitle.Text = Strings.Screen_Title;
		ScreenText.Text = Strings.Screen_Text;
		ScreenGoneTagText.Text = Strings.Screen_NotConnected;
		AutomationProperties.SetName(ScreenMap, Strings.Screen_MapLabel);
		// Clearing the cached map key makes the next RenderMap rebuild every tile, so tile text
		// picks up the new language.
		_mapDrawn = null;
		RenderScreens();
	}

	/// <summary>Remembers which display the island is on and redraws the field.</summary>
	private void ShowIslandScreen(string screen)
	{
		_islandScreen = screen;
		RenderScreens();
	}

	/// <summary>Shows the dragged-screen note for a display for a few seconds.</summary>
	public void ShowScreenDragged(string device) =>
		ShowScreenNote(Strings.Format(Strings.Screen_Dragged, DisplayNumber(device, 0)), 3.2);

	/// <summary>Refreshes the Screen field and, with more than one display, its map.</summary>
	private void RenderScreens()
	{
		var lives = LiveDisplays();
		var hasScreens = lives.Count > 0;
		// With no displays reported, the field keeps whatever it showed last.
		if (!hasScreens) return;

		var live = lives.Select(d => d.Device).ToHashSet();
		// Displays that appeared since the last render are marked new for a few seconds.
		if (_liveDevices is not null) {
			// Example: previously {A,B}, now {A,B,C}, so C goes into both sets. The timer is
			// restarted, so a later arrival extends the three seconds. _newDisplays drives the
			// "new" pill, while _newDisplaysToPop entries are used up when MapDisplay draws them.
			var newNow = live.Except(_liveDevices).ToList();
			if (newNow.Count > 0) {
				_newDisplays.UnionWith(newNow);
				_newDisplaysToPop.UnionWith(newNow);
				_newDisplayTimer?.Stop();
				_newDisplayTimer = Once(3.0, () => { _newDisplays.Clear(); RenderScreens(); });
			}
		}
		_liveDevices = live;
		// Keeps the last details of every display ever seen, so a chosen display that disconnects
		// can still be drawn at its old size.
		foreach (var d in lives) _seenDisplays[d.Device] = d;
		var main = lives.FirstOrDefault(d => d.Main) ?? lives[0];
		var wanted = _islandScreen;
		// A null _islandScreen means Follow, and then the island is placed on the main display.
		var target = wanted == null ? null : lives.FirstOrDefault(d => d.Device == wanted);
		// A chosen display that is no longer connected is shown as gone, with the last size seen for it.
		Display? gone = wanted == null || target != null ? null
			: _seenDisplays.GetValueOrDefault(wanted) ?? new Display(wanted, DisplayNumber(wanted, 0), default, default, 100, false);
		var here = target ?? main;
		_hereDevice = here.Device;

		// Single means exactly one live display and no gone pick. The field is dimmed and
		// disabled, and the map is hidden.
		var single = lives.Count == 1 && gone is null;
		var label = wanted == null ? Strings.Screen_Follow : Label(target ?? gone!);
		ScreenLabel.Text = label;
		AutomationProperties.SetName(ScreenField, Strings.Screen_Title + Strings.Comma + label);
		ScreenGoneTag.Visibility = gone is null ? Visibility.Collapsed : Visibility.Visible;
		ScreenRow.Opacity = single ? 0.55 : 1.0;
		ScreenField.IsEnabled = !single;
		ScreenMapRow.Visibility = single ? Visibility.Collapsed : Visibility.Visible;

		// The note is chosen in order: the single-display note, then the gone note, then any timed
		// _screenNote.
		var note = single ? Strings.Screen_Single : gone != null ? Strings.Format(Strings.Screen_GoneNote, gone.Number) : _screenNote;
		ScreenNote.Visibility = note != null ? Visibility.Visible : Visibility.Collapsed;
		ScreenNoteText.Text = note ?? string.Empty;
		ScreenNoteOk.Visibility = !single && gone is null && note != null ? Visibility.Visible : Visibility.Collapsed;
		ScreenNoteWarn.Visibility = !single && gone != null ? Visibility.Visible : Visibility.Collapsed;

		var identifying = _identifyWindows.Count > 0;
		ScreenIdentifyText.Text = identifying ? Strings.Screen_Identifying : Strings.Screen_Identify;
		ScreenMapNote.Text = identifying ? Strings.Screen_IdentifyNote : Strings.Screen_MapNote;

		// The map is drawn when there are several live displays, or one live display plus a gone
		// pick.
		if (!single) RenderMap(lives, gone, here, identifying);
	}

	private void RenderMap(List<Display> live, Display? gone, Display here, bool identifying)
	{
		// A gone display joins the map only when its remembered Pixels rectangle is not empty. A
		// pick that was never seen therefore shows in the label but not as a tile.
		var spots = gone != null && !gone.Pixels.IsEmpty ? live.Append(gone).ToList() : live;
		// Everything the drawing depends on, so a change that leaves the shape alone still redraws.
		var key = string.Join("|", spots.Select(d => $"{d.Device},{d.Pixels},{d.Scale},{d.Main}"))
			+ $"|G{gone?.Device}|T{_islandScreen}|I{identifying}|N{string.Join(Strings.Comma, _newDisplays)}|M{Strings.Screen_Main}";
		// An unchanged key skips the rebuild, so repeated renders don't recreate the tiles or
		// restart their animations.
		if (key == _mapDrawn) return;
		_mapDrawn = key;

		// Every child except the island bar is removed. The bar stays so it can animate from its
		// old spot to the new one.
		for (var i = ScreenMap.Children.Count - 1; i >= 0; i--) if (!ReferenceEquals(ScreenMap.Children[i], ScreenIslandBar)) ScreenMap.Children.RemoveAt(i);
		// The code pairs boxes[i] with spots[i], so the boxes must come back in the same order as
		// the spots.
		var boxes = MapBoxes(spots.Select(d => new Rect(d.Pixels.X, d.Pixels.Y, d.Pixels.Width, d.Pixels.Height)).ToList(), new Size(MapWidth, MapHeight), MapPad);
		for (var i = 0; i < spots.Count; i++) ScreenMap.Children.Add(MapDisplay(spots[i], boxes[i], ReferenceEquals(spots[i], gone), identifying));

		// The island bar sits at the top of its display, animated once it has been placed.
		var island = boxes[spots.IndexOf(here)];
		// Example: a 100-wide box gives a 24 bar at X+38. A 40-wide box gives 10, raised to 12. A
		// 200-wide box gives 48, capped at 30.
		var barWidth = Math.Clamp(Math.Round(island.Width * 0.24), 12, 30);
		var barLeft = island.X + Math.Round((island.Width - barWidth) / 2);
		var barTop = island.Y + 4;
		// The first placement is set directly so the bar doesn't animate in from the canvas
		// origin.
		if (!_barPlaced) {
			_barPlaced = true;
			ScreenIslandBar.Width = barWidth;
			Canvas.SetLeft(ScreenIslandBar, barLeft);
			Canvas.SetTop(ScreenIslandBar, barTop);
		} else {
			ScreenIslandBar.BeginAnimation(FrameworkElement.WidthProperty, Motion.To(barWidth, 380, Motion.SpringIsland));
			ScreenIslandBar.BeginAnimation(Canvas.LeftProperty, Motion.To(barLeft, 380, Motion.SpringIsland));
			ScreenIslandBar.BeginAnimation(Canvas.TopProperty, Motion.To(barTop, 380, Motion.SpringIsland));
		}
	}

	private Button MapDisplay(Display d, Rect box, bool isGone, bool identifying)
	{
		var badge = new TextBlock { Text = d.Number.ToString(System.Globalization.CultureInfo.CurrentCulture), FontSize = 15, FontWeight = FontWeights.ExtraBold, HorizontalAlignment = HorizontalAlignment.Center };
		var inside = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
		inside.Children.Add(badge);
		// The detail shown is, in order: not connected, main, or a non-100 scale such as "125%".
		// It appears only when the box is at least 44 wide and 40 high.
		var detail = isGone ? Strings.Screen_NotConnected : d.Main ? Strings.Screen_Main : d.Scale != 100 ? d.Scale + Strings.Percent : string.Empty;
		if (detail.Length > 0 && box.Height >= 40 && box.Width >= 44)
		{
			var text = new TextBlock { Text = detail, FontSize = MapPad, Margin = new Thickness(0, 1, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
			text.SetResourceReference(TextBlock.ForegroundProperty, "SubtleTextBrush");
			inside.Children.Add(text);
		}
		var content = new Grid();
		content.Children.Add(inside);

		if (_newDisplays.Contains(d.Device))
		{
			var pill = new Border { Height = 14, Padding = new Thickness(5, 0, 5, 0), CornerRadius = new CornerRadius(7), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 4, 4, 0) };
			pill.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
			pill.Child = new TextBlock { Text = Strings.Screen_New, FontSize = 9, FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
			content.Children.Add(pill);
		}
		if (identifying && !isGone)
		{
			var digit = new Border { Margin = new Thickness(3), CornerRadius = new CornerRadius(5), RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new ScaleTransform() };
			digit.SetResourceReference(Border.BackgroundProperty, "CanvasBrush");
			var number = new TextBlock { Text = badge.Text, FontSize = 22, FontWeight = FontWeights.ExtraBold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
			number.SetResourceReference(TextBlock.ForegroundProperty, "CanvasTextBrush");
			digit.Child = number;
			content.Children.Add(digit);
			Pop(digit, 0.85, 180, Motion.EaseOut);
		}

		// The Tag marks the gone tile and the chosen display's tile. Under Follow no live tile
		// gets ScreenHere. A gone tile is disabled.
		var button = new Button { Style = (Style)FindResource(nameof(ScreenTileButton)), Width = box.Width, Height = box.Height, Content = content, Tag = isGone ? ScreenGone : d.Device == _islandScreen ? ScreenHere : null, IsEnabled = !isGone };
		AutomationProperties.SetName(button, Strings.Format(Strings.Screen_Name, d.Number) + (d.Main ? Strings.Comma + Strings.Screen_Main : string.Empty) + (isGone ? Strings.Comma + Strings.Screen_NotConnected : string.Empty));
		Canvas.SetLeft(button, box.X);
		Canvas.SetTop(button, box.Y);
		button.Click += (_, _) => PickScreen(d.Device);
		// Remove succeeds only once per arrival, so the pop plays on the first rebuild after a
		// display connects, not on later ones.
		if (_newDisplaysToPop.Remove(d.Device))
		{
			// A newly connected display springs in from smaller, once.
			button.RenderTransformOrigin = new Point(0.5, 0.5);
			button.RenderTransform = new ScaleTransform();
			Pop(button, 0.6, 350, Motion.Bounce);
		}
		return button;
	}

	/// <summary>Grows a freshly drawn element out of its centre, opacity and scale together.</summary>
	private static void Pop(UIElement element, double from, double ms, System.Windows.Media.Animation.IEasingFunction ease)
	{
		// The cast requires the element's RenderTransform to already be a ScaleTransform. Both
		// callers set one before calling Pop.
		var scale = (ScaleTransform)element.RenderTransform;
		scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(from, 1, ms, ease));
		scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(from, 1, ms, ease));
		element.BeginAnimation(UIElement.OpacityProperty, Motion.FromTo(0, 1, ms, ease));
	}

	/// <summary>The Screen field's list: Follow, then each display. A gone pick stays listed so the choice stays visible.</summary>
	private void OnScreenFieldClick(object sender, RoutedEventArgs e)
	{
		var lives = LiveDisplays();
		var menu = new ContextMenu { PlacementTarget = ScreenField, Placement = System.Windows.Controls.Primitives.PlacementMode.Custom, MinWidth = 344, HorizontalOffset = 0, VerticalOffset = 0 };
		var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(ScreenField).DpiScaleX;
		// The callback receives sizes in device pixels, so the 12 and 2 offsets are multiplied by
		// DPI. The menu's right edge sits 12 past the field's right edge, just below it.
		menu.CustomPopupPlacementCallback = (popup, target, _) => [
			new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(target.Width - popup.Width + 12 * dpi, target.Height - 2 * dpi), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal)
		];
		menu.Items.Add(ScreenItem(null, Strings.Screen_Follow, Strings.Screen_FollowSub, true));
		foreach (var d in lives) menu.Items.Add(ScreenItem(d.Device, Strings.Format(Strings.Screen_Name, d.Number), Sub(d), true));
		if (_islandScreen != null && lives.All(d => d.Device != _islandScreen)) menu.Items.Add(ScreenItem(_islandScreen, Strings.Format(Strings.Screen_Name, DisplayNumber(_islandScreen, 0)), Strings.Screen_NotConnected, false));
		menu.IsOpen = true;
	}
}
