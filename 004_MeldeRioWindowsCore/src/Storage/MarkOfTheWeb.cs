using System;
using System.IO;

namespace MeldeRio.Windows.Core.Storage;

/// <summary>
/// Applies the Windows "Mark of the Web" to a downloaded binary so SmartScreen evaluates it as Internet
/// content. It works for a pure per-user install (per-user ADS, no admin).
///
/// Writes <c>:Zone.Identifier</c> directly. Never throws for I/O, permission or unsupported-stream failures.
/// </summary>
public static class MarkOfTheWeb
{
    /// <summary>
    /// With no source, the ReferrerUrl line is left out and only the zone is recorded.
    /// </summary>
    public static void Apply(string path, Uri? source = null)
    {
        // The 3-line shape SmartScreen honours. ZoneId=3 is the Internet zone.
        // Alternate data streams are NTFS's; elsewhere the name would make a second, visible file.
        if (!OperatingSystem.IsWindows()) return;
        var content = "[ZoneTransfer]\r\nZoneId=3\r\n"
                      + (source is null ? string.Empty : "ReferrerUrl=" + source.AbsoluteUri + "\r\n");
        try
        {
            // The ":Zone.Identifier" suffix writes an NTFS alternate data stream on the file and
            // replaces any existing one.
            File.WriteAllText(path + ":Zone.Identifier", content);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // FAT/removable media, offline, or a permission problem: a best-effort tag is not worth failing
            // the caller.
        }
    }
}
