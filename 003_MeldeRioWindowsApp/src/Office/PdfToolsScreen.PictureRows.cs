#if WINDOWS && !UI_PREVIEW
namespace MeldeRio.Windows.App.Office;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pictures;
using MeldeRio.Windows.App.Resources;

/// <summary>The file list and its options, shared by Create PDF, Compress PDF, the picture
/// tools and the Remove background / merge tools.</summary>
sealed partial class PdfToolsScreen : UserControl, IDisposable
{
    // The picture row: a phone-sent photo as something a tool acts on.
    private FrameworkElement PictureRow(ToolInput input)
    {
        var job = PictureJob(input);
        var name = System.IO.Path.GetFileName(input.Path);

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var thumbnail = new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(10),
            Margin = new Thickness(0, 0, 12, 0),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Image
            {
                Source = input.Picture?.Thumbnail,
                Stretch = System.Windows.Media.Stretch.UniformToFill,
                Width = 36,
                Height = 36,
                Clip = new System.Windows.Media.RectangleGeometry(
                    new Rect(0, 0, 36, 36), 10, 10),
            },
        };
        thumbnail.SetResourceReference(Border.BackgroundProperty, "CardIcon");
        thumbnail.SetResourceReference(Border.BorderBrushProperty, "MainBorder");
        grid.Children.Add(thumbnail);

        // The names cut first.
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        var title = ToolsVisual.Text(name, 14, ToolsKeys.Ink, FontWeights.SemiBold);
        title.TextWrapping = TextWrapping.NoWrap;
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        title.ToolTip = input.Path;
        text.Children.Add(title);

        var size = input.Picture is { } picture ? ToolsVisual.Size(picture.Bytes) : ToolsVisual.FileSize(input.Path);
        var meta = input.Picture is { } p
            ? Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_PictureMeta, FormatLabel(input.Path),
                size, Px(p.Width, p.Height))
            : FormatLabel(input.Path) + " · " + size;
        var trailing = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

        UIElement? status = null;
        var description = meta;
        var trashed = ToolId == ToolIds.Compress;
        var result = job?.Result as CompressResult;

        if (((job?.Status == JobStatus.Failed ? job.Error : null) ?? (job == null ? input.Error : null)) is { } error)
        {
            var message = error == MeldeRio.Windows.Office.Jobs.OfficeErrorKind.EngineMissing
                ? MeldeRio.Windows.App.Resources.Strings.Tools_HeifRow
                : error == MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Unsupported
                    ? MeldeRio.Windows.App.Resources.Strings.Tools_PictureDamaged
                    : ToolsCatalog.ErrorText(error);
            status = Line(MeldeRio.Windows.App.Resources.Strings.Icon_Warning, message, ToolsKeys.Amber, 13, 2.2);
            description += Strings.Dot + message;
            if (job != null && error != MeldeRio.Windows.Office.Jobs.OfficeErrorKind.Unsupported)
            {
                trailing.Children.Add(ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_Retry, () => _runner.Retry(job.Id), lightweight: true));
            }
            else if (error == OfficeErrorKind.EngineMissing)
            {
                trailing.Children.Add(ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_Retry, () => RetryInputAsync(input), lightweight: true));
            }
            else
            {
                trailing.Children.Add(ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_Remove, () => RemovePicture(input), lightweight: true));
            }
        }
        else if (job == null)
        {
            if (AlreadyTarget(input))
            {
                trailing.Children.Add(Line(MeldeRio.Windows.App.Resources.Strings.Icon_Check, Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_AlreadySkipped, TargetName), ToolsKeys.Blue, 13, 2.4, inline: true));
                description += Strings.Dot + Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_AlreadySkipped, TargetName);
            }
            else if (trashed)
            {
                if (BecomesJpg(input.Path))
                {
                    status = Note(MeldeRio.Windows.App.Resources.Strings.Tools_WillSaveJpg);
                }
                else if (Ext(input.Path) == ".png")
                {
                    status = Note(MeldeRio.Windows.App.Resources.Strings.Tools_PngSizeOnly);
                }
                var remove = ToolsVisual.IconButton(MeldeRio.Windows.App.Resources.Strings.Icon_Close,
                    () => RemovePicture(input), MeldeRio.Windows.App.Resources.Strings.Tools_Remove + " " + name,
                    size: 14, stroke: 2.2);
                remove.ToolTip = MeldeRio.Windows.App.Resources.Strings.Tools_Remove;
                trailing.Children.Add(remove);
            }
            else
            {
                // One format for every picture.
                var chip = new Border { Height = 26, CornerRadius = new CornerRadius(13), Padding = new Thickness(10, 0, 10, 0) };
                var content = new StackPanel { Orientation = Orientation.Horizontal };
                content.Children.Add(ToolsVisual.Glyph(MeldeRio.Windows.App.Resources.Strings.Icon_Arrow, ToolsKeys.AccentPrimary, 13, 2.4, 5));
                content.Children.Add(ToolsVisual.Text(TargetName, 12.5, ToolsKeys.AccentPrimary, FontWeights.Bold));
                chip.Child = content;
                chip.SetResourceReference(Border.BackgroundProperty, "CardIcon");
                trailing.Children.Add(chip);

                if (_convertTarget == 0 && input.Picture?.Alpha == true)
                {
                    status = Line(MeldeRio.Windows.App.Resources.Strings.Icon_Info, MeldeRio.Windows.App.Resources.Strings.Tools_TurnsWhite, ToolsKeys.AmberDark, 13, 2.2);
                }
            }
        }
        else if (job.Status == JobStatus.Waiting)
        {
            trailing.Children.Add(ToolsVisual.Text(MeldeRio.Windows.App.Resources.Strings.Tools_Waiting, 12.5, ToolsKeys.TextSecondary));
        }
        else if (job.Status == JobStatus.Running)
        {
            var percent = Math.Round(job.Progress * 100).ToString(System.Globalization.CultureInfo.CurrentCulture) + MeldeRio.Windows.App.Resources.Strings.PercentSuffix;
            trailing.Children.Add(ToolsVisual.Text(
                trashed ? CompressionPresentation.Name(((CompressPictureOptions)job.Options).Level) + " · " + percent
                        : percent,
                12.5, ToolsKeys.TextSecondary));
            trailing.Children.Add(ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_Cancel, () => _runner.Cancel(job.Id), lightweight: true));
            status = Progress(job.Progress);
            description += Strings.Dot + percent;
        }
        else if (job.Status == JobStatus.Cancelled)
        {
            trailing.Children.Add(ToolsVisual.Text(MeldeRio.Windows.App.Resources.Strings.Tools_Cancelled, 12.5, ToolsKeys.TextSecondary));
            trailing.Children.Add(ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_Retry, () => _runner.Retry(job.Id), lightweight: true));
        }
        else if (result is { KeptOriginal: true })
        {
            if (!CompressDone)
            {
                trailing.Children.Add(Line(MeldeRio.Windows.App.Resources.Strings.Icon_Info, MeldeRio.Windows.App.Resources.Strings.Tools_KeptRow, ToolsKeys.Blue, 13, 2.2, inline: true));
            }
            description += Strings.Dot + MeldeRio.Windows.App.Resources.Strings.Tools_KeptRow;
        }
        else if (job.Outputs.FirstOrDefault() is { } output && !CompressDone)
        {
            trailing.Children.Add(Done(output, ToolsVisual.Size(job.OutputBytes)));
            if (trashed && result is not null)
            {
                meta = FormatLabel(input.Path) + " · " + ToolsVisual.Size(result.Before) + Strings.Connector + ToolsVisual.Size(result.After);
                var expectation = BecomesJpg(input.Path) ? MeldeRio.Windows.App.Resources.Strings.Tools_SavedJpg
                    : Ext(input.Path) == ".png" ? MeldeRio.Windows.App.Resources.Strings.Tools_PngSizeOnlyDone : null;
                var line = new TextBlock { FontSize = 12.5 };
                line.SetResourceReference(TextBlock.ForegroundProperty, ToolsKeys.TextSecondary);
                var run = new Run(MeldeRio.Windows.App.Resources.Strings.Icon_Down + Percent(result.Before, result.After).ToString() + MeldeRio.Windows.App.Resources.Strings.PercentSuffix) { FontWeight = FontWeights.Bold };
                run.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, "GreenLabel");
                line.Inlines.Add(run);
                if (expectation is not null) line.Inlines.Add(" · " + expectation);
                status = line;
            }
            else
            {
                status = ToolsVisual.Text(Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SavedAs, System.IO.Path.GetFileName(output)), 12.5, ToolsKeys.TextSecondary);
            }
            description += Strings.Dot + Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_Done, ToolsVisual.Size(job.OutputBytes));
        }

        var summary = ToolsVisual.Text(meta, 12.5, ToolsKeys.TextSecondary);
        summary.TextWrapping = TextWrapping.NoWrap;
        summary.TextTrimming = TextTrimming.CharacterEllipsis;
        text.Children.Add(summary);
        if (status != null)
        {
            if (status is FrameworkElement element)
            {
                element.Margin = new Thickness(0, 2, 0, 0);
            }
            text.Children.Add(status);
        }

        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        Grid.SetColumn(trailing, 2);
        grid.Children.Add(trailing);

        var row = new Border
        {
            Child = grid,
            MinHeight = 60,
            Padding = new Thickness(16, 10, 16, 10),
            BorderThickness = new Thickness(0, 0, 0, CurrentJob != null && ReferenceEquals(input, State.Inputs[^1]) ? 0 : 1),
            Focusable = true,
            Tag = input,
        };
        row.SetResourceReference(Border.BorderBrushProperty, "MainBorder");
        row.SetResourceReference(FocusVisualStyleProperty, "WindowFocusVisual");
        KeyboardNavigation.SetIsTabStop(row, true);
        AutomationProperties.SetName(row, name + Strings.Dot + description);
        return row;
    }

    private static string Px(int width, int height) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{width}{MeldeRio.Windows.App.Resources.Strings.PixelSuffix}{height}");

    private static long Percent(long before, long after) => before > 0
        ? (long)Math.Round(100d * (before - after) / before)
        : 0;

    private static FrameworkElement Line(string icon, string text, string ink, double glyph, double stroke, bool inline = false)
    {
        var line = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        line.Children.Add(ToolsVisual.Glyph(icon, ink, glyph, stroke, 5));
        var result = ToolsVisual.Text(text, 12.5, ink, FontWeights.SemiBold);
        result.TextWrapping = inline ? TextWrapping.NoWrap : TextWrapping.Wrap;
        line.Children.Add(result);
        return line;
    }

    private static TextBlock Note(string text) => ToolsVisual.Text(text, 12.5, ToolsKeys.Blue, FontWeights.SemiBold);

    // The thin blue state meter.
    private static Border Progress(double value)
    {
        var fill = new Border { CornerRadius = new CornerRadius(4), HorizontalAlignment = HorizontalAlignment.Left };
        fill.SetResourceReference(Border.BackgroundProperty, "BlueFill");

        var track = new Border { Height = 4, CornerRadius = new CornerRadius(4), MaxWidth = 320, HorizontalAlignment = HorizontalAlignment.Stretch, Child = fill };
        track.SetResourceReference(Border.BackgroundProperty, "CardIcon");
        track.SizeChanged += (_, _) => fill.Width = track.ActualWidth * value;
        return track;
    }

    // The completion row: open / show folder.
    private static StackPanel Done(string output, string size)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var badge = Line(MeldeRio.Windows.App.Resources.Strings.Icon_Check, size, "GreenLabel", 14, 2.4, inline: true);
        badge.Margin = new Thickness(0, 0, 8, 0);
        row.Children.Add(badge);
        row.Children.Add(ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_Open, () => ToolsVisual.Launch(output, false), lightweight: true));
        var folder = ToolsVisual.IconButton(MeldeRio.Windows.App.Resources.Strings.Icon_Folder, () => ToolsVisual.Launch(output, true), MeldeRio.Windows.App.Resources.Strings.Tools_ShowFolder, size: 16, stroke: 2);
        folder.ToolTip = MeldeRio.Windows.App.Resources.Strings.Tools_ShowFolder;
        row.Children.Add(folder);
        return row;
    }

    private void RemovePicture(ToolInput input)
    {
        if (Running)
        {
            return;
        }
        State.Inputs.Remove(input);
        CurrentJob = null;
        RenderFiles();
        RenderOptions();
        if (State.Inputs.Count == 0)
        {
            AddButton.Focus();
        }
    }

    private void RenderPictureBanners()
    {
        TopBanners.Children.Clear();
        if (!IsPictureTool)
        {
            return;
        }

        if (ManyCompressed)
        {
            TopBanners.Children.Add(CompressSummary());
        }

        var needsConvert = State.Inputs.Count(i =>
            (PictureJob(i)?.Error ?? (PictureJob(i) == null ? i.Error : null)) == MeldeRio.Windows.Office.Jobs.OfficeErrorKind.EngineMissing);
        if (needsConvert > 0)
        {
            var action = ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_GetHeif, MeldeRio.Windows.App.Friends.PhotoFile.OpenHeifStore);
            TopBanners.Children.Add(Banner(true,
                needsConvert == 1 ? MeldeRio.Windows.App.Resources.Strings.Tools_HeifTitleOne : Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_HeifTitle, needsConvert),
                BatchFinished ? MeldeRio.Windows.App.Resources.Strings.Tools_HeifDetailDone : MeldeRio.Windows.App.Resources.Strings.Tools_HeifDetail,
                action));
        }

        // Already the target - one calm line instead of a row of "already" statuses.
        var good = State.Inputs.Where(i => i.Error == null).ToArray();
        if (ToolId == ToolIds.Picture && CurrentJob == null && good.Length > 0
            && good.All(AlreadyTarget))
        {
            var detail = _convertTarget == 1 ? MeldeRio.Windows.App.Resources.Strings.Tools_TargetJpg : MeldeRio.Windows.App.Resources.Strings.Tools_TargetPng;
            var message = good.Length switch
            {
                1 => Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_AllSameOne, TargetName),
                2 => Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_AllSameTwo, TargetName),
                var n => Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_AllSame, n, TargetName),
            };
            var paths = good.Select(i => i.Path).ToArray();
            TopBanners.Children.Add(Banner(false, message, Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_AllSameDetail, detail),
                ToolsVisual.Button(MeldeRio.Windows.App.Resources.Strings.Tools_CompressPicture, () => _host.Open(ToolIds.Compress, paths, false))));
        }
    }

    // The notice above the list: a warning or an information line with an optional action.
    private static Border Banner(bool warn, string title, string detail, Button? action)
    {
        var ink = warn ? ToolsKeys.AmberDark : ToolsKeys.Ink;
        var panel = new DockPanel();
        var icon = ToolsVisual.Glyph(warn ? MeldeRio.Windows.App.Resources.Strings.Icon_Warning : MeldeRio.Windows.App.Resources.Strings.Icon_Info, warn ? ToolsKeys.AmberDark : ToolsKeys.Blue, 18, 2, 12);
        icon.VerticalAlignment = VerticalAlignment.Top;
        panel.Children.Add(icon);
        if (action is not null)
        {
            action.VerticalAlignment = VerticalAlignment.Center;
            action.Margin = new Thickness(12, 0, 0, 0);
            DockPanel.SetDock(action, Dock.Right);
            panel.Children.Add(action);
        }

        var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        texts.Children.Add(ToolsVisual.Text(title, 13, ink, FontWeights.Bold));
        var body = ToolsVisual.Text(detail, 13, ink);
        body.Margin = new Thickness(0, 4, 0, 0);
        texts.Children.Add(body);
        panel.Children.Add(texts);

        var banner = new Border
        {
            Child = panel,
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(16, 14, 16, 14),
            Margin = new Thickness(0, 0, 0, 14),
        };
        banner.SetResourceReference(Border.BackgroundProperty, warn ? "WarningFill" : "BlueSurface");
        // A state announcement, not a status field.
        AutomationProperties.SetLiveSetting(banner, AutomationLiveSetting.Polite);
        AutomationProperties.SetName(banner, title + ", " + detail);

        return banner;
    }

    private void ConvertControls()
    {
        var hint = _convertTarget switch
        {
            0 => MeldeRio.Windows.App.Resources.Strings.Tools_JpgPictureHint,
            1 => MeldeRio.Windows.App.Resources.Strings.Tools_PngPictureHint,
            _ => MeldeRio.Windows.App.Resources.Strings.Tools_PdfPictureHint,
        };

        OptionsPanel.Children.Add(ToolsVisual.Card(ToolsVisual.Row(MeldeRio.Windows.App.Resources.Strings.Tools_ConvertToLabel, hint,
            Segment(
                MeldeRio.Windows.App.Resources.Strings.Tools_ConvertToLabel,
                [MeldeRio.Windows.App.Resources.Strings.Tools_TargetJpg, MeldeRio.Windows.App.Resources.Strings.Tools_TargetPng, MeldeRio.Windows.App.Resources.Strings.Tools_TargetPdf],
                _convertTarget, i =>
                {
                    _convertTarget = i;
                    if (BatchFinished)
                    {
                        CurrentJob = null;
                    }
                    RenderFiles();
                    RenderOptions();
                }))));
    }
}
#endif
