/*
 * Starts the current tool's run. It checks the host and the inputs, then for PDF-based tools reads
 * each file to obtain its pages and password. Next it builds the tool-specific options object and
 * picks an output folder. Finally it enqueues one batch on the runner and shows the resulting job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Word;

namespace MeldeRio.Windows.App.Office;

sealed partial class PdfToolsScreen
{
	internal async Task StartAsync(bool useDefaults = false)
	{
		// Stops when already busy, disposed, or the host refuses this tool.
		if (Busy || _disposed || !await _host.AllowRunAsync(ToolId))
		{
			return;
		}
		if (IsPictureTool)
		{
			StartPictures(useDefaults);
			return;
		}
		// The defaults reset strong compression and clear the chosen folder before validation.
		if (useDefaults && IsCompress)
		{
			_compressionLevel = PdfCompressionLevel.Strong;
            _folder = null;
			RenderOptions();
		}
		if (useDefaults && ToolId == ToolIds.PdfToWord)
		{
			_folder = null;
			RenderOptions();
		}
		UpdateAction();
		if (!_valid || Busy || _disposed)
		{
			return;
		}
		// `_loading` is raised so `UpdateAction` shows loading. Reading stops at the first failed
		// or cancelled file, which also ends the whole start. The finally block still lowers the
		// counter and re-renders.
		if (ToolId is not (ToolIds.PicturesToPdf or ToolIds.MergeExcel or ToolIds.MergeWord))
		{
			_loading++;
			UpdateAction();
			try
			{
				foreach (var input in State.Inputs)
				{
					try
					{
						if (!await ReadPdfAsync(input))
						{
							return;
						}
					}
					catch (Exception exception)
					{
						// The read error is stored on the input, so it can be shown with that
						// file.
						input.Error = OfficeErrors.Classify(exception);
						return;
					}
				}
			}
			finally
			{
				_loading--;
				if (!_disposed)
				{
					RenderFiles();
					RenderOptions();
				}
			}
		}
		// Validation is repeated because reading may have set errors on inputs.
		UpdateAction();
		if (!_valid || _disposed)
		{
			return;
		}
		var inputs = State.Inputs.Select(f => f.Path).ToArray();
		// Password maps are keyed by path and include only inputs that have a password. Export and
		// split use the first input's password.
		object options = ToolId switch
		{
			ToolIds.PicturesToPdf => _pictureOptions with
			{
				Rotations = State.Inputs.Select(f => f.Rotation).ToArray()
			},
			ToolIds.PdfToPictures => _exportOptions with
			{
				Pages = PagesText(),
				Password = State.Inputs[0].Password
			},
			ToolIds.MergePdf => new MergePdfOptions
			{
				FileName = MergeName(),
				Passwords = State.Inputs
					.Where(f => f.Password is not null)
					.ToDictionary(f => f.Path, f => f.Password!, StringComparer.OrdinalIgnoreCase)
			},
			ToolIds.CompressPdf => new CompressPdfOptions
			{
				Level = _compressionLevel,
				Passwords = State.Inputs
					.Where(f => f.Password is not null)
					.ToDictionary(f => f.Path, f => f.Password!)
			},
			ToolIds.MergeExcel => _excelOptions with
			{
				FileName = MergeName(),
				SourceColumnTitle = Strings.Tools_ExcelSource
			},
			ToolIds.MergeWord => new MergeWordOptions
			{
				Mode = _wordMode,
				FileName = MergeName()
			},
			ToolIds.PdfToWord => new PdfToWordOptions
			{
				Passwords = State.Inputs
					.Where(f => f.Password is not null)
					.ToDictionary(f => f.Path, f => f.Password!, StringComparer.OrdinalIgnoreCase)
			},
			_ => SplitOptions() with
			{
				Password = State.Inputs[0].Password
			}
		};
		var folder = _folder;
		// With no folder chosen, the export folder goes next to the first input. " (1)", " (2)"
		// and so on are appended while a folder or file already holds that name.
		if (ToolId == ToolIds.PdfToPictures && folder == null)
		{
			var preferred = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(inputs[0]))!, Strings.Format(Strings.Tools_PicturesOutputName, Path.GetFileNameWithoutExtension(inputs[0])));
			folder = preferred;
			var index = 1;
			while (Directory.Exists(folder) || File.Exists(folder))
			{
				folder = preferred + " (" + index.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
				index++;
			}
		}
		// With one job per file, each path forms its own list; otherwise all inputs go into a
		// single job. `CurrentJob` is the first job of the new batch.
		var batch = _runner.Enqueue(ToolId, OneJobPerFile
			? inputs.Select(path => (IReadOnlyList<string>)[path]).ToArray()
			: [inputs], folder, options);
		CurrentJob = _runner.Jobs.First(job => job.BatchId == batch);
		if (IsMerge)
		{
			RenderMergeResult(true);
		}
		RenderFiles();
		if (IsCompress)
		{
			RenderOptions();
		}
		Update(CurrentJob);
	}
}
