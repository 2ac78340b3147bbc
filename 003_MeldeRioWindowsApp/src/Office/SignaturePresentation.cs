/*
 * Turns signature validation results into wording, theme resource keys and symbols for display.
 * State maps a status to a summary symbol, color key, shape mark and short sentence. Sentence,
 * Notes, Pages and Signed build longer text from one signature, and Badge and AccessibleName
 * combine these pieces. Dates are formatted in Strings.Culture when it is set, otherwise in the
 * current UI culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Signatures;

namespace MeldeRio.Windows.App.Office;

/// <summary>Plain-language wording and presentation for a validation report. A failed
/// mathematical check is phrased for people as "the file has changed after signing", not
/// as a bare negative result.</summary>
internal static class SignaturePresentation
{
    /// <summary>
    /// None and any other unlisted status fall to the last arm.
    /// </summary>
    internal static (string Summary, string Color, string Mark, string Sentence)
        State(SignatureStatus status) => status switch
        {
            SignatureStatus.Valid => ("✓", "ThemeSuccess", "■", Strings.Tools_SigValid),
            SignatureStatus.ChangedAfterSigning => ("!", "ThemeDanger", "\u25B2", Strings.Tools_SigChanged),
            SignatureStatus.Invalid => ("×", "ThemeDanger", "\u25CF", Strings.Tools_SigInvalid),
            SignatureStatus.NotTrusted => ("?", "ThemeWarning", "\u25C6", Strings.Tools_SigNotTrusted),
            _ => ("?", "ThemePrimary", "\u25FB", Strings.Tools_SigNone),
        };

    /// <summary>
    /// A changed signature with no known pages gets its own wording; otherwise the singular or
    /// plural template is chosen by page count and filled with the formatted page list.
    /// </summary>
    internal static string Sentence(SignatureInfo info) => info.Status switch
    {
        SignatureStatus.Valid => Strings.Tools_SigValidSentence,
        SignatureStatus.ChangedAfterSigning => info.ChangedPages.Count == 0
            ? Strings.Tools_SigChangedUnknownSentence
            : Strings.Format(info.ChangedPages.Count == 1
                    ? Strings.Tools_SigChangedOneSentence
                    : Strings.Tools_SigChangedSentence,
                  Pages(info.ChangedPages)),
        SignatureStatus.Invalid => Strings.Tools_SigInvalidSentence,
        SignatureStatus.NotTrusted => Strings.Format(
            Strings.Tools_SigNotTrustedSentence, info.Issuer),
        _ => Strings.Tools_SigNoneSentence
    };

    internal static IEnumerable<string> Notes(SignatureInfo info)
    {
        // Both notes may appear, in this order; if neither applies the sequence is empty.
        if (info.LaterChangesUnknown) yield return Strings.Tools_SigLaterUnknown;
        if (info.TimestampProblem) yield return Strings.Tools_SigTimestampProblem;
    }

    /// <summary>How many signatures the numeral is announced as.</summary>
    internal static string Count(int count) => count == 1
        ? Strings.Tools_SigCountOne
        : Strings.Format(Strings.Tools_SigCount, count);

    /// <summary>
    /// Without signatures only the no-signature text is shown; otherwise the count and overall
    /// sentence are joined by a middle dot.
    /// </summary>
    internal static string Badge(SignatureReport report) =>
        report.Overall == SignatureStatus.None ? Strings.Tools_SigNone
        : Count(report.Signatures.Count) + " · " + State(report.Overall).Sentence;

    internal static string Pages(IEnumerable<int> pages)
    {
        // Zero and negative numbers and duplicates are dropped and the rest sorted: {5, 3, 4, 9,
        // 3, 0} becomes [3, 4, 5, 9].
        var sorted = pages.Where(p => p > 0).Distinct().Order().ToArray();
        var parts = new List<string>();
        for (int i = 0; i < sorted.Length; i++)
        {
            // The inner loop moves i to the end of a consecutive run, so [3, 4, 5, 9] gives the
            // parts "3–5" and "9".
            int start = sorted[i]; while (i + 1 < sorted.Length && sorted[i + 1] == sorted[i] + 1) i++;
            parts.Add(start == sorted[i] ? start.ToString(CultureInfo.CurrentCulture)
                : $"{start}–{sorted[i]}");
        }
        // The last part is attached with the localized "and" text: "3–5" and "9" join as "3–5" +
        // and + "9".
        string joined = parts.Count <= 1 ? string.Join(", ", parts)
            : string.Join(", ", parts.SkipLast(1)) + Strings.Tools_SigAnd + parts[^1];
        // The singular template is used only for exactly one page, so a single range such as 3–5
        // uses the plural one, as does an empty list.
        return Strings.Format(
            sorted.Length == 1 ? Strings.Tools_SigPage : Strings.Tools_SigPages, joined);
    }

    private static CultureInfo Culture => Strings.Culture ?? CultureInfo.CurrentUICulture;

    /// <summary>
    /// English uses a fixed month-day-year pattern; other languages use the culture's short date.
    /// </summary>
    private static string DateFormat => Culture.TwoLetterISOLanguageName == "en" ? "MM-dd-yyyy" : "d";

    internal static string Date(DateTimeOffset value) => value.ToLocalTime().ToString(DateFormat, Culture);

    internal static string Signed(SignatureInfo info, bool accessible = false)
    {
        // The accessible form spells out the month, and the timestamp suffix is added only when
        // the time came from a timestamp.
        if (info.SigningTime is not { } signedAt) return Strings.Tools_SigTimeUnknown;
        return Strings.Format(Strings.Tools_SigSigned,
            signedAt.ToLocalTime().ToString(accessible ? "MMMM d, yyyy" : DateFormat, Culture),
            signedAt.ToLocalTime().ToString("t", Culture))
            + (info.TimeSource == TimeSource.Timestamp
                ? Strings.Tools_SigTimestamp : "");
    }

    /// <summary>
    /// The organization and its comma are left out when it is empty.
    /// </summary>
    internal static string AccessibleName(SignatureInfo info) =>
        $"{info.SignerName}{(info.Organization.Length > 0 ? ", " + info.Organization : "")}, "
        + $"{State(info.Status).Sentence}, {Signed(info, true)}";
}
