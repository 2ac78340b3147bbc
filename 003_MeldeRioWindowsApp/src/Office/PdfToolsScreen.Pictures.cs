/*
 * Drives the picture-conversion and picture-compression side of the tools screen. It builds option
 * texts, size estimates, result summaries and the run button state from State.Inputs and
 * BatchJobs. RenderPictureOptions rebuilds the options panel and always ends in PictureAction,
 * which sets the summary and the run button. StartPictures queues one job per runnable input on
 * _runner and then re-renders. Once a batch has finished, a further run click goes to
 * FinishedAction, which retries failed jobs or opens an output. When _convertTarget is 2, the
 * inputs are handed to the Word tool through _host instead of being queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Windows.Data.Pdf;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pictures;
using Windows.Storage;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen : UserControl, IDisposable
{
    // Names the result up front.
    private string PictureSaveExplanation()
    {
        // The conversion tool prefers the first runnable input and falls back to the first input.
        // Compression uses only the first input. With no input at all, Strings.Sample stands in so
        // the text still reads as a file name.
        var name = (ToolId == ToolIds.Picture
                ? Runnable.FirstOrDefault() ?? State.Inputs.FirstOrDefault()
                : State.Inputs.FirstOrDefault())?.Path
            ?? Strings.Sample;
        if (ToolId == ToolIds.Picture)
        {
            // _convertTarget 1 means PNG here; any other value is treated as JPG.
            var result = PictureFiles.ConvertedName(
                name,
                _convertTarget == 1 ? PictureFormat.Png : PictureFormat.Jpg);
            // The second name shows what a clash would produce: for a result "a.png" it is "a
            // (2).png".
            return Strings.Format(Strings.Tools_ConvertNextTo, result,
                Path.GetFileNameWithoutExtension(result) + " (2)" + Path.GetExtension(result));
        }

        var output = PictureFiles.CompressedName(name, Strings.Tools_CompressedSuffix);
        // A single input uses the singular wording. Any other count, including zero, uses the
        // plural one.
        return Strings.Format(State.Inputs.Count == 1 ? Strings.Tools_PictureNextToOne : Strings.Tools_PictureNextTo, output);
    }

    /// <summary>
    /// Both dimensions are handed to PictureFiles.Scaled with the long-side limit of the level's
    /// rule, so every caller sees the same target size for a level.
    /// </summary>
    private static (int W, int H) Scaled(PictureInfo info, PdfCompressionLevel level) =>
        PictureFiles.Scaled(info.Width, info.Height, PictureFiles.Rule(level).LongSide);

    // A share of the file an estimate can take off at one level.
    private static double Saving(ToolInput input, PdfCompressionLevel level)
    {
        // The rule's Quality picks the JPG factor below; a PNG ignores it.
        var tolerance = PictureFiles.Rule(level).Quality;
        // The share of pixels that survive resizing. For example, 4000×3000 scaled to 2000×1500
        // gives 0.25. An input without picture info counts as unscaled (1).
        var side = input.Picture is { } i
            ? (double)Scaled(i, level).Item1 * Scaled(i, level).Item2 / ((double)i.Width * i.Height)
            : 1;
        // The pixel share is damped by the power 0.75 and then multiplied by a quality factor.
        // PNGs get factor 1, because only resizing helps them. For 0.25 at quality 85 the result
        // is 0.354 × 0.75 ≈ 0.265 of the original size.
        var outcome = Math.Pow(side, 0.75) * (Ext(input.Path) == ".png" ? 1 : tolerance switch
        {
            75 => 0.6,
            85 => 0.75,
            _ => 0.45,
        });
        // Clamping keeps the saving between none and 95%, so an estimate never claims a file
        // shrinks to nothing.
        return Math.Clamp(1 - outcome, 0, 0.95);
    }

    private (long Original, long Estimated) Estimate(PdfCompressionLevel level)
    {
        // Both totals cover only inputs that have picture info. Inputs without it add nothing to
        // either side, so the percentage is not distorted by unknown sizes.
        long original = 0, smaller = 0;
        foreach (var input in State.Inputs)
        {
            if (input.Picture is not { } info) continue;
            original += info.Bytes;
            // The cast to long drops any fraction of a byte for each file before summing.
            smaller += (long)(info.Bytes * (1 - Saving(input, level)));
        }

        return (original, smaller);
    }

    // What one level means in terms of the photos it will be asked to save.
    private (string Description, string? Detail, string Estimate) PictureLevel(PdfCompressionLevel level)
    {
        // The Count check is needed because All is true on an empty list. Without it, an empty
        // screen would get the PNG hints.
        var png = State.Inputs.Count > 0 && State.Inputs.All(i => Ext(i.Path) == ".png");
        // For PNG-only batches, Strong shows the medium hint and any level other than Light or
        // Strong shows the strong hint. Mixed or JPG batches follow the same pattern with the
        // picture hints.
        var description = (level, png) switch
        {
            (PdfCompressionLevel.Light, true) => Strings.Tools_PngLightHint,
            (PdfCompressionLevel.Strong, true) => Strings.Tools_PngMediumHint,
            (_, true) => Strings.Tools_PngStrongHint,
            (PdfCompressionLevel.Light, false) => Strings.Tools_PictureLightHint,
            (PdfCompressionLevel.Strong, false) => Strings.Tools_PictureMediumHint,
            _ => Strings.Tools_PictureStrongHint,
        };

        // One picture has a size worth naming.
        string? detail = null;
        // Pixel detail is given only for exactly one input whose picture info is known.
        if (State.Inputs is { Count: 1 } only && only[0]?.Picture is { } photo)
        {
            var (maxW, maxH) = Scaled(photo, level);
            // PNG at Light gets a fixed text. Otherwise an unchanged size shows just the
            // dimensions, and a resize shows the old and new dimensions joined by the separator.
            detail = png && level == PdfCompressionLevel.Light
                ? Strings.Tools_PngLightPx
                : maxW == photo.Width && maxH == photo.Height
                    ? $"{Px(maxW, maxH)}{Strings.Tools_UnchangedSuffix}"
                    : $"{Px(photo.Width, photo.Height)}{Strings.Tools_PixelRelationSeparator}{Px(maxW, maxH)}{Strings.Tools_UnchangedSuffix}";
        }

        var (before, after) = Estimate(level);
        var percent = Percent(before, after);
        // A percentage of 0 is shown as unchanged instead of "~0%".
        return (description, detail, percent is not 0 ? $"~{percent}%" : Strings.Tools_UnchangedSuffix);
    }

    /// <summary>The ink of the picture notes and the result lines.</summary>
    private const string TextFill = ToolsKeys.TextSecondary;

    /// <summary>
    /// Adds the info box only when at least one note applies: one note for any PNG input, another
    /// for any input that will become JPG.
    /// </summary>
    private void PictureNotes()
    {
        var notes = new List<string>();
        if (State.Inputs.Any(i => Ext(i.Path) == ".png"))
            notes.Add(Strings.Tools_PngResizeOnly);
        if (State.Inputs.Any(i => BecomesJpg(i.Path)))
            notes.Add(Strings.Tools_OthersToJpg);
        if (notes.Count == 0) return;

        var grid = new DockPanel();
        var bar = ToolsVisual.Glyph(ToolsKeys.Info, TextFill, 18, 2, margin: 12);
        bar.VerticalAlignment = VerticalAlignment.Top;
        grid.Children.Add(bar);
        var stack = new StackPanel();
        foreach (var text in notes)
        {
            var line = ToolsVisual.Text(text, 13, TextFill);
            // Only the lines after the first get a top margin, so the first note lines up with the
            // glyph.
            if (stack.Children.Count > 0) line.Margin = new Thickness(0, 4, 0, 0);
            stack.Children.Add(line);
        }

        grid.Children.Add(stack);
        var note = new Border
        {
            Child = grid,
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(16, 14, 16, 14),
            Margin = new Thickness(0, 0, 0, 14),
        };
        // A resource reference, not a fixed brush, so the fill follows theme changes.
        note.SetResourceReference(Border.BackgroundProperty, "MeldeRio.SubtleFill");
        OptionsPanel.Children.Add(note);
    }

    private string PictureResultLine(PdfCompressionLevel used)
    {
        // Returns null unless there is exactly one input and it has picture info. Callers must
        // allow for that.
        if (State.Inputs is not { Count: 1 } inputs || inputs[0] is not { Picture: { } photo } only) return null!;
        var (w, h) = Scaled(photo, used);
        var size = w == photo.Width && h == photo.Height
            ? $"{Px(w, h)}{Strings.Tools_UnchangedSuffix}"
            : $"{Px(photo.Width, photo.Height)}{Strings.Tools_PixelRelationSeparator}{Px(w, h)}{Strings.Tools_UnchangedSuffix}";
        // PNG results name only the level. Other results also name the rule's quality number,
        // since that quality applies to them.
        var how = Ext(only.Path) == ".png"
            ? CompressionPresentation.Name(used)
            : Strings.Format(Strings.Tools_QualityLevel, CompressionPresentation.Name(used), PictureFiles.Rule(used).Quality);
        return $"{size}{Strings.Tools_DocumentSeparator}{how}";
    }

    /// <summary>
    /// Without a single known picture, the generic "its current" wording replaces the pixel size.
    /// </summary>
    private string PictureNoGain(string name, long before) =>
        Strings.Format(Strings.Tools_PictureNoGainDetail,
            name,
            ToolsVisual.Size(before),
            State.Inputs is { Count: 1 } one && one[0]?.Picture is { } photo
                ? Px(photo.Width, photo.Height)
                : Strings.Tools_ItsCurrent);

    // The batch's outcome, in the picture terms the rest of the screen uses.
    private System.Windows.FrameworkElement CompressSummary()
    {
        // Counts only finished jobs whose result is a CompressResult. Failed and cancelled jobs
        // add nothing to the byte totals. When no bytes were measured, the bar falls back to a
        // ratio of 1 rather than dividing by zero.
        var completed = BatchJobs
            .Where(j => j.Status == JobStatus.Done && j.Result is CompressResult)
            .ToArray()
            .Select(j => (CompressResult)j.Result!)
            .ToArray();
        // Results that kept the original are not counted as smaller. Since the headline divides by
        // BatchJobs.Length, failed jobs lower the share.
        var smaller = completed.Count(r => !r.KeptOriginal);
        var before = completed.Sum(r => r.Before);
        // A file that came back larger is counted at its original size.
        var after = completed.Sum(r => r.KeptOriginal ? r.Before : r.After);

        var stack = new StackPanel { Margin = new Thickness(20) };
        var line = new StackPanel { Orientation = Orientation.Horizontal };
        line.Children.Add(ToolsVisual.Glyph(ToolsKeys.CheckCircleOutline, ToolsKeys.Green, 18, 2.4, margin: 8));
        line.Children.Add(ToolsVisual.Text(Strings.Format(Strings.Tools_PicturesSmaller, smaller, BatchJobs.Length), 15, TextFill, FontWeights.SemiBold));
        stack.Children.Add(line);
        var size = ToolsVisual.Text(Strings.Format(Strings.Tools_CompressSize, ToolsVisual.Size(before), ToolsVisual.Size(after), Percent(before, after)), 28, TextFill, FontWeights.ExtraBold);
        Typography.SetNumeralAlignment(size, FontNumeralAlignment.Tabular);
        size.Margin = new Thickness(0, 10, 0, 0);
        AutomationProperties.SetName(size, Strings.Format(Strings.Tools_SizeSaved, ToolsVisual.Size(before), ToolsVisual.Size(after), Percent(before, after)));
        stack.Children.Add(size);
        // The shared bar shows the surviving fraction.
        var bars = SizeBars(stack, before == 0 ? 1 : (double)after / before);
        bars.Margin = new Thickness(0, 10, 0, 0);
        stack.Children.Add(bars);
        // The kept-originals sentence is added only when at least one completed result kept its
        // original.
        var saved = ToolsVisual.Text(Strings.Format(Strings.Tools_PicturesSaved, Strings.Tools_CompressedSuffix) +
            (smaller < completed.Length ? Strings.Tools_PicturesKept : Strings.Tools_Period), 13, TextFill);
        saved.Margin = new Thickness(0, 10, 0, 0);
        stack.Children.Add(saved);
        var card = ToolsVisual.Card(stack);
        // A polite live setting lets screen readers announce the card when it appears, without
        // interrupting.
        AutomationProperties.SetLiveSetting(card, AutomationLiveSetting.Polite);
        return card;
    }

    private void PictureAction()
    {
        var jobs = BatchJobs;
        var qualityName = CompressionPresentation.Name(_compressionLevel);
        string summary, action;
        bool enabled = true;
        // Branch order matters. The Word hand-over applies only before any job exists. A running
        // batch is shown next, then a finished one. Only after those does the ready state of each
        // tool apply.
        if (ToolId == ToolIds.Picture && _convertTarget == 2 && CurrentJob is null)
        {
            // The picture engine cannot write Word, so the files are handed over instead.
            summary = Strings.Format(Strings.Tools_PdfThere, Count(State.Inputs.Count));
            action = Strings.Tools_ContinuePicturesPdf + Strings.Tools_Ellipsis;
            enabled = State.Inputs.Count > 0;
        }
        else if (Running)
        {
            // Done, failed and cancelled all count as finished in the progress text.
            var done = jobs.Count(j => j.Status is JobStatus.Done or JobStatus.Failed or JobStatus.Cancelled);
            summary = _fromIsland
                ? Strings.Format(Strings.Tools_FromIsland, qualityName)
                : Strings.Format(Strings.Tools_DoneOf, done, jobs.Length);
            action = ToolId == ToolIds.Picture ? Strings.Tools_ConvertingPictures : Strings.Tools_Compressing;
            enabled = false;
        }
        else if (BatchFinished)
        {
            // Cancelled jobs count as failed, so Retry restarts them too.
            var failed = jobs.Count(j => j.Status is JobStatus.Failed or JobStatus.Cancelled);
            var converted = jobs.Count(j => j.Status == JobStatus.Done && j.Outputs.Count > 0);
            var alreadyTarget = State.Inputs.Count(AlreadyTarget);
            summary = failed > 0 ? Strings.Format(Strings.Tools_ConvertFailedSummary, converted, failed)
                : ToolId == ToolIds.Compress ? Strings.Format(Strings.Tools_NewFiles, qualityName, converted)
                : alreadyTarget > 0 ? Strings.Format(Strings.Tools_ConvertedSkipped, converted, alreadyTarget, TargetName)
                : Strings.Format(Strings.Tools_ConvertedOnly, converted);
            action = failed > 0 ? Strings.Tools_Retry : Strings.Tools_ShowFolder;
            // A finished batch with nothing converted and nothing failed leaves nothing to show or
            // retry, so the button is disabled.
            enabled = failed > 0 || converted > 0;
        }
        else if (ToolId == ToolIds.Picture)
        {
            var inputs = Runnable.Length;
            // Inputs already in the target format are counted as skipped only when they carry no
            // error. This keeps broken files out of that number.
            var cannot = State.Inputs.Count(i => !i.Error.HasValue && AlreadyTarget(i));
            summary = inputs == 0 ? Strings.Tools_NothingToConvert
                : cannot > 0 ? Strings.Format(Strings.Tools_ConvertSkipped, Count(inputs), cannot, TargetName) : Count(inputs);
            action = Strings.Format(Strings.Tools_ConvertTo, TargetName);
            enabled = inputs > 0;
        }
        else
        {
            // Estimate from every picture in the batch, not only the one on view.
            var (originalEstimate, smallerEstimate) = Estimate(_compressionLevel);
            // The estimate covers every input with picture info, while the button counts only
            // runnable inputs.
            var files = Runnable.Length;
            summary = originalEstimate > 0
                ? Strings.Format(Strings.Tools_PictureEstimate, ToolsVisual.Size(originalEstimate), ToolsVisual.Size(smallerEstimate))
                : Strings.Tools_Unchanged;
            action = files == 1 ? Strings.Tools_Compress : Strings.Format(Strings.Tools_CompressN, files);
            enabled = files > 0;
        }

        SummaryText.Text = summary;
        // Ask nothing until loading finishes, so a quick click cannot start blind.
        RunButton.Content = _loading > 0 ? Strings.Tools_Loading : action;
        // Disabled while loading or running, whatever the branch decided.
        RunButton.IsEnabled = enabled && _loading == 0 && !Running;
        RunButton.Opacity = RunButton.IsEnabled ? 1 : 0.45;
        OptionsPanel.IsEnabled = !Busy;
        AddButton.IsEnabled = !Busy;
        AddRow.Visibility = CurrentJob is null ? Visibility.Visible : Visibility.Collapsed;
        FileTotal.Text = "0";
        // After a finished compression, the action contents are hidden and the summary card takes
        // their place.
        ActionContents.Visibility = CompressDone ? Visibility.Collapsed : Visibility.Visible;
        SummaryText.TextWrapping = TextWrapping.Wrap;
        SummaryText.Margin = new Thickness(0, 0, 16, 0);
    }

    /// <summary>
    /// Shows the result card of a finished compression job. Otherwise, unless ManyCompressed is
    /// set, it shows the tool's controls. The Save-to row is left out once a job exists or when the
    /// target is Word. Choosing a folder stores it and re-renders the whole options panel.
    /// </summary>
    private void RenderPictureOptions()
    {
        RenderPictureBanners();

        var compression = ToolId == ToolIds.Compress;
        if (CompressDone && CurrentJob is { Result: CompressResult })
            CompressionResult(CurrentJob);
        else
        {
        if (!ManyCompressed)
        {
            if (compression) CompressionControls();
            else ConvertControls();

            if (CurrentJob is null && !(ToolId == ToolIds.Picture && _convertTarget == 2))
                OptionsPanel.Children.Add(ToolsVisual.SaveTo(Window.GetWindow(this)!, _folder,
                    folder => { _folder = folder; RenderOptions(); }, PictureSaveExplanation(), false));

        }
        }

        PictureAction();
    }

    // What Save runs: one job per input.
    private void StartPictures(bool useDefaults)
    {
        // Ignored while busy or after disposal, so a second click cannot queue a duplicate batch.
        if (Busy || _disposed) return;
        // After a finished batch, a normal click retries or opens the output instead of starting
        // again. A call with useDefaults skips this and runs anew.
        if (BatchFinished && !useDefaults) { FinishedAction(); return; }
        _fromIsland = useDefaults;
        // The island runs with the defaults it announces.
        if (useDefaults)
        {
            // The level is set to Strong and the chosen folder is cleared.
            _compressionLevel = PdfCompressionLevel.Strong;
            _folder = null;
        }

        if (ToolId == ToolIds.Picture && _convertTarget == 2)
        {
            // The picture engine cannot write Word: hand the files over to the Word tool.
            _host.Open(ToolIds.Word, State.Inputs.Where(i => !i.Error.HasValue).Select(i => i.Path).ToArray(), false);
            return;
        }

        // Only inputs listed in Runnable are queued. With none, nothing starts and the screen is
        // left as it was.
        var runnable = Runnable.Select(i => i.Path).ToArray();
        if (runnable.Length == 0) return;
        // Compression gets the level and the suffix. Conversion gets PNG for target 1 and JPG
        // otherwise.
        object options = ToolId != ToolIds.Picture
            ? new CompressPictureOptions { Level = _compressionLevel, Suffix = Strings.Tools_CompressedSuffix }
            : new ConvertPictureOptions { Format = _convertTarget == 1 ? PictureFormat.Png : PictureFormat.Jpg };
        // Each path is wrapped in its own one-element list, so the runner creates one job per
        // file. All jobs share the folder and options.
        var batch = _runner.Enqueue(ToolId,
            runnable.Select(path => (IReadOnlyList<string>)[path]).ToArray(), _folder, options);
        // First expects the runner to hold a job with the returned batch id. It tracks the first
        // one as CurrentJob before the file list and options are redrawn.
        CurrentJob = _runner.Jobs.First(j => j.BatchId == batch);
        RenderFiles();
        RenderOptions();
    }

    /// <summary>
    /// One picture uses the singular string; any other count is formatted into the plural.
    /// </summary>
    private static string Count(int n) => n == 1 ? Strings.Tools_PictureCountOne : Strings.Format(Strings.Tools_PictureCount, n);

    private void FinishedAction()
    {
        var jobs = BatchJobs;
        var failed = jobs.Where(j => j.Status is JobStatus.Failed or JobStatus.Cancelled);
        var targets = failed.ToArray();
        // Every failed or cancelled job is retried. In that case no output is opened, even if
        // other jobs succeeded.
        if (targets.Length > 0) { foreach (var job in targets) _runner.Retry(job.Id); return; }
        // Otherwise the first output of the batch, in job order, is launched. If there is none,
        // nothing happens.
        var output = jobs.SelectMany(j => j.Outputs).FirstOrDefault();
        if (output is not null) ToolsVisual.Launch(output, true);
    }

    private static async Task ReadWordAsync(ToolInput input)
    {
        // The read runs on the thread pool to keep the UI responsive. Error is cleared only after
        // Read returns; if Read throws, the exception reaches the awaiting caller and Error stays
        // as it was.
        input.WordPage = await Task.Run(() => WordPresentation.Read(input.Path));
        input.Error = null;
    }
}
