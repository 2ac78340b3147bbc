/*
 * Merges several Word files into one output on the engine's STA thread. MergeWordAsync wraps the
 * request in a Work item whose first source stands as its input, and the queued job later reaches
 * MergeWord. MergeWord opens the first copy and saves it as the output, then appends each further
 * copy after a break chosen by the mode. Progress is reported as the fraction of copies done.
 * After the document is closed, WordMerger.RestoreSections post-processes the saved file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Word;

namespace MeldeRio.Windows.Office.Engines;

public sealed partial class MsOfficeEngine
{
    internal Task MergeWordAsync(string[] sources, string[] copies, string output, WordMergeMode mode,
        Action<double> progress, CancellationToken token)
    {
        // The first source stands as Input, so an empty array fails here before anything is
        // queued; sources and copies are used by the same index.
        Work work = new(sources[0], output, new(), true, token)
        { Merge = new(sources, copies, mode, progress) };
        return EnqueueReleased(work);
    }

    void MergeWord(Work work)
    {
        WordMergeRequest merge = work.Merge!;
        work.BeginFile(merge.Sources[0], merge.Copies[0]);
        work.ReserveOutput();
        Application app = GetApplication(OfficeFamily.Word, work);
        dynamic instance = app.Instance;
        instance.AutomationSecurity = 3;
        instance.DisplayAlerts = 0;
        dynamic? target = null;
        try
        {
            target = OpenDocument(app, merge.Copies[0]);
            work.ThrowIfStopped();
            // The output is written once from the first copy, so the later Save updates that same
            // file.
            target.SaveAs2(FileName: work.Output, FileFormat: 16, AddToRecentFiles: false);
            merge.Progress(1.0 / merge.Copies.Length);
            for (int index = 1; index < merge.Copies.Length; index++)
            {
                work.BeginFile(merge.Sources[index], merge.Copies[index]);
                dynamic? content = null, insertion = null;
                try
                {
                    content = target.Content;
                    // A collapsed range one before the content end marks the append point; the end
                    // is read again after the break because the break moves it.
                    int end = (int)content.End - 1;
                    insertion = target.Range(end, end);
                    insertion.InsertBreak(Type: merge.Mode == WordMergeMode.PageBreak ? 7 : 2);
                    Release(insertion);
                    insertion = null;
                    end = (int)content.End - 1;
                    insertion = target.Range(end, end);
                    insertion.InsertFile(FileName: merge.Copies[index], ConfirmConversions: false, Link: false, Attachment: false);
                    work.ThrowIfStopped();
                    merge.Progress((index + 1.0) / merge.Copies.Length);
                }
                finally { Release(insertion); Release(content); }
            }
            target.Save();
            work.ThrowIfStopped();
        }
        finally
        {
            if (target != null)
            {
                try { target.Close(false); }
                finally { Release(target); }
            }
        }
        // Runs after the document has been closed, and works on the saved output file.
        WordMerger.RestoreSections(merge.Copies, work.Output, merge.Mode, work.ThrowIfStopped);
        work.ThrowIfStopped();
    }

    sealed record WordMergeRequest(string[] Sources, string[] Copies, WordMergeMode Mode, Action<double> Progress);
}
