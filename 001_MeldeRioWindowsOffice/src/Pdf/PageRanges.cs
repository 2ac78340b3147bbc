/*
 * Turns a comma-separated list of one-based page numbers and ranges into distinct zero-based page
 * indices, in the order first named. Any item it cannot fully use raises one error that quotes the
 * valid page range.
 */
using MeldeRio.Windows.Office.Jobs;
using System.Globalization;

namespace MeldeRio.Windows.Office.Pdf;

/// <summary>Parses user-facing page specifications.</summary>
public static class PageRanges
{
    /// <summary>Parses forwards ranges such as 1-3, 5, 8-10.</summary>
    public static IReadOnlyList<int> Parse(string text, int pageCount)
    {
        List<int> pages = [];
        // Keeps only the first occurrence, so "3-5, 4" yields indices 2, 3, 4.
        HashSet<int> seen = [];
        if (string.IsNullOrWhiteSpace(text) || pageCount < 1)
        {
            throw Error();
        }

        foreach (string item in text.Split(','))
        {
            string[] sides = item.Trim().Split('-');
            int start;
            int end;
            if (sides.Length == 1)
            {
                // An empty item, as in "1,,2", fails number parsing and is rejected.
                start = end = ParseNumber(sides[0]);
            }
            else if (sides.Length == 2 && (sides[0].Trim().Length > 0 || sides[1].Trim().Length > 0))
            {
                // A blank side leaves the range open, so "-3" starts at page 1 and "5-" ends at
                // the last page; "1-2-3" is rejected.
                start = sides[0].Trim().Length == 0 ? 1 : ParseNumber(sides[0]);
                end = sides[1].Trim().Length == 0 ? pageCount : ParseNumber(sides[1]);
            }
            else
            {
                throw Error();
            }

            if (start < 1 || end > pageCount || start > end)
            {
                throw Error();
            }

            for (int page = start - 1; page < end; page++)
            {
                if (seen.Add(page))
                {
                    pages.Add(page);
                }
            }
        }

        return pages.AsReadOnly();

        // NumberStyles.None rejects signs and separators, so only plain digits pass.
        int ParseNumber(string value) =>
            int.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int number)
                ? number
                : throw Error();

        OfficeException Error() =>
            new(OfficeErrorKind.Unsupported, null, null, $"Enter pages from 1 to {pageCount}, for example 1-3, 5, 8-10. Ranges must run forwards.");
    }
}
