/*
 * Hosts the office tools page: one job runner with every tool, a Home screen, a to-PDF screen, one
 * shared screen per other tool id, a PDF workspace for the split, extract and organize modes, and
 * a jobs drawer. Open routes a tool id and optional files to the matching screen, moving the
 * single page header and jobs button onto it. Premium tools go through FreeToolUses checks before
 * opening or running, and a successful batch spends at most one free use. Runner events fan out to
 * every screen, the running count, a live region and a toast or notification. Dispose stops
 * everything and exposes the teardown as Shutdown, which application exit waits on for up to a
 * minute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class ToolsHost : UserControl, IToolsHost, IDisposable, IAsyncDisposable
{
	/// <summary>
	/// Bounds both the blocking wait in OnExit and the async wait in DisposeAsync; past it OnExit
	/// records a timeout failure.
	/// </summary>
	private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(60);
	private readonly Action<string, string> _notify;
	private readonly EngineLocator _locator;
	private readonly JobRunner _runner;
	private readonly ToolsHome _home;
	private readonly ToPdfScreen _pdf;
	private readonly Dictionary<string, PdfToolsScreen> _pdfTools;
	private readonly JobsDrawer _drawer;
	private readonly PdfWorkspace _workspace;
	private readonly DockPanel _jobsHeader;
	/// <summary>
	/// Ids of jobs whose end was already announced, so a Done or Failed job raised again is not
	/// repeated; an id is dropped when its job returns to Waiting, so a re-run announces again.
	/// </summary>
	private readonly HashSet<Guid> _announced = [];
	private readonly DispatcherTimer _toastTimer;
	/// <summary>
	/// Kept in a field so the same delegate instance can be removed from FreeToolUses.Changed and
	/// Plan.Changed in Dispose.
	/// </summary>
	private readonly Action _usesChanged;
	private readonly Action<string>? _telemetry;
	private string? _toolId;
	private bool _disposed;
	/// <summary>
	/// Files dropped while a tool without its own screen is shown; later drops are appended without
	/// case-insensitive duplicates.
	/// </summary>
	private string[] _placeholderFiles = [];
	/// <summary>
	/// Batch ids that already spent a free use; HashSet.Add returning false stops a second spend
	/// for other jobs of the same batch, and Retry skips the question for them.
	/// </summary>
	private readonly HashSet<Guid> _spent = [];

	/// <summary>
	/// Completed until Dispose replaces it with the background teardown task.
	/// </summary>
	internal Task Shutdown { get; private set; } = Task.CompletedTask;

	public ToolsHost(
		Action<string, string> notify,
		EngineLocator? locator = null,
		Action<string>? telemetry = null,
		string? dataFolder = null)
	{
		InitializeComponent();
		_notify = notify;
		_locator = locator ?? new EngineLocator();
		_telemetry = telemetry;
		// Subscribed only when a handler is given; the teardown in Dispose removes the same
		// delegate.
		if (_telemetry is not null)
			OfficeTelemetry.Emitted += _telemetry;
		// Cleanup starts at once; without a data folder Recovery is already complete, so the
		// teardown does not wait on it.
		Recovery = dataFolder is null ? Task.CompletedTask : OfficeRecovery.CleanupAsync(dataFolder);
		// The runner is handed this control's dispatcher as its synchronization context; the job
		// handlers below update controls without marshalling themselves.
		_runner = new JobRunner([
			new ToPdfTool(_locator),
			new PicturesToPdfTool(),
			new PdfToPicturesTool(),
			new MergePdfTool(),
			new SplitPdfTool(),
			new ExtractPdfTool(),
			new CompressPdfTool(),
			new ConvertPictureTool(),
			new CompressPictureTool(),
			new MergeExcelTool(_locator),
			new MergeWordTool(_locator),
			new PdfToWordTool(_locator)
		], new DispatcherSynchronizationContext(Dispatcher));

		_home = new ToolsHome(this);
		_pdf = new ToPdfScreen(this, _runner, _locator);
		// Each listed id gets its own screen sharing the one runner; an id that is neither here,
		// ToPdf, nor a workspace mode falls to the placeholder in OpenAsync.
		_pdfTools = new[]
		{
			ToolIds.PicturesToPdf,
			ToolIds.PdfToPictures,
			ToolIds.MergePdf,
			ToolIds.SplitPdf,
			ToolIds.CompressPdf,
			ToolIds.ConvertPicture,
			ToolIds.CompressPicture,
			ToolIds.MergeExcel,
			ToolIds.MergeWord,
			ToolIds.PdfToWord
		}.ToDictionary(id => id, id => new PdfToolsScreen(this, _runner, id));
		_drawer = new JobsDrawer(_runner, () => ToggleDrawer(false));
		// Captured before the first Open moves the button, so it stays the header row where
		// non-workspace tools put the jobs button back.
		_jobsHeader = (DockPanel)JobsButton.Parent;
		// The first callback returns to Home, the second switches to another tool by id.
		_workspace = new PdfWorkspace(() => Open(null, null, false), id => Open(id, null, false));
		// Extraction runs only if AllowRunAsync agrees; the job is queued as ExtractPages with the
		// workspace document as its only input and the chosen output's folder as target.
		_workspace.ExtractRequested = async (options, output) =>
		{
			if (await AllowRunAsync(ToolIds.ExtractPdf))
				_runner.Enqueue(ToolIds.ExtractPages, [new[] { _workspace.DocumentPath! }], Path.GetDirectoryName(output)!, options);
		};
		// Organizing is gated by the same ExtractPdf free-use check as extracting.
		_workspace.OrganizeAllowed = () => AllowRunAsync(ToolIds.ExtractPdf);
		// Posted with BeginInvoke so OnUsesChanged touches controls on the UI thread whichever
		// thread raises the events.
		_usesChanged = () => Dispatcher.BeginInvoke(OnUsesChanged);
		FreeToolUses.Changed += _usesChanged;
		Plan.Changed += _usesChanged;
		DrawerSlot.Content = _drawer;
		_toastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
		_toastTimer.Tick += (_, _) => HideToast();
		_runner.JobChanged += OnJobChanged;
		_runner.JobRemoved += OnJobRemoved;
		_runner.BatchBlocked += OnBatchBlocked;
		// Application.Current can be null; only with an application does exit trigger Dispose and
		// the bounded wait.
		if (System.Windows.Application.Current is { } app)
			app.Exit += OnExit;
		// Shows Home at once so a screen, header and heading exist from construction.
		Open(null, null, false);
	}

	/// <summary>Raised when the user accepts the invitation to get premium
	/// after the free uses of a tool have run out.</summary>
	internal Action? PremiumRequested { get; init; }

	public bool IsPdfWorkspace => _toolId is ToolIds.Split or ToolIds.ExtractPdf or ToolIds.OrganizePdf;

	public Task<bool> ConfirmLeaveAsync() => _workspace.ConfirmLeaveAsync();

	public bool HasUnsavedPdfChanges => _workspace.HasUnsavedChanges;

	public void ClosePdfDocument() => _workspace.DiscardAndClose();

	internal PdfSharing PdfSharing
	{
		init => _workspace.Sharing = value;
	}

	internal bool WordEngineAvailable => !_disposed && _locator.Best(OfficeFamily.Word) is not null;

	/// <summary>Completes once the folders left behind by a previous run
	/// have been cleaned up.</summary>
	internal Task Recovery { get; }

	/// <summary>
	/// Fire-and-forget entry for buttons and callbacks; an exception from OpenAsync escapes to the
	/// dispatcher's synchronization context.
	/// </summary>
	public async void Open(string? toolId, IReadOnlyList<string>? files, bool start)
		=> await OpenAsync(toolId, files, start);

	private async Task OpenAsync(string? toolId, IReadOnlyList<string>? files, bool start)
	{
		// After Dispose nothing is opened or moved.
		if (_disposed) return;

		/* A premium tool is checked with the server before it opens while
		   free uses are limited. Going Home only refreshes a stale answer. */
		if (toolId is null)
			_ = FreeToolUses.RefreshIfStaleAsync();
		else if (FreeToolUses.IsPremiumTool(toolId) && FreeToolUses.Limited)
			if (!await MayOpenAsync(toolId, files)) return;

		// The target's workspace flag; IsPdfWorkspace still describes the current screen until
		// _toolId is set below.
		bool workspace = toolId is ToolIds.Split or ToolIds.ExtractPdf or ToolIds.OrganizePdf;

		/* Leaving the PDF workspace for any other screen closes its
		   document once the user confirms; moving between its modes
		   keeps the loaded file. */
		if (IsPdfWorkspace && !workspace)
		{
			// Declining keeps the user in the workspace with _toolId unchanged.
			if (!await _workspace.ConfirmLeaveAsync())
			{
				_workspace.Relocalize(); // rebuild the mode text for the current language
				return;
			}

			_workspace.CloseDocument();
		}

		// Set only after the premium and leave checks have both passed.
		_toolId = toolId;
		// A WPF element can have only one parent, so the button is detached before it is placed
		// again.
		if (JobsButton.Parent is Panel oldHeader)
			oldHeader.Children.Remove(JobsButton);

		/* The jobs button is one instance shared by every screen: it sits
		   in the header row, or on the workspace's own bar. */
		_workspace.SetJobsButton(null);
		// Home gets no jobs button, since neither branch inserts it when toolId is null.
		if (workspace)
			_workspace.SetJobsButton(JobsButton);
		else if (toolId is not null)
			_jobsHeader.Children.Insert(0, JobsButton);

		HomeLocal.Visibility = toolId is null ? Visibility.Visible : Visibility.Collapsed;
		(Window.GetWindow(this) as MeldeRio.Windows.App.Views.MainWindow)?.SetPdfWorkspace(workspace);

		// The page header is likewise detached so the chosen screen can host it.
		if (PageHeader.Parent is Panel oldParent)
			oldParent.Children.Remove(PageHeader);

		if (toolId is null)
		{
			Screen.Content = _home;
			_home.AddHeader(PageHeader);
			if (files is not null)
				_home.AddFiles(files, replace: true);
		}
		else if (toolId == ToolIds.ToPdf)
		{
			Screen.Content = _pdf;
			_pdf.AddHeader(PageHeader);
			if (files is not null) _pdf.AddFiles(files);
			_pdf.CheckEngines();
		}
		else if (workspace)
		{
			Screen.Content = _workspace;
			_workspace.SetMode(toolId);
			_workspace.Open(files);
		}
		else if (_pdfTools.TryGetValue(toolId, out var other))
		{
			Screen.Content = other;
			other.AddHeader(PageHeader);
			if (files is not null)
				other.AddFiles(files, start || toolId is ToolIds.ConvertPicture or ToolIds.CompressPicture);
		}
		else
		{
			// A null file list becomes empty, replacing any earlier placeholder files.
			_placeholderFiles = files?.ToArray() ?? [];
			ShowPlaceholder();
		}

		RelocalizeHeader();
		Heading.Focusable = true;
		// The heading's accessible name joins the page title and the current tool name.
		AutomationProperties.SetName(Heading, Strings.Tools_Title + ": " + Heading.Text);
		// Focus waits for Loaded priority so the new content exists, and is skipped when the
		// window is not active.
		Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
		{
			if (Window.GetWindow(this)?.IsActive != true) return;
			if (workspace) _workspace.Focus();
			else Heading.Focus();
		});

		// The workspace is shown without the enter animation the other screens get.
		if (!workspace)
			ToolsVisual.Enter((FrameworkElement)Screen.Content, offsetY: 12, duration: 500);

		/* A start request on the to-PDF screen converts the dropped files at once,
		   with the default settings, next to their originals. */
		if (start && toolId is ToolIds.ToPdf)
			_pdf.Start(useDefaults: true);

		// The pattern A or B or C binds tighter than &&, so start must be true for any of the
		// three tools.
		if (start && toolId is ToolIds.CompressPdf or ToolIds.CompressPicture or ToolIds.PdfToWord)
		{
			/* These screens start once they have finished loading. */
			var compress = _pdfTools[toolId];
			// Starting before the screen finishes loading is avoided by awaiting Loading first.
			await compress.Loading;
			await compress.StartAsync(true);
		}
	}

	private async Task<bool> MayOpenAsync(string tool, IReadOnlyList<string>? files)
	{
		var check = FreeToolUses.CheckAsync(tool);
		// The ring only appears if the check is slow. Example: done at 120ms shows nothing; done
		// at 350ms shows the ring from about 300ms and holds it until about 700ms, 400ms after it
		// appeared.
		if (await Task.WhenAny(check, Task.Delay(300)) != check && !_disposed)
		{
			/* A check that misses the 300ms bound shows a ring on Home,
			   kept up for at least 400ms so it does not just flash. */
			var shown = Stopwatch.StartNew();
			_home.SetChecking(tool, true);
			Mouse.OverrideCursor = Cursors.AppStarting;
			try
			{
				await check;
				if (shown.ElapsedMilliseconds < 400)
					await Task.Delay(400 - (int)shown.ElapsedMilliseconds);
			}
			finally
			{
				Mouse.OverrideCursor = null;
				_home.SetChecking(tool, false);
			}
		}

		// Awaiting the finished task again yields its result, or rethrows its exception.
		ToolAccess access = await check;
		/* The window can close during the request; nothing opens then. */
		if (access == ToolAccess.Available || _disposed) return !_disposed;

		/* In the viewer the opened document stays where it is; elsewhere
		   Home is shown behind the notice, with the picked files kept. */
		bool inViewer = tool == ToolIds.ExtractPdf && files is null && IsPdfWorkspace;
		// Going Home passes a null tool id, so OpenAsync does not re-enter this check.
		if (!inViewer && _toolId is not null)
			await OpenAsync(null, files, false);
		else if (!inViewer && files is not null)
			_home.AddFiles(files, replace: true);

		// The result is true only when an offline notice was accepted and a fresh check then
		// reported the tool available.
		bool opened = await InviteAsync(tool, access, inViewer);
		if (!opened && inViewer)
			_workspace.Relocalize(); // the invite replaced the header's status with its own sentence
		return opened;
	}

	/// <summary>Asks before a premium tool runs while free uses are limited,
	/// showing the offline or used-up notice where it applies.</summary>
	internal async Task<bool> AllowRunAsync(string tool)
	{
		// Non-premium tools, or a plan without limits, run without any question.
		if (!FreeToolUses.IsPremiumTool(tool) || !FreeToolUses.Limited) return true;
		if (FreeToolUses.Offline) return await InviteAsync(tool, ToolAccess.Offline, false);
		// A tool with uses left runs without a dialog; a used-up one shows the used-up notice,
		// whose acceptance still returns false.
		return !FreeToolUses.IsUsedUp(tool) || await InviteAsync(tool, ToolAccess.UsedUp, false);
	}

	private async Task<bool> InviteAsync(string tool, ToolAccess access, bool inViewer)
	{
		// Repeats only after an accepted offline notice whose recheck is still not Available; a
		// recheck answering UsedUp turns the next pass into the used-up notice.
		while (access != ToolAccess.Available && !_disposed)
		{
			/* The notice says what waits: the opened file in the viewer, or
			   the files picked on Home; on other pages it names none. */
			IReadOnlyList<string> kept = inViewer ? [] : _toolId is null ? _home.Files : [];
			string? keptLine = inViewer && _workspace.DocumentPath is { } opened
				? Strings.Format(Strings.Tools_InviteKeptView, Path.GetFileName(opened))
				: kept.Count == 1 ? Strings.Format(Strings.Tools_InviteKept, Path.GetFileName(kept[0]))
				: kept.Count > 1 ? Strings.Format(Strings.Tools_InviteKeptMany, kept.Count)
				: null;

			/* The pick on Home is kept behind the notice. */
			if (_toolId is null) _home.KeepFiles();

			var notice = new ToolInviteDialog(Window.GetWindow(this)!, tool, access == ToolAccess.Offline, keptLine);
			notice.ShowDialog();
			if (!notice.Accepted) return false;

			/* Accepting the used-up notice leads to the premium page. */
			if (access == ToolAccess.UsedUp)
			{
				PremiumRequested?.Invoke();
				return false;
			}

			/* Accepting the offline notice asks the server again. */
			access = await FreeToolUses.CheckAsync(tool);
		}

		return !_disposed;
	}

	/// <summary>A re-run is a run, so it pays like one, with the same notices.</summary>
	internal async void Retry(OfficeJob job)
	{
		/* A batch that already spent its free use is neither asked nor charged again. */
		bool free = _spent.Contains(job.BatchId) || await AllowRunAsync(job.ToolId == ToolIds.ExtractPages ? ToolIds.ExtractPdf : job.ToolId);
		// The job retries only when its batch already paid or the check allows a new run;
		// ExtractPages jobs are asked under ExtractPdf.
		if (free) _runner.Retry(job.Id);
	}

	/// <summary>
	/// True only while uses are limited, which decides whether the toast shows the free-use line.
	/// </summary>
	internal bool SpentFree(Guid batch) => _spent.Contains(batch) && FreeToolUses.Limited;

	/// <summary>
	/// Refreshes the premium state of every screen after the free-use count or plan changes.
	/// </summary>
	private void OnUsesChanged()
	{
		if (_disposed) return;
		_home.UpdatePremium();
		foreach (var pdf in _pdfTools.Values)
			pdf.UpdatePremium();
		_workspace.UpdatePremium();
	}

	/// <summary>
	/// Builds a page for tools without a screen: the header above a coming-soon line, capped at 760
	/// wide.
	/// </summary>
	private void ShowPlaceholder()
	{
		if (PageHeader.Parent is Panel oldParent)
			oldParent.Children.Remove(PageHeader);

		var panel = new StackPanel();
		panel.Children.Add(PageHeader);
		panel.Children.Add(ToolsVisual.Text(Strings.Tools_Coming, 14, "Secondary"));
		var layout = new Grid { Margin = new Thickness(24, 18, 40, 40) };
		layout.ColumnDefinitions.Add(new ColumnDefinition { MaxWidth = 760 });
		layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
		layout.Children.Add(panel);
		Screen.Content = new ScrollViewer
		{
			Content = layout,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
			Focusable = false
		};
	}

	public void Relocalize()
	{
		if (_disposed) return;
		_home.Relocalize();
		_pdf.Relocalize();
		foreach (var screen in _pdfTools.Values)
			screen.Relocalize();
		_drawer.Relocalize();
		_workspace.Relocalize();
		// The placeholder's text is fixed when built, so it is rebuilt in the new language.
		if (_toolId is not null and not ToolIds.ToPdf and not ToolIds.Split
			and not ToolIds.ExtractPdf and not ToolIds.OrganizePdf && !_pdfTools.ContainsKey(_toolId))
			ShowPlaceholder();
		RelocalizeHeader();
		HideToast();
	}

	private void RelocalizeHeader()
	{
		// Home has no catalog entry, so the heading falls back to the tools title.
		var entry = ToolsCatalog.All.FirstOrDefault(t => t.Id == _toolId);
		Heading.Text = entry?.Name ?? Strings.Tools_Title;
		Description.Text = _toolId switch
		{
			null => Strings.Tools_HomeDescription,
			_ when _toolId == ToolIds.ToPdf => Strings.Tools_ToPdfDescription,
			_ when _toolId == ToolIds.PicturesToPdf => Strings.Tools_PicturesDescription,
			_ when _toolId == ToolIds.PdfToPictures => Strings.Tools_PdfPicturesDescription,
			_ when _toolId == ToolIds.MergePdf => Strings.Tools_MergeDescription,
			_ when _toolId == ToolIds.SplitPdf => Strings.Tools_SplitDescription,
			_ when _toolId == ToolIds.CompressPdf => Strings.Tools_CompressDescription,
			_ when _toolId == ToolIds.CompressPicture => Strings.Tools_CompressPictureDescription,
			_ when _toolId == ToolIds.ConvertPicture => Strings.Tools_ConvertPictureDescription,
			_ when _toolId == ToolIds.MergeExcel => Strings.Tools_ExcelDescription,
			_ when _toolId == ToolIds.MergeWord => Strings.Tools_WordDescription,
			_ when _toolId == ToolIds.PdfToWord => Strings.Tools_PdfToWordDescription,
			_ => entry?.Description
		};
		BackButton.Content = ToolsVisual.IconLabel("ArrowCurveDownLeft20", Strings.Tools_Title);
		AutomationProperties.SetName(BackButton, Strings.Tools_Title);
		BackButton.Visibility = _toolId is null ? Visibility.Collapsed : Visibility.Visible;
		JobsLabel.Text = Strings.Tools_Jobs;
		LocalText.Text = Strings.Tools_Local;
		AutomationProperties.SetName(ToastClose, Strings.Tools_Close);
		UpdateCount();
	}

	private void UpdateCount()
	{
		// Counts waiting and running jobs; finished and failed ones leave the badge.
		var active = _runner.Jobs.Count(j => j.Status is JobStatus.Waiting or JobStatus.Running);
		RunningCount.Text = active.ToString(CultureInfo.CurrentCulture);
		AutomationProperties.SetName(JobsButton, active > 0 ? Strings.Format(Strings.Tools_JobsRunning, active) : Strings.Tools_Jobs);
		bool wasSpinning = Spinner.Visibility == Visibility.Visible;
		Spinner.Visibility = active > 0 ? Visibility.Visible : Visibility.Collapsed;
		JobsCheck.Visibility = active > 0 ? Visibility.Collapsed : Visibility.Visible;

		// The spin animation is only started or stopped on a change, so each update does not
		// restart it.
		if (wasSpinning == active > 0) return;
		var transform = (System.Windows.Media.RotateTransform)Spinner.RenderTransform;
		// Passing null as the animation removes the running one, stopping the spinner.
		transform.BeginAnimation(
			System.Windows.Media.RotateTransform.AngleProperty,
			active > 0 ? Motion.Ambient(new DoubleAnimation(0, 360, TimeSpan.FromSeconds(Motion.Enabled ? .8 : 2.4)) { RepeatBehavior = RepeatBehavior.Forever }) : null);
	}

	private void OnJobChanged(object? sender, OfficeJob job)
	{
		if (_disposed) return;
		// A job back in Waiting is being re-run, so its next end is announced afresh.
		if (job.Status == JobStatus.Waiting)
			_announced.Remove(job.Id);

		// ExtractPages jobs are billed and named under ExtractPdf.
		var tool = job.ToolId == ToolIds.ExtractPages ? ToolIds.ExtractPdf : job.ToolId;

		/* A successful run that saved a file spends the batch's free use
		   once; a compression that had to keep the original spends none. */
		if (job.Status == JobStatus.Done && job.Outputs.Count > 0 && job.Result is not CompressResult { KeptOriginal: true } &&
			FreeToolUses.IsPremiumTool(tool) && FreeToolUses.Limited && _spent.Add(job.BatchId))
			FreeToolUses.Spend(tool);

		_pdf.Update(job);
		// Screens are looked up by the raw tool id, so ExtractPages jobs reach only the other
		// views.
		if (_pdfTools.TryGetValue(job.ToolId, out var pdf)) pdf.Update(job);
		_home.Update(job, _runner);
		_drawer.Update(job);
		UpdateCount();

		if (job.Status is not (JobStatus.Done or JobStatus.Failed)) return;
		// Each job's end is announced once, until it is re-queued.
		if (!_announced.Add(job.Id)) return;
		var message = job.Status == JobStatus.Done
			? job.Result is CompressResult { KeptOriginal: true } ? Strings.Tools_CompressNoGain
				: Strings.Format(Strings.Tools_Ready, Path.GetFileName(job.Outputs.FirstOrDefault() ?? job.DisplayName))
			: job.DisplayName + ": " + Strings.Format(Strings.Tools_Failed, ToolsCatalog.ErrorText(job.Error ?? OfficeErrorKind.Cancelled, job.EncryptedPdfTooLarge));
		LiveStatus.Text = message;
		// Raising the live-region event makes screen readers read the new status.
		UIElementAutomationPeer.CreatePeerForElement(LiveStatus)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
		bool active = Window.GetWindow(this)?.IsActive == true;
		// Nothing pops up while the user is on that tool's own screen in the active window; the
		// live region above still changed.
		if (job.ToolId == _toolId && IsVisible && active) return;
		// An inactive window gets an outside notification; an active one on another screen gets
		// the in-page toast.
		if (!active) _notify(message, Strings.Tools_Local);
		else ShowToast(job, message);
	}

	private void OnJobRemoved(object? sender, Guid id)
	{
		if (_disposed) return;
		_home.RemoveJob(id); _drawer.RemoveJob(id); _pdf.RemoveJob(id);
		foreach (var screen in _pdfTools.Values) screen.RemoveJob(id);
		UpdateCount();
	}

	private void ShowToast(OfficeJob job, string message)
	{
		ToastText.Text = message;
		ToastQuota.Visibility = SpentFree(job.BatchId) ? Visibility.Visible : Visibility.Collapsed;
		if (SpentFree(job.BatchId))
			ToastQuota.Text = Strings.Format(Strings.Tools_FreeSpent, ToolsCatalog.All.First(t => t.Id == (job.ToolId == ToolIds.ExtractPages ? ToolIds.ExtractPdf : job.ToolId)).Name, FreeToolUses.NextUseText(DateTimeOffset.Now, false));
		ToastActions.Children.Clear();
		if (job.Outputs.FirstOrDefault() is { } output)
		{
			ToastActions.Children.Add(ToolsVisual.Button(Strings.Tools_Open, () => ToolsVisual.Launch(output, false), "Accent", true));
			ToastActions.Children.Add(ToolsVisual.Button(Strings.Tools_ShowFolder, () => ToolsVisual.Launch(output, true), "Accent", true));
		}
		Toast.Visibility = Visibility.Visible;
		ToolsVisual.Enter(Toast, offsetY: 16, duration: 420, spring: Motion.SpringIsland);
		// Stop then Start restarts the five-second countdown for each new toast.
		_toastTimer.Stop(); _toastTimer.Start();
	}

	// A batch blocked for lack of disk space asks for another folder;
	// closing the dialog without one cancels the batch.
	private void OnBatchBlocked(object? sender, Guid batch)
	{
		if (_disposed) return;
		// The first disk-full job of the batch supplies the drive; without one the event is
		// ignored.
		var job = _runner.Jobs.FirstOrDefault(j => j.BatchId == batch && j.Error == OfficeErrorKind.DiskFull);
		if (job is null) return;
		// Example: an output folder under C:\ gives C:; with no output folder the first input
		// decides, and a null root falls back to the generic drive text.
		var drive = Path.GetPathRoot((job.OutputFolder ?? job.Inputs[0]))?.TrimEnd('\\') ?? Strings.FreeSpace_ThisDrive;
		var dialog = new DiskFullDialog(Window.GetWindow(this)!, drive);
		dialog.ShowDialog();
		// A chosen folder resumes the batch there.
		if (dialog.Folder is { } folder)
			_runner.ResumeBatch(batch, folder);
		else
			_runner.CancelBatch(batch);
	}

	private void ToggleDrawer(bool show)
	{
		DrawerSlot.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
		// Opening moves focus into the drawer; closing returns it to the jobs button.
		if (show) { ToolsVisual.Enter(DrawerSlot, offsetX: 40, duration: 420); _drawer.FocusClose(); }
		else JobsButton.Focus();
	}

	private void OnJobs(object sender, RoutedEventArgs e) => ToggleDrawer(DrawerSlot.Visibility != Visibility.Visible);

	private void OnBack(object sender, RoutedEventArgs e) => Open(null, null, false);

	private void OnToastClose(object sender, RoutedEventArgs e) => HideToast();

	private void HideToast()
	{
		_toastTimer.Stop();
		Toast.Visibility = Visibility.Collapsed;
	}

	private void OnDragOver(object sender, DragEventArgs e)
	{
		if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
		e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		// Only Home shows a drag state.
		if (_toolId is null) _home.SetDragging(e.Effects == DragDropEffects.Copy);
		e.Handled = true;
	}

	private void OnDragLeave(object sender, DragEventArgs e)
	{
		// A leave event also fires when the pointer merely crosses between the
		// page's own children. Only leaving the page itself counts.
		var point = e.GetPosition(this);
		// Example: at the left edge X becomes negative and the state clears; a point inside the
		// control, over a child, keeps it.
		if (point.X < 0 || point.Y < 0 || point.X >= ActualWidth || point.Y >= ActualHeight)
			_home.SetDragging(false);
	}

	private void OnDrop(object sender, DragEventArgs e)
	{
		if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
		_home.SetDragging(false);
		if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
		{
			if (_toolId is null) _home.AddFiles(files, false);
			else if (_toolId == ToolIds.ToPdf) _pdf.AddFiles(files);
			else if (IsPdfWorkspace) _workspace.Open(files);
			else if (_pdfTools.TryGetValue(_toolId, out var tool)) tool.AddFiles(files, false);
			else _placeholderFiles = _placeholderFiles.Concat(files).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		}
		e.Handled = true;
	}

	private void OnExit(object? sender, ExitEventArgs e)
	{
		// Unsubscribed first so a repeated exit does not run this again.
		if (sender is System.Windows.Application app)
			app.Exit -= OnExit;
		Dispose();
		try
		{
			// Blocks the exiting UI thread for at most the shutdown timeout.
			if (!Shutdown.Wait(ShutdownTimeout))
				OfficeTelemetry.Failure("tools.shutdown", OfficeErrorKind.Timeout);
		}
		catch (AggregateException error)
		{
			// Wait wraps a failed teardown in AggregateException; its base exception is
			// classified.
			OfficeTelemetry.Failure("tools.shutdown", OfficeErrors.Classify(error.GetBaseException()));
		}
	}

	public ValueTask DisposeAsync()
	{
		Dispose();
		// WaitAsync throws TimeoutException if the teardown outlasts the timeout.
		return new ValueTask(Shutdown.WaitAsync(ShutdownTimeout));
	}

	public void Dispose()
	{
		// Dispose runs once; later calls return at once.
		if (_disposed) return;
		_disposed = true;
		// Disabling the control blocks further input while the teardown runs.
		IsEnabled = false;
		FreeToolUses.Changed -= _usesChanged;
		Plan.Changed -= _usesChanged;
		_toastTimer.Stop();
		_workspace.Dispose();
		foreach (var screen in _pdfTools.Values)
			screen.Dispose();
		// Closing and the application are read here on the UI thread, before the teardown moves to
		// the thread pool.
		var closing = _workspace.Closing;
		var app = System.Windows.Application.Current;
		Shutdown = Task.Run(async () =>
		{
			try
			{
				/* The runner and the engines stop first; then the cleanup of
				   old run folders and the workspace's close are awaited. */
				try { _runner.Dispose(); }
				finally { _locator.Dispose(); }
				await Recovery.ConfigureAwait(false);
				await closing.ConfigureAwait(false);
			}
			finally
			{
				if (_telemetry is not null)
					OfficeTelemetry.Emitted -= _telemetry;

				// The thread pool cannot touch the application, so the unsubscribe is posted to
				// the dispatcher, unless it is already shutting down.
				if (app is not null && !Dispatcher.HasShutdownStarted)
					Dispatcher.BeginInvoke(() => { app.Exit -= OnExit; });
			}
		});
	}
}
