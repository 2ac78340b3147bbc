/*
 * Init-only merge options: an optional string-keyed password map and an optional file name.
 */
using System.Collections.Generic;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office.Pdf;

public sealed record MergePdfOptions
{
	public IReadOnlyDictionary<string, string>? Passwords { get; init; }
	public string? FileName { get; init; }
}
