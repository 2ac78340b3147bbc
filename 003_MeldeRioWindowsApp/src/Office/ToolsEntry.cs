/*
 * Turns a list of dropped paths into a ToolsDrag, which is a hint string plus an ordered list of
 * ToolsTarget entries, or into null when nothing in the drop is recognised. Classify leaves
 * folders out of its counts and then takes one branch: every entry matches the pelbera.byw.ZA()
 * extension, only some do, all are pictures, all are office documents, or anything else. Callers
 * supply the engine check, the folder test, an optional per-file inspector and a size source. Each
 * branch adds its targets through the local Add, and every non-null result ends with a target that
 * has a null id and Tools_OpenInTools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MeldeRio.Windows.App.Office;

// Works out which tools a drop offers, and the hint shown with them: PDFs, pictures, office documents, or a mix.
static class ToolsEntry
{
    internal const string EditPicture = "edit-picture";

    // The two columns of the tools popup, by tool id.
    internal static readonly string[][] PopupColumns =
    [
        [pelbera.byw.aAd(), pelbera.byw.yl(), pelbera.byw.yq(), pelbera.byw.yr(), pelbera.byw.ZD(), pelbera.byw.Zd(), pelbera.byw.yM(), pelbera.byw.ym()],
        [pelbera.byw.ZV(), pelbera.byw.Zt(), pelbera.byw.Zv(), pelbera.byw.yS(), pelbera.byw.yR(), pelbera.byw.Za()],
    ];

    /// <summary>
    /// engine says whether a family can be opened, and pdf may be null, which makes every per-file
    /// detail fall back to a generic sub-line. canEdit and heif matter only in the picture branch.
    /// </summary>
    internal static ToolsDrag? Classify(IReadOnlyList<string> files,
        Func<MeldeRio.Windows.Office.Engines.OfficeFamily, bool> engine, Func<string, bool> isFolder,
        Func<string, (int Pages, int Signatures)?>? pdf = null, Func<string, long>? length = null,
        bool canEdit = false, bool heif = true)
    {
        // SafeLength reads 0 for any file it cannot stat, so a size total can come out low but
        // never throws.
        length ??= SafeLength;
        if (files.Count == 0) return null;

        // families lines up index by index with files. Folders and unknown extensions both give
        // null, so the office branch needs every entry to be recognised.
        var families = files.Select(f => isFolder(f) ? null
            : MeldeRio.Windows.Office.Engines.OfficeFormats.FamilyOf(Path.GetExtension(f))).ToArray();
        var pdfs = files.Count(f => !isFolder(f) && Path.GetExtension(f)
            .Equals(pelbera.byw.ZA(), StringComparison.OrdinalIgnoreCase));
        var pictures = files.Count(f => !isFolder(f) && ToolsCatalog.IsPicture(f));
        // A drop holding only folders or unrecognised files offers nothing.
        if (families.All(f => f is null) && pdfs == 0 && pictures == 0) return null;

        var targets = new List<ToolsTarget>();
        var hint = MeldeRio.Windows.App.Resources.Strings.Tools_ToPdf;
        // The comparison is with files.Count, which includes folders. With two matching files and
        // one folder, pdfs is 2 of 3, so the drop falls to the Tools_AllTools hint.
        var allPdfs = pdfs == files.Count;
        var onePdf = allPdfs && files.Count == 1;
        if (allPdfs)
        {
            hint = onePdf ? MeldeRio.Windows.App.Resources.Strings.Tools_HintPdf : MeldeRio.Windows.App.Resources.Strings.Tools_HintPdfs;
            // An entry is null where no inspector was given or the inspector could not read that
            // file.
            var inspected = files.Select(f => pdf?.Invoke(f)).ToArray();
            var bytes = ToolsVisual.Size(files.Sum(length));
            if (onePdf)
            {
                // The signature count picks the wording. 0 and 1 have fixed strings, and any other
                // count is formatted in, so 3 gives Tools_SigCount with 3.
                var count = inspected[0] is { } one
                    ? one.Signatures switch
                    {
                        0 => MeldeRio.Windows.App.Resources.Strings.Tools_SigNone,
                        1 => MeldeRio.Windows.App.Resources.Strings.Tools_SigCountOne,
                        var n => MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SigCount, n),
                    }
                    : MeldeRio.Windows.App.Resources.Strings.Tools_AllForFile;
                Add(pelbera.byw.ZV(), count);
                Add(pelbera.byw.Zt(), inspected[0] is { } p ? MeldeRio.Windows.App.Resources.Strings.PageCount(p.Pages) : MeldeRio.Windows.App.Resources.Strings.Tools_PickOrder);
                Add(pelbera.byw.Za(), MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SubSizeNow, bytes));
            }
            else
            {
                // The page total is shown only if every file was inspected, and one unreadable
                // file switches the line to Tools_PickOrder. Files with 4 and 6 pages give 2 files
                // and 10 pages.
                Add(pelbera.byw.yS(), inspected.All(i => i is { }) ? MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_FilesPages, files.Count, inspected.Sum(i => i!.Value.Pages)) : MeldeRio.Windows.App.Resources.Strings.Tools_PickOrder);
                Add(pelbera.byw.Za(), MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SubFilesSize, files.Count, bytes));
            }
        }
        else if (pdfs > 0)
            hint = MeldeRio.Windows.App.Resources.Strings.Tools_AllTools;
        else if (pictures == files.Count)
        {
            var total = ToolsVisual.Size(files.Sum(length));
            // A single picture this machine has no decoder for is offered locked, with only the way to the tools left open.
            var needs = !heif && files is [var only] && Path.GetExtension(only).Equals(pelbera.byw.dc(), StringComparison.OrdinalIgnoreCase);
            if (files.Count == 1)
            {
                hint = MeldeRio.Windows.App.Resources.Strings.Tools_HintPicture;
                // The edit target appears only when canEdit is set, and it is locked in the needs
                // case.
                if (canEdit) targets.Add(new(pelbera.byw.aab(), MeldeRio.Windows.App.Resources.Strings.Drop_Edit, needs ? MeldeRio.Windows.App.Resources.Strings.Tools_NeedsHeif : MeldeRio.Windows.App.Resources.Strings.Drop_EditHint, false, needs));
            }
            else
            {
                hint = MeldeRio.Windows.App.Resources.Strings.Tools_HintPictures;
                Add(pelbera.byw.yl(), MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SubPicturesPdf, files.Count));
            }
            Add(pelbera.byw.ZD(), needs ? MeldeRio.Windows.App.Resources.Strings.Tools_NeedsHeif : MeldeRio.Windows.App.Resources.Strings.Tools_SubConvertPicture, locked: needs);
            Add(pelbera.byw.Zd(), needs ? MeldeRio.Windows.App.Resources.Strings.Tools_NeedsHeif : files.Count == 1 ? MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SubSizeNow, total) : MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SubPicturesSize, files.Count, total), locked: needs);
            // The early return lets this entry carry Tools_OpenHeif in place of the generic
            // open-in-tools entry added at the end.
            if (needs)
            {
                targets.Add(new(null, MeldeRio.Windows.App.Resources.Strings.Tools_OpenInTools, MeldeRio.Windows.App.Resources.Strings.Tools_OpenHeif, false, false));
                return new(hint, targets);
            }
        }
        else if (families.All(f => f is not null))
        {
            // One family without an engine locks the output target for the whole drop, not just
            // for that file.
            var unreadable = families.Any(f => !engine(f!.Value));
            Add(pelbera.byw.aAd(), unreadable ? MeldeRio.Windows.App.Resources.Strings.Tools_NeedsEngine
                : files.Count > 1 && families.All(f => f!.Value == MeldeRio.Windows.Office.Engines.OfficeFamily.Excel)
                    ? MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_SubWorkbooks, files.Count)
                    : OutputSub(files), locked: unreadable);
            if (files.Count > 1 && files.All(WordPresentation.Accepts)) { hint = MeldeRio.Windows.App.Resources.Strings.Tools_HintMerge; Add(pelbera.byw.ym(), MeldeRio.Windows.App.Resources.Strings.Tools_PickOrder); }
            // An all-Excel drop of two or more files can also pass the WordPresentation check
            // above. In that case both merge targets are added, and the hint is the same either
            // way.
            if (files.Count > 1 && families.All(f => f!.Value == MeldeRio.Windows.Office.Engines.OfficeFamily.Excel))
            {
                hint = MeldeRio.Windows.App.Resources.Strings.Tools_HintMerge;
                Add(pelbera.byw.yM(), MeldeRio.Windows.App.Resources.Strings.Tools_PickHow);
            }
        }
        else hint = MeldeRio.Windows.App.Resources.Strings.Tools_AllTools;

        // onePdf can only be true in the all-match branch, so Tools_MorePdf appears only for a
        // single matching file.
        targets.Add(new(null, MeldeRio.Windows.App.Resources.Strings.Tools_OpenInTools, onePdf ? MeldeRio.Windows.App.Resources.Strings.Tools_MorePdf : MeldeRio.Windows.App.Resources.Strings.Tools_AllForFile, false, false));
        return new(hint, targets);

        // Add finds the tool in ToolsCatalog.All, and Single throws if the id is missing or
        // appears twice. The Za and ZD ids get short labels in place of the catalog name. The
        // fourth argument is true for aAd and Za, and for Zd only when exactly one file was
        // dropped.
        void Add(string id, string sub, bool locked = false)
        {
            var tool = ToolsCatalog.All.Single(t => t.Id == id);
            targets.Add(new(id, id == pelbera.byw.Za() ? MeldeRio.Windows.App.Resources.Strings.Tools_Compress : id == pelbera.byw.ZD() ? MeldeRio.Windows.App.Resources.Strings.Tools_ConvertShort : tool.Name, sub,
                id == pelbera.byw.aAd() || id == pelbera.byw.Za() || (id == pelbera.byw.Zd() && files.Count == 1), locked));
        }
    }

    /// <summary>
    /// An IO, permission or path-format error gives 0, so one bad path does not stop the
    /// classification.
    /// </summary>
    static long SafeLength(string path) { try { return new FileInfo(path).Length; } catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException) { return 0; } }

    // one file is named, more than one are only counted
    static string OutputSub(IReadOnlyList<string> files) =>
        files.Count == 1
            ? MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_NextToOriginal, Path.GetFileNameWithoutExtension(files[0]) + pelbera.byw.ZA())
            : MeldeRio.Windows.App.Resources.Strings.Format(MeldeRio.Windows.App.Resources.Strings.Tools_NextToOriginals, files.Count);
}
