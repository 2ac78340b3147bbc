/*
 * Drives the PDF workspace's drawing mode. It builds the drawing toolbar of tool, colour and width
 * toggles, turns a page's pointer press, moves and release into marks on the page editor, and
 * paints the marks, the live preview and the selection chrome into each page's overlay. A gesture
 * starts in DrawPointerDown, which claims _gesturePage and mouse capture. DrawPointerMove rebuilds
 * _previewMark on each move and repaints through PaintDrawing. DrawPointerUp commits the result
 * through Edit and clears the gesture state. Tool, colour and width changes first call
 * FinishDrawText, and the tool setter also calls CancelDrawGesture, so an open text box or
 * half-made stroke does not carry over to the new setting.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;
using MeldeRio.Windows.Office.Signatures;
using PdfTextSelection = MeldeRio.Windows.Office.Pdf.PdfTextSelection;
using StrAuto = pelbera.byw;
using UI = pelbera.byw;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfWorkspace : UserControl, IDisposable
{
	private bool _drawing;
	private PdfDrawTool _drawTool;
	private Point _drawStart;
	/// <summary>
	/// Mark shown live during a gesture: a new shape built from _drawPoints, or a moved copy of
	/// _movingMark; it reaches the editor only in DrawPointerUp.
	/// </summary>
	private PdfMark? _previewMark;
	/// <summary>
	/// Existing mark grabbed at press; while set, moves translate it instead of drawing a new one.
	/// </summary>
	private PdfMark? _movingMark;
	/// <summary>
	/// Nm of the selected mark, paired with _selectedMarkPage, where -1 means nothing is selected.
	/// </summary>
	private string? _selectedMark;
	private TextBox? _drawText;
	private Point _textStart;
	private System.Drawing.Color _textColor;
	private DispatcherTimer? _snackTimer;
	private bool _organizing;
	private bool _saving;
	private bool _leaving;
	private CancellationTokenSource? _saveCancel;
	private int _deletedCount;
	private Button? _rotateLeft;
	private Button? _rotateRight;
	private Button? _deletePages;
	private Button? _extractPages;
	private Button? _insertBlank;
	private TextBlock? _organizeHint;
	private Point? _organizeStart;
	private bool _movingPages;
	private bool _toggleOnUp;
	private int[]? _dragAlone;
	private Rectangle? _box;
	private Rectangle? _marker;
	private Border? _lift;
	private bool _preparingEditor;
	private const double ThumbnailRowHeight = 154;
	private Button? _signatureBadge;
	private Button? _signatureClose;
	private SignatureReport? _signatureReport;
	private bool _signatureChecking;
	private (string Path, string? Password)? _signaturePending;
	private Rectangle? _signatureFrame;
	private CancellationTokenSource? _searchCancel;
	private DispatcherTimer? _findTimer;
	private DispatcherTimer? _selectionTimer;
	private bool _selectionPending;
	private PdfTextSelection? _selection;
	private Point _dragStart;
	private Point _dragEnd;
	private CancellationTokenSource? _selectionCancel;
	private readonly Action _back;
	private readonly Action<string> _mode;
	private PdfiumDocument? _document;
	private PdfPageCache? _cache;
	private PdfPageEditor? _editor;
	private string? _password;
	private PdfPageLayout _layout;
	private readonly DispatcherTimer _zoomTimer;
	private string? _path;
	private bool _disposed;
	private bool _layoutChanging;
	private int _currentPage;
	private string? _pageEntryText;

	internal bool IsDrawing => _drawing;

	internal PdfDrawTool DrawTool
	{
		get => _drawTool;
		set
		{
			// Ending the text box and any gesture before switching means an eraser drag is closed
			// with EndMarkGesture(true) and capture released, rather than continuing under the new
			// tool.
			FinishDrawText();
			CancelDrawGesture();
			_drawTool = value;
			DeselectMark();
			UpdateDrawToolbar();
		}
	}

	private System.Drawing.Color DrawingColor
	{
		get
		{
			// DrawColors holds colour strings indexed by _drawColor; the same strings give the
			// swatch backgrounds, so the colour shown on a swatch is the colour drawn.
			return System.Drawing.ColorTranslator.FromHtml(DrawColors[_drawColor]);
		}
	}

	private void InitializeDraw()
	{
		// One path per PdfDrawTool, indexed by the enum's integer value, so this order must follow
		// the enum's declaration order; a tool value past the end of the array would throw.
		string[] toolPaths = [UI.Zl(), UI.ZM(), UI.Zm(), UI.ZN(), UI.Zn(), UI.ZO(), UI.Zo(), UI.ZP()];
		foreach (PdfDrawTool tool in Enum.GetValues<PdfDrawTool>())
		{
			System.Windows.Shapes.Path icon = new()
			{
				Data = Geometry.Parse(UI.Zp() + toolPaths[(int)tool]),
				Width = 18,
				Height = 18,
				Stretch = Stretch.Uniform,
				StrokeThickness = 2,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round,
				StrokeLineJoin = PenLineJoin.Round
			};
			// The stroke binds to the nearest ToggleButton ancestor, so the icon follows its
			// button's state instead of holding a fixed brush.
			icon.SetBinding(Shape.StrokeProperty, new Binding(UI.ZQ()) {
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ToggleButton), 1)
			});
			RadioButton button = AddDrawOption(UI.Zq(), icon, () => DrawTool = tool);
			AutomationProperties.SetAutomationId(button, UI.ZR() + tool);
			_toolButtons.Add(button);
		}
		Separator();

		for (int i = 0; i < DrawColors.Length; i++)
		{
			// The for loop shares one variable across iterations, so without this copy every
			// swatch would set _drawColor to DrawColors.Length.
			int index = i;
			RadioButton swatch = AddDrawOption(UI.Zr(), null, () => {
				FinishDrawText();
				_drawColor = index;
				UpdateDrawToolbar();
			});
			swatch.Background = (Brush)new BrushConverter().ConvertFromString(DrawColors[i])!;
			_colorButtons.Add(swatch);
		}
		Separator();

		// These widths equal 2 << i for i = 0, 1, 2, which RelocalizeDraw and UpdateDrawToolbar
		// use to map buttons to _drawWidth; for example, i = 2 gives 8.
		foreach (int width in new[] { 2, 4, 8 })
		{
			int size = width;
			Border bar = new() {
				Width = 16,
				Height = width,
				CornerRadius = new CornerRadius(4)
			};
			bar.SetResourceReference(Border.BackgroundProperty, StrAuto.an());
			_widthButtons.Add(AddDrawOption(UI.ZS(), bar, () => {
				FinishDrawText();
				_drawWidth = size;
				UpdateDrawToolbar();
			}));
		}

		// PreviewMouseDown tunnels, so a press anywhere outside the open text box commits it
		// before the page handlers see the press; a press inside keeps it editable.
		PreviewMouseDown += (_, _) =>
		{
			if (_drawText is not null && !_drawText.IsMouseOver)
				FinishDrawText();
		};

		void Separator()
		{
			Border divider = new() {
				Width = 1,
				Height = 20,
				Margin = new Thickness(4, 0, 4, 0),
				VerticalAlignment = VerticalAlignment.Center
			};
			divider.SetResourceReference(Border.BackgroundProperty, StrAuto.Bv());
			DrawToolbar.Items.Add(divider);
		}
	}

	private void RelocalizeDraw()
	{
		// Nothing to rename before InitializeDraw has built the buttons. The name arrays below
		// index the button lists directly, so they must keep enum order and DrawColors order.
		if (_toolButtons.Count == 0)
			return;
		string[] tools = [Strings.Tools_Pen, Strings.Tools_Highlighter, Strings.Tools_Eraser, Strings.Tools_Text, Strings.Tools_Rectangle, Strings.Tools_Ellipse, Strings.Tools_Line, Strings.Tools_Arrow];
		string[] colours = [Strings.Tools_Black, Strings.Tools_Red, Strings.Tools_Blue, Strings.Tools_Green, Strings.Tools_Yellow, Strings.Tools_Purple];
		SetAccessibleName(DrawToolbar, Strings.Tools_DrawingTools);
		for (int i = 0; i < tools.Length; i++)
			SetAccessibleName(_toolButtons[i], tools[i]);
		for (int i = 0; i < colours.Length; i++)
			SetAccessibleName(_colorButtons[i], colours[i]);
		for (int i = 0; i < 3; i++)
			SetAccessibleName(_widthButtons[i], Strings.Format(Strings.Tools_Thickness, 2 << i));

		// The palette appears only in drawing mode with an editor loaded; drawing mode also zeroes
		// the view strip row, hides thumbnails and lets the viewer body span both columns.
		DrawPalette.Visibility = _drawing && _editor is not null ? Visibility.Visible : Visibility.Collapsed;
		// Rebuilt on each call because DrawShadow reads the current theme brush.
		DrawPalette.Effect = DrawShadow();
		ViewStrip.Visibility = _drawing ? Visibility.Collapsed : Visibility.Visible;
		ViewStripRow.Height = new GridLength(_drawing ? 0 : 46);
		ViewerThumbnails.Visibility = _drawing || _organizing ? Visibility.Collapsed : Visibility.Visible;
		Grid.SetColumn(ViewerBody, _drawing ? 0 : 1);
		Grid.SetColumnSpan(ViewerBody, _drawing ? 2 : 1);
		FindButton.Visibility = _drawing ? Visibility.Collapsed : FindPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		UpdateDrawToolbar();
	}

	private DropShadowEffect DrawShadow()
	{
		// The theme counts as dark when that brush's red channel is under 128; dark themes get a
		// black shadow at 0.7 opacity, light themes a dark blue one at 0.35.
		bool dark = ((SolidColorBrush)FindResource(StrAuto.aN())).Color.R < 128;
		return new DropShadowEffect {
			BlurRadius = 40, ShadowDepth = 10, Direction = 270,
			Opacity = dark ? 0.7 : 0.35,
			Color = dark ? Colors.Black : Color.FromRgb(11, 28, 49)
		};
	}

	private void UpdateDrawToolbar()
	{
		// Checked states come from the fields rather than from the click, so arrow keys, the
		// DrawTool setter and clicks all leave the toolbar consistent.
		for (int i = 0; i < _toolButtons.Count; i++)
			_toolButtons[i].IsChecked = i == (int)_drawTool;
		for (int i = 0; i < _colorButtons.Count; i++)
			_colorButtons[i].IsChecked = i == _drawColor;
		for (int i = 0; i < _widthButtons.Count; i++)
			_widthButtons[i].IsChecked = 2 << i == _drawWidth;

		// While drawing, the text tool shows an I-beam and the other tools a crosshair; outside
		// drawing mode pages show an I-beam for text selection.
		foreach (PageVisual visual in _pages.Values)
			visual.Root.Cursor = _drawing
				? (_drawTool == PdfDrawTool.Text ? Cursors.IBeam : Cursors.Cross)
				: Cursors.IBeam;
	}

	private void OnDrawToolbarKey(object sender, KeyEventArgs e)
	{
		if (e.Key is not (Key.Up or Key.Down or Key.Left or Key.Right or Key.Home or Key.End))
			return;
		// Tools, swatches and widths are treated as one list. Arrows wrap around it: with 10
		// toggles and focus at 0, Left gives (0 - 1 + 10) % 10 = 9.
		ToggleButton[] buttons = [.. DrawToolbar.Items.OfType<ToggleButton>()];
		int current = Array.FindIndex(buttons, button => button.IsKeyboardFocusWithin);
		if (current < 0)
			return;
		int next = e.Key == Key.Home ? 0
			: e.Key == Key.End ? buttons.Length - 1
			: (current + (e.Key is Key.Up or Key.Left ? -1 : 1) + buttons.Length) % buttons.Length;
		buttons[next].Focus();
		// Checking the button as well as focusing it makes arrow navigation select as it moves.
		buttons[next].IsChecked = true;
		e.Handled = true;
	}

	// A committed mark draws into the same overlay as a text annotation, below
	// it: a mark is drawn ink, not a field, so the text tool's hit testing and
	// field editor must not meet it first.
	private void PaintDrawing(int page, PageVisual visual)
	{
		if (_editor is null) return;
		Canvas overlay = visual.Overlay;
		// Old mark elements are found by their Uid prefix and removed, so repeated repaints
		// replace the layer and chrome instead of stacking them.
		foreach (UIElement element in overlay.Children.Cast<UIElement>().Where(u => u.Uid.StartsWith("pdf-mark:", StringComparison.Ordinal)).ToArray())
			overlay.Children.Remove(element);
		// The overlay keeps no clip so the selection frame and delete button can reach past the
		// page edge; the mark layer itself is clipped to the page below.
		overlay.IsHitTestVisible = true;
		overlay.ClipToBounds = false;

		PageSlot slot = _editor.Pages[page];
		// Marks whose Nm starts with the text prefix are left out of this layer; the preview is
		// added only on the page that owns the gesture.
		IEnumerable<PdfMark> marks = slot.Marks.Where(mark => !mark.Nm.StartsWith("pdf-text:", StringComparison.Ordinal));
		if (_gesturePage == page && _previewMark is { } preview) marks = marks.Append(preview);
		overlay.Children.Insert(0, new PdfMarkLayer(slot, marks, _zoom) {
			Uid = "pdf-mark:layer",
			IsHitTestVisible = false,
			Clip = new RectangleGeometry(new Rect(0, 0, visual.Root.Width, visual.Root.Height))
		});

		// Selection chrome appears only in drawing mode on the selected page. During a move the
		// preview copy is framed, so the frame follows the drag.
		if (!_drawing || _selectedMarkPage != page) return;
		PdfMark? selected = _gesturePage == page && _movingMark is not null ? _previewMark
			: slot.Marks.FirstOrDefault(mark => mark.Nm == _selectedMark);
		if (selected is null) return;
		Rect bounds = PdfMarkLayer.ViewBounds(slot, selected, _zoom);
		// The frame pads the mark by 6 on each side: 12 added to the size and 6 subtracted from
		// the offset.
		Rectangle frame = new() {
			Width = bounds.Width + 12,
			Height = bounds.Height + 12,
			StrokeThickness = 1.5,
			IsHitTestVisible = false
		};
		frame.SetResourceReference(Shape.StrokeProperty, StrAuto.Bn());
		PlaceShape(frame, bounds.Left - 6, bounds.Top - 6);
		// Corner handles and a delete button complete the selection. The handles
		// are presentation-only — the gesture is one drag anywhere on the mark.
		foreach (Point corner in new[] { bounds.TopLeft, bounds.TopRight, bounds.BottomLeft, bounds.BottomRight })
		{
			Border knob = new() {
				Width = 10, Height = 10,
				CornerRadius = new CornerRadius(3),
				Background = Brushes.White,
				BorderThickness = new Thickness(1.5),
				IsHitTestVisible = false
			};
			knob.SetResourceReference(Border.BorderBrushProperty, StrAuto.Bn());
			// The 10-unit knobs sit 3 units outside each corner: the left and top sides use -13 (3
			// plus the knob size), the right and bottom sides use +3.
			PlaceShape(knob, corner.X + (corner.X == bounds.Left ? -13 : 3), corner.Y + (corner.Y == bounds.Top ? -13 : 3));
		}
		Button trash = ToolsVisual.Button(UI.F(), DeleteDrawSelection, StrAuto.bd(), true);
		trash.Width = 28;
		trash.Height = 28;
		trash.Margin = new Thickness(0);
		trash.Padding = new Thickness(0);
		trash.Content = PageIcon(UI.Zs(), 14, 2.2);
		SetAccessibleName(trash, Strings.Tools_DeleteShape);
		Border lift = new() {
			Padding = new Thickness(3),
			CornerRadius = new CornerRadius(10),
			Child = trash,
			Effect = DrawShadow()
		};
		lift.SetResourceReference(Border.BackgroundProperty, StrAuto.aN());
		// The delete button floats above the frame's top-right corner.
		PlaceShape(lift, bounds.Right - 22, bounds.Top - 52);

		void PlaceShape(UIElement element, double left, double top)
		{
			// The shared Uid lets the next PaintDrawing find and remove this element.
			element.Uid = "pdf-mark:selection";
			Canvas.SetLeft(element, left);
			Canvas.SetTop(element, top);
			overlay.Children.Add(element);
		}
	}

	private void DeselectMark()
	{
		_selectedMark = null;
		_selectedMarkPage = -1;
		RefreshHighlights();
	}

	private void DeleteDrawSelection()
	{
		CancelDrawGesture();
		// Does nothing without a selection or while saving. The page and name are copied out
		// before DeselectMark clears them, and the removal goes through Edit like other changes.
		if (_selectedMark is not { } mark || _selectedMarkPage < 0 || _saving) return;
		int page = _selectedMarkPage;
		DeselectMark();
		Edit(() => _editor!.RemoveMark(page, mark));
	}

	// One gesture at a time: a second finger or a second button mid-draw must
	// not start a competing stroke, so only the page that owns the gesture
	// receives its moves and the capture acquired at press belongs solely to it.
	internal void DrawPointerDown(int page, Point point)
	{
		// A press is ignored outside drawing mode, without an editor, while saving, or while
		// another gesture holds _gesturePage.
		if (!_drawing || _editor is null || _saving || _gesturePage >= 0) return;
		FinishDrawText();
		Focus();
		_drawStart = point;
		_gesturePage = page;
		_drawPoints.Clear();
		_previewMark = null;
		_movingMark = null;
		PageSlot editSlot = _editor.Pages[page];
		if (_drawTool is PdfDrawTool.Text or PdfDrawTool.Rectangle or PdfDrawTool.Ellipse or PdfDrawTool.Line or PdfDrawTool.Arrow)
		{
			// LastOrDefault picks the topmost hit, the mark painted last; for these tools a press
			// on a mark grabs it for moving instead of drawing.
			PdfMark? selected = editSlot.Marks.LastOrDefault(mark => PdfMarkLayer.Hit(editSlot, mark, point, _zoom));
			_selectedMark = selected?.Nm;
			_selectedMarkPage = selected is null ? -1 : page;
			if (selected is not null)
				_previewMark = _movingMark = selected;
			else if (_drawTool == PdfDrawTool.Text)
			{
				// A text press on empty space gives the gesture up at once: the text box takes
				// over, so no capture is taken and no move follows.
				_gesturePage = -1;
				BeginDrawText(page, point);
				return;
			}
		}
		else
		{
			// Pen, highlighter and eraser never grab, so they clear any selection.
			_selectedMark = null;
			_selectedMarkPage = -1;
		}
		if (_drawTool == PdfDrawTool.Eraser)
			_editor.BeginMarkGesture();
		_pages[page].Root.CaptureMouse();
		// Applying the press point as a first move means a click without movement still gives a
		// preview or erases at that spot.
		DrawPointerMove(page, point, false);
	}

	// Holding shift while the drag is underway re-constrains on the way (every
	// move re-derives), so the user can discover it mid-gesture as well as
	// before pressing.
	internal void DrawPointerMove(int page, Point point, bool shift)
	{
		if (_gesturePage != page || _editor is null) return;
		PageSlot slot = _editor.Pages[page];
		// Clamping to the page size keeps strokes and moves inside the page even while capture
		// delivers points from outside it.
		point = new Point(Math.Clamp(point.X, 0, _pages[page].Root.Width), Math.Clamp(point.Y, 0, _pages[page].Root.Height));
		if (_movingMark is { } bounds)
		{
			PointF begin = PdfDrawState.FromView(slot, _drawStart, _zoom), current = PdfDrawState.FromView(slot, point, _zoom);
			// The move is one explicit edit at release; the live preview stays
			// in the overlay rather than bypassing undo.
			_previewMark = PdfDrawState.Move(bounds, new PointF(current.X - begin.X, current.Y - begin.Y));
		}
		else if (_drawTool == PdfDrawTool.Eraser)
		{
			PointF current = PdfDrawState.FromView(slot, point, _zoom);
			PointF previous = _drawPoints.LastOrDefault(current);
			// The eraser samples the segment every 3 / _zoom page units so fast drags leave no
			// gaps; at zoom 1 a 10-unit move gives ceil(10 / 3) = 4 steps. On the first move there
			// is no earlier point, so previous equals current and Math.Max gives 1 step.
			int steps = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(Math.Pow(current.X - previous.X, 2) + Math.Pow(current.Y - previous.Y, 2)) / (3 / _zoom)));
			for (int step = 1; step <= steps; step++)
				_editor.RemoveMarksAt(page, new PointF(
					previous.X + (current.X - previous.X) * step / steps,
					previous.Y + (current.Y - previous.Y) * step / steps), 4.5 / _zoom);
			_drawPoints.Add(current);
		}
		else
		{
			// Each move re-derives from _drawStart; straight tools keep only start and end, while
			// pen and highlighter append every point.
			point = PdfDrawState.Constrain(_drawTool, _drawStart, point, shift);
			// Only the straight tools keep just the two endpoints; a path grows.
			if (_drawTool is not (PdfDrawTool.Pen or PdfDrawTool.Highlighter)) _drawPoints.Clear();
			if (_drawPoints.Count == 0) _drawPoints.Add(PdfDrawState.FromView(slot, _drawStart, _zoom));
			_drawPoints.Add(PdfDrawState.FromView(slot, point, _zoom));
			_previewMark = PdfDrawState.Create(_drawTool, _drawPoints, DrawingColor, _drawWidth);
		}
		PaintDrawing(page, _pages[page]);
	}

	internal void DrawPointerUp(int page, Point point, bool shift = false)
	{
		if (_gesturePage != page || _editor is null) return;
		// The release point is applied as a final move so the last position counts. Gesture state
		// is cleared before Edit so that a repaint during the edit shows no leftover preview.
		DrawPointerMove(page, point, shift);
		PdfMark? preview = _previewMark, moved = _movingMark;
		_gesturePage = -1;
		_previewMark = _movingMark = null;
		_pages[page].Root.ReleaseMouseCapture();
		Edit(() =>
		{
			if (_drawTool == PdfDrawTool.Eraser)
			{
				_editor.EndMarkGesture(false);
				return;
			}
			// A pure tool click creates one ordinary mark. A grab replaces its
			// selected mark at release.
			if (preview is not null && moved is null)
				_editor.AddMark(page, preview);
			else if (preview is not null && moved is not null && moved != preview)
				_editor.ReplaceMark(page, preview);
		});
		RefreshHighlights();
	}

	private void CancelDrawGesture()
	{
		// With no gesture active the page is -1, so only the fields are reset: no eraser gesture
		// is ended and no capture is released.
		int page = _gesturePage;
		_gesturePage = -1;
		_previewMark = _movingMark = null;
		_drawPoints.Clear();
		if (page >= 0 && _drawTool == PdfDrawTool.Eraser) _editor?.EndMarkGesture(true);
		if (_pages.TryGetValue(page, out PageVisual? visual))
			visual.Root.ReleaseMouseCapture();
	}

	// Text is a field, not a stroke: shapes commit from a drag (press, stretch,
	// release), but text places its own box at the press point and waits there
	// for typing.
	private void BeginDrawText(int page, Point point)
	{
		// The page and press point are recorded with the box, and the colour is taken now, so
		// later steps know where the text belongs and in which colour.
		_textPage = page;
		_textStart = point;
		_textColor = DrawingColor;
		_drawText = new PdfDrawTextBox {
			MinWidth = 32,
			FontFamily = PdfMarkLayer.AnnotationFont,
			FontSize = 15 * _zoom,
			Foreground = PdfMarkLayer.Brush(_textColor),
			RenderTransform = new RotateTransform(
				_editor!.Pages[page].OriginalRotation + _editor.Pages[page].Rotation)
		};
		_drawText.SetResourceReference(FrameworkElement.StyleProperty, StrAuto.ZT());
		SetAccessibleName(_drawText, Strings.Tools_Text);
		Canvas.SetLeft(_drawText, point.X);
		Canvas.SetTop(_drawText, point.Y);
		_pages[page].Overlay.Children.Add(_drawText);
		// Focusing the box lets typing go straight into it without a second click.
		_drawText.Focus();
	}
}
