/*
 * Builds the options and result panels for the compression and Excel merge tools inside the tools
 * screen, and runs the Excel merge preview in the background. Compression shows one radio card per
 * compression level, and after a job it shows a card with the sizes, a pair of ratio bars and
 * buttons to open the output. The Excel controls edit `_excelOptions`, and every change goes
 * through QueueExcelPreview. That method cancels the previous `_excelWork` token, clears
 * `_excelPreview` and starts LoadExcelPreviewAsync. A finished preview is applied only while its
 * token is still the current one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pictures;
using MeldeRio.Windows.Office.Word;
using WinForms = System.Windows.Forms;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen : UserControl, IDisposable
{
	private readonly ToolsHost _host;
	private readonly JobRunner _runner;
	/// <summary>
	/// Null while a preview is pending or was dropped; LoadExcelPreviewAsync sets it once a run
	/// finishes under the current token.
	/// </summary>
	private MeldeRio.Windows.Office.Excel.ExcelMergePreview _excelPreview;
	/// <summary>
	/// Created by ExcelControls, so QueueExcelPreview reaches it through null-conditionals in case
	/// it does not exist yet.
	/// </summary>
	private StackPanel _excelPreviewPanel;
	/// <summary>
	/// True from queuing until the preview arrives, but only when every input was read without
	/// error.
	/// </summary>
	private bool _excelPreviewBusy;
	private const string ReorderFormat = "MeldeRio.Office.ToolInput";
	private bool _disposed;
	private InsertionAdorner _insertion;
	private bool _thumbnailsQueued;
	private Border _mergeResultCard;
	private WrapPanel _splitPreview;
	private int _convertTarget;
	private bool _fromIsland;
	private WordMergeMode _wordMode;
	private int _loading;
	private string _folder;
	private string _mergeName;
	private int _pageMode;
	private SplitPdfMode _splitMode;
	private TextBlock _validation;
	private TextBlock _outputCount;
	private WrapPanel _pageTiles;
	private int _selectedCount;
	private bool _valid;

	private void CompressionControls()
	{
		var label = ToolsVisual.Text(Strings.Tools_CompressLevel, 13, "SecondaryText", FontWeights.SemiBold);
		label.Margin = new Thickness(4, 4, 0, 10);
		OptionsPanel.Children.Add(label);

		// Five columns alternate star width and a 10-pixel gap, so `(int)level * 2` puts levels 0,
		// 1 and 2 into columns 0, 2 and 4.
		var group = new LevelGroup { Margin = new Thickness(0, 0, 0, 14) };
		AutomationProperties.SetName(group, Strings.Tools_CompressLevel);
		for (var column = 0; column < 5; column++)
		{
			group.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = column % 2 == 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(10)
			});
		}

		foreach (var level in Enum.GetValues<PdfCompressionLevel>())
		{
			var panel = new StackPanel();
			panel.Children.Add(ToolsVisual.Text(CompressionPresentation.Name(level), 15, "PrimaryText", FontWeights.SemiBold));
			string body;
			string size;
			string reduced;
			if (IsPictureTool)
			{
				(body, size, reduced) = PictureLevel(level);
			}
			else
			{
				// Every level other than Light and Medium falls to the strong hint.
				body = level switch
				{
					PdfCompressionLevel.Light => Strings.Tools_CompressLightHint,
					PdfCompressionLevel.Medium => Strings.Tools_CompressMediumHint,
					_ => Strings.Tools_CompressStrongHint
				};
				// A null size means the PDF card gets no size line, and the help text at 115
				// leaves it out too.
				size = null;
				reduced = $"≈ −{CompressionPresentation.Percent(level)} %";
			}

			var text = ToolsVisual.Text(body, 12.5, "SecondaryText", null);
			text.LineHeight = 18.125;
			text.Margin = new Thickness(0, 4, 0, 4);
			panel.Children.Add(text);
			if (size != null)
			{
				var sizeText = ToolsVisual.Text(size, 12, "AccentBreathe", FontWeights.SemiBold);
				Typography.SetNumeralAlignment(sizeText, FontNumeralAlignment.Tabular);
				sizeText.Margin = new Thickness(0, 0, 0, 4);
				panel.Children.Add(sizeText);
			}

			panel.Children.Add(ToolsVisual.Text(reduced, 12, "AccentCore", FontWeights.Bold));

			var button = new RadioButton
			{
				Content = panel,
				GroupName = "CustomerChoice",
				IsChecked = level == _compressionLevel
			};
			button.SetResourceReference(StyleProperty, "CustomerChoice");
			AutomationProperties.SetName(button, CompressionPresentation.Name(level));
			AutomationProperties.SetHelpText(button, body + ". " + (size == null ? "" : size + ". ") + reduced);
			// Checking a card records its level and refreshes the action state; the shared group
			// name keeps one card checked.
			button.Checked += (_, _) => { _compressionLevel = level; UpdateAction(); };
			Grid.SetColumn(button, (int)level * 2);
			group.Children.Add(button);
		}

		OptionsPanel.Children.Add(group);
		if (IsPictureTool)
		{
			PictureNotes();
		}
	}

	private void CompressionResult(OfficeJob job)
	{
		var result = (CompressResult)job.Result!;
		// The level comes from picture options or else from a cast to PDF options, so any other
		// options type throws here.
		var level = job.Options is CompressPictureOptions picture ? picture.Level : ((CompressPdfOptions)job.Options).Level;
		// Only the first input is named in the texts.
		var name = Path.GetFileName(job.Inputs[0])!;
		var panel = new StackPanel { Margin = new Thickness(20) };

		var header = new DockPanel();
		var mark = ToolsVisual.Icon(result.KeptOriginal ? ToolsKeys.CheckHollow : ToolsKeys.DownloadArrow, 18,
			result.KeptOriginal ? "AccentCore" : "Success", 18, result.KeptOriginal ? 2 : 2.4);
		mark.Background = Brushes.Transparent;
		((FrameworkElement)mark.Child).Width = 18;
		((FrameworkElement)mark.Child).Height = 18;
		mark.Margin = new Thickness(0, 0, 8, 0);
		header.Children.Add(mark);
		header.Children.Add(ToolsVisual.Text(
			result.KeptOriginal
				? IsPictureTool ? Strings.Tools_PictureNoGain : Strings.Tools_CompressNoGain
				: Strings.Format(IsPictureTool ? Strings.Tools_PictureSmaller : Strings.Tools_CompressSmaller, name),
			15, result.KeptOriginal && IsPictureTool ? "AccentCore" : "PrimaryText", FontWeights.SemiBold));
		panel.Children.Add(header);

		if (result.KeptOriginal)
		{
			Sentence(ToolsVisual.Text(IsPictureTool ? PictureNoGain(name, result.Before) : CompressionPresentation.NoGain(name, result.Before, level), 13));
		}
		else
		{
			// Saved share, rounded: Before 2,000,000 and After 500,000 bytes give 100 × 1,500,000
			// / 2,000,000 = 75.
			var numbers = ToolsVisual.Text(
				Strings.Format(Strings.Tools_CompressSize, ToolsVisual.Size(result.Before), ToolsVisual.Size(result.After), Math.Round(100.0 * (result.Before - result.After) / result.Before)),
				28, "PrimaryText", FontWeights.ExtraBold);
			Typography.SetNumeralAlignment(numbers, FontNumeralAlignment.Tabular);
			// Squeezes the large figures to 97 % width without changing their height.
			numbers.LayoutTransform = new ScaleTransform(0.97, 1);
			Sentence(numbers);

			if (IsPictureTool)
			{
				var line = PictureResultLine(result.UsedLevel);
				if (line != null)
				{
					var detail = ToolsVisual.Text(line, 13, "AccentBreathe", FontWeights.SemiBold);
					Typography.SetNumeralAlignment(detail, FontNumeralAlignment.Tabular);
					Sentence(detail);
				}
			}

			// An empty string from UsedLevel means no extra line is added.
			var used = CompressionPresentation.UsedLevel(level, result.UsedLevel);
			if (used.Length > 0)
			{
				Sentence(ToolsVisual.Text(used, 13));
			}
			// After/Before sets the second bar: 500,000 / 2,000,000 draws it at a quarter of the
			// full bar.
			Sentence(SizeBars(panel, (double)result.After / result.Before));

			// Single throws unless the job produced exactly one output.
			var output = job.Outputs.Single();
			// With no output folder the tool's own saved text is used, otherwise the folder
			// variant; both get the file name and directory.
			Sentence(ToolsVisual.Text(
				Strings.Format(job.OutputFolder == null
					? IsPictureTool ? Strings.Tools_PictureSaved : Strings.Tools_CompressSaved
					: Strings.Tools_CompressSavedFolder, Path.GetFileName(output), Path.GetDirectoryName(output)),
				13));

			var actions = new WrapPanel();
			actions.Children.Add(ToolsVisual.Button(Strings.Tools_Open, () => ToolsVisual.Launch(output, false), "CardSurface", false));
			actions.Children.Add(ToolsVisual.Button(Strings.Tools_ShowFolder, () => ToolsVisual.Launch(output, true), "AccentLight", false));
			Sentence(actions);

			AddSpentLine(panel, job);
		}

		var card = ToolsVisual.Card(panel);
		AutomationProperties.SetLiveSetting(card, AutomationLiveSetting.Polite);
		OptionsPanel.Children.Add(card);

		// Local helper that appends each line to the card's panel in call order.
		void Sentence(UIElement line)
		{
			panel.Children.Add(line);
		}
	}

	/// <summary>The bar behind the two sizes: the full span, then the part it now takes.</summary>
	private static StackPanel SizeBars(FrameworkElement owner, double ratio)
	{
		// The width starts at 420 and follows the owner's width, never going above 420.
		var bars = new StackPanel { Width = 420, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
		owner.SizeChanged += (_, _) => bars.Width = Math.Min(420, owner.ActualWidth);
		// The first bar is always full (share 1.0) and the second is filled to the ratio.
		foreach (var share in new[] { 1.0, ratio })
		{
			var fill = new Border { CornerRadius = new CornerRadius(4), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
			fill.SetResourceReference(BackgroundProperty, "AccentCore");
			// Only the second track gets a 6-pixel top gap.
			var track = new Border { Height = 8, CornerRadius = new CornerRadius(4), Child = fill, Margin = new Thickness(0, bars.Children.Count == 0 ? 0 : 6, 0, 0) };
			track.SetResourceReference(BackgroundProperty, "DividerColor");
			// The fill is resized whenever its track is: a 420-wide track at share 0.25 gets a
			// 105-wide fill.
			track.SizeChanged += (_, _) => fill.Width = track.ActualWidth * share;
			bars.Children.Add(track);
		}
		return bars;
	}

	private static async Task ReadExcelAsync(ToolInput input)
	{
		// One file never waits on another file's first read; the preview
		// below does the real cross-file work once every file has been read.
		var preview = await ExcelMerger.PreviewAsync(new[] { input.Path });
		// Single throws if the one-path preview does not yield exactly one file; the error is
		// cleared only after a successful read.
		input.Workbook = preview.Files.Single();
		input.Error = null;
	}

	private void ExcelLabel(string text, StackPanel panel)
	{
		var label = ToolsVisual.Text(text, 13, "SecondaryText", FontWeights.SemiBold);
		label.Margin = new Thickness(4, 4, 0, 10);
		panel.Children.Add(label);
	}

	/// <summary>
	/// How two workbooks become one: each sheet kept on its own, or
	/// every workbook laid out beneath the sheet before it.
	/// </summary>
	private void ExcelControls()
	{
		ExcelLabel(Strings.Tools_ExcelHow, OptionsPanel);
		// Two equal star columns with a 10-pixel gap; each mode is placed at `(int)mode * 2`, so
		// columns 0 and 2.
		var group = new LevelGroup { Margin = new Thickness(0, 0, 0, 14) };
		AutomationProperties.SetName(group, Strings.Tools_ExcelHow);
		group.ColumnDefinitions.Add(new ColumnDefinition());
		group.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
		group.ColumnDefinitions.Add(new ColumnDefinition());
		foreach (var mode in Enum.GetValues<ExcelMergeMode>())
		{
			var title = mode == ExcelMergeMode.KeepSheets ? Strings.Tools_ExcelKeep : Strings.Tools_ExcelStack;
			var body = mode == ExcelMergeMode.KeepSheets ? Strings.Tools_ExcelKeepHint : Strings.Tools_ExcelStackHint;
			var content = new StackPanel();
			content.Children.Add(ToolsVisual.Text(title, 15, "PrimaryText", FontWeights.SemiBold));
			var text = ToolsVisual.Text(body, 12.5, "SecondaryText", null);
			text.LineHeight = 18.125;
			text.Margin = new Thickness(0, 4, 0, 0);
			content.Children.Add(text);
			var button = new RadioButton { Content = content, GroupName = "Workbook merge order", IsChecked = _excelOptions.Mode == mode };
			button.SetResourceReference(StyleProperty, "CustomerChoice");
			AutomationProperties.SetName(button, title);
			AutomationProperties.SetHelpText(button, body);
			// The with-expression makes a copy carrying the new mode, then the preview is
			// requeued.
			button.Checked += (_, _) => { _excelOptions = _excelOptions with { Mode = mode }; QueueExcelPreview(); };
			// Left or Right moves focus to the first mode that differs from this one and marks the
			// key as handled.
			button.PreviewKeyDown += (_, e) =>
			{
				if (e.Key is Key.Left or Key.Right)
				{
					FocusExcelMode(Enum.GetValues<ExcelMergeMode>().First(other => other != mode));
					e.Handled = true;
				}
			};
			Grid.SetColumn(button, (int)mode * 2);
			group.Children.Add(button);
		}
		OptionsPanel.Children.Add(group);

		// The header-row and source-column options are built only when the current mode is not
		// KeepSheets at the moment the controls are built.
		if (_excelOptions.Mode != ExcelMergeMode.KeepSheets)
		{
			var option = new StackPanel();
			var spin = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
			var value = ToolsVisual.Text(_excelOptions.HeaderRow.ToString(CultureInfo.CurrentCulture), 13, "PrimaryText", FontWeights.Bold);
			value.MinWidth = 26;
			value.TextAlignment = System.Windows.TextAlignment.Center;
			Typography.SetNumeralAlignment(value, FontNumeralAlignment.Tabular);
			void change(int to)
			{
				// Out-of-range values are clamped, and an unchanged value does nothing: at 0,
				// pressing less asks for −1, which clamps back to 0, so no preview is queued.
				to = Math.Clamp(to, 0, 1_048_575);
				if (to != _excelOptions.HeaderRow)
				{
					_excelOptions = _excelOptions with { HeaderRow = to };
					value.Text = to.ToString(CultureInfo.CurrentCulture);
					QueueExcelPreview();
				}
			}
			var less = ToolsVisual.Button(Strings.Tools_ExcelLess, () => change(_excelOptions.HeaderRow - 1), "AccentLight", true);
			var more = ToolsVisual.Button(Strings.Tools_ExcelMore, () => change(_excelOptions.HeaderRow + 1), "AccentLight", true);
			foreach (var control in new[] { less, more }) { control.Width = 28; control.Height = 28; control.Padding = new Thickness(0); control.Margin = new Thickness(0); }
			AutomationProperties.SetName(less, Strings.Tools_ExcelHeader + Strings.Tools_ExcelLess);
			AutomationProperties.SetName(more, Strings.Tools_ExcelHeader + Strings.Tools_ExcelMore);
			spin.Children.Add(less); spin.Children.Add(value); spin.Children.Add(more);
			// Down subtracts one and Up adds one; any other key adds zero, which change ignores.
			spin.PreviewKeyDown += (_, e) => change(_excelOptions.HeaderRow + (e.Key == Key.Down ? -1 : e.Key == Key.Up ? 1 : 0));
			var frame = new Border { Child = spin, Padding = new Thickness(2), CornerRadius = new CornerRadius(18), VerticalAlignment = System.Windows.VerticalAlignment.Center };
			frame.SetResourceReference(BackgroundProperty, "DividerColor");
			AddOption(option, Strings.Tools_ExcelHeader, Strings.Tools_ExcelHeaderHint, frame);
			var toggle = new System.Windows.Controls.CheckBox { IsChecked = _excelOptions.SourceColumn };
			toggle.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			toggle.SetResourceReference(StyleProperty, "LayoutSwitch");
			AutomationProperties.SetName(toggle, Strings.Tools_ExcelAddSource);
			// The toggle's checked state is copied into the options, and the preview is requeued.
			toggle.Click += (_, _) => { _excelOptions = _excelOptions with { SourceColumn = toggle.IsChecked == true }; QueueExcelPreview(); };
			AddOption(option, Strings.Tools_ExcelAddSource, Strings.Tools_ExcelSourceHint, toggle);
			OptionsPanel.Children.Add(ToolsVisual.Card(option));
		}
		_excelPreviewPanel = new StackPanel();
		// A polite live region, so screen readers hear the loading text and the preview as they
		// replace each other.
		AutomationProperties.SetLiveSetting(_excelPreviewPanel, AutomationLiveSetting.Polite);
		OptionsPanel.Children.Add(_excelPreviewPanel);
		// The save name belongs with the workbook result, after the preview.
		var save = new StackPanel();
		AddOption(save, Strings.Tools_FileName, "", NameField());
		_validation = ToolsVisual.Text("", 13, "AttentionRust");
		_validation.Margin = new Thickness(20, 0, 20, 10);
		save.Children.Add(_validation);
		OptionsPanel.Children.Add(ToolsVisual.Card(save));
		// Starts the first preview as soon as the controls exist.
		QueueExcelPreview();
	}

	private void FocusExcelMode(ExcelMergeMode mode)
	{
		var group = OptionsPanel.Children.OfType<LevelGroup>().FirstOrDefault();
		// If no LevelGroup exists, the null-conditional gives null and nothing is focused; a mode
		// index past the buttons makes ElementAt throw.
		if (group?.Children.OfType<RadioButton>().ElementAt((int)mode) is var button && button != null)
		{
			button.Focus();
		}
	}

	private void QueueExcelPreview()
	{
		// Cancelling the old source makes a running preview stop or be discarded, and the new
		// source's token becomes the one LoadExcelPreviewAsync checks.
		_excelWork.Cancel();
		_excelWork.Dispose();
		_excelWork = new CancellationTokenSource();
		// The stale preview is cleared before RenderMergeResult(false) runs, so that call sees no
		// preview.
		_excelPreview = null;
		RenderMergeResult(false);
		foreach (var input in State.Inputs)
		{
			input.PreviewError = null;
		}
		// With three inputs where one has an Error, nothing is marked busy and no loading text
		// appears, yet the load below still starts.
		_excelPreviewBusy = State.Inputs.Count > 0 && State.Inputs.All(file => file.Error == null);
		_excelPreviewPanel?.Children.Clear();
		if (_excelPreviewBusy)
		{
			_excelPreviewPanel?.Children.Add(ToolsVisual.Text(Strings.Tools_Loading, 13, "SecondaryText"));
		}
		UpdateAction();
		// The running task is kept in PreviewLoading.
		PreviewLoading = LoadExcelPreviewAsync(_excelWork.Token);
	}

	private async Task LoadExcelPreviewAsync(CancellationToken token)
	{
		// Paths and options are captured before the await, so later edits do not change this run.
		var paths = State.Inputs.Select(file => file.Path).ToArray();
		var options = _excelOptions;
		MeldeRio.Windows.Office.Excel.ExcelMergePreview preview;
		try
		{
			// The preview work runs on the thread pool, with the token passed both to the merger
			// and to Task.Run.
			preview = await Task.Run(() => ExcelMerger.PreviewAsync(paths, options, token), token);
		}
		catch (OperationCanceledException)
		{
			// A cancelled run returns without touching any state.
			return;
		}
		// A newer QueueExcelPreview has replaced `_excelWork`, so this result is stale and is
		// dropped.
		if (token != _excelWork.Token)
		{
			return;
		}
		// Store the preview and clear busy first, so the render and update calls that follow see
		// the finished state.
		_excelPreview = preview;
		_excelPreviewBusy = false;
		RenderMergeResult();
		UpdatePreview();
		UpdateAction();
	}

}
