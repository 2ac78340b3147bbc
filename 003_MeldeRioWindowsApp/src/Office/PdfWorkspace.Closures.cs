/*
 * Small helper classes nested in the PDF workspace keep state in fields and expose methods that
 * serve as callbacks and event handlers. Their methods read fields that must be set before they
 * run. OpenAttempt opens a file on a worker thread with an optional password, checks every page
 * size and may also open an editor. PageRenderer renders pages from the active document and can
 * trim its native cache as it goes. HitPainter and OverlayPainter place shapes on a page's overlay
 * canvas. SignatureCard and ChangedPageLink connect signature cards to selection, certificate
 * details and page navigation.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;
using MeldeRio.Windows.Office.Signatures;

namespace MeldeRio.Windows.App.Office;

/// <summary>The reader/organizer/editor workspace shown while a PDF is open. Documents
/// that are too large to open for editing stay readable.</summary>
internal sealed partial class PdfWorkspace
{
    sealed class PageHelpers
    {
        /// <summary>
        /// Source, page index and rotation form a tuple key, so two slots with the same three
        /// values compare equal.
        /// </summary>
        internal (string, int, int) SlotKey(PageSlot p) =>
            (p.Source, p.SourceIndex, p.Rotation);

        /// <summary>
        /// Mark names are compared ordinally, so case matters and duplicate names collapse into one
        /// entry.
        /// </summary>
        internal IReadOnlySet<string> MarkNames(PageSlot p) =>
            p.Marks.Select(m => m.Nm).ToHashSet(StringComparer.Ordinal);

        internal void CollectGarbage()
        {
            // The second collection picks up objects whose finalizers ran during the wait.
            GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect();
        }
    }

    sealed class FullCopy
    {
        public PdfPageEditor editor;
        public string source;
        public string output;
        public CancellationToken token;
        internal async Task WriteAsync()
        {
            // With no editor the source bytes are copied as they are; otherwise every page index
            // from 0 to Count-1 is extracted to the output.
            if (editor == null)
                File.Copy(source, output);
            else
                await editor.ExtractAsync(Enumerable.Range(0, editor.Pages.Count).ToArray(), output, token);
        }
    }

    sealed class SignatureCard
    {
        public PdfWorkspace owner;
        public SignatureInfo info;
        public int index;
        public System.Windows.Controls.Border details;
        public System.Windows.Controls.Border card;
        public System.Windows.Controls.StackPanel content;
        internal void ShowCertificate() => owner.ShowCertificate(info);

        internal void ToggleDetails()
        {
            // HashSet.Add returns false when the index is already present, so a second call
            // removes it and the details visibility then follows set membership.
            if (!owner._certificateDetails.Add(index)) owner._certificateDetails.Remove(index);
            details.Visibility = owner._certificateDetails.Contains(index) ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void CardMouseDown(object sender, MouseButtonEventArgs e)
        {
            owner.SelectSignature(index);
            // Marking the press handled stops it from bubbling to parents that would also react.
            e.Handled = true;
        }

        internal void CardKeyDown(object sender, KeyEventArgs e)
        {
            // Only keys pressed while the card itself has focus select it; keys from focused child
            // controls are ignored.
            if (ReferenceEquals(e.OriginalSource, card) && e.Key is Key.Enter or Key.Space)
            {
                owner.SelectSignature(index);
                e.Handled = true;
            }
        }

        internal void AddNote(string text)
        {
            var note = ToolsVisual.Text(text, 12, "?");
            // The top margin of 8 separates each added note from the content above it.
            note.Margin = new(0, 8, 0, 0);
            content.Children.Add(note);
        }
    }

    sealed class ChangedPageLink
    {
        public int number;
        public SignatureCard signature;
        /// <summary>
        /// The link number is 1-based while GoToPage takes an index, so page 3 goes to index 2.
        /// </summary>
        internal void Click(object sender, System.Windows.RoutedEventArgs e) => signature.owner.GoToPage(number - 1);
    }

    sealed class HitPainter
    {
        public double scale;
        public PageVisual visual;
        public int page;
        internal void Paint(IEnumerable<PdfTextRect> rects, string fill, bool current = false)
        {
            foreach (var r in rects)
            {
                // Hit rectangles are in page units and are scaled to the canvas; a width of 50 at
                // scale 1.5 gives 75.
                var rect = new System.Windows.Shapes.Rectangle
                {
                    Width = r.Width * scale,
                    Height = r.Height * scale,
                    StrokeThickness = current ? 2 : 0,
                    Opacity = 0.4,
                    // The match must not intercept the press beneath it.
                    IsHitTestVisible = false,
                };
                // A resource reference lets the fill follow theme changes instead of fixing the
                // current brush.
                rect.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, fill);
                if (current) rect.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "ThemePrimary");
                System.Windows.Controls.Canvas.SetLeft(rect, r.X * scale);
                System.Windows.Controls.Canvas.SetTop(rect, r.Y * scale);
                visual.Overlay.Children.Add(rect);
            }
        }

        internal bool OnPage(PdfSearchHit h) => h.Page == page;
    }

    sealed class OpenAttempt
    {
        public string path;
        public PdfWorkspace owner;
        public CancellationToken token;
        public PdfiumDocument candidate;
        public SizeF[] sizes;
        public PdfPageEditor editor;
        public string signaturePassword;
        /// <summary>
        /// On success the document, sizes, editor and password are stored in fields and the page
        /// count is returned; failures and cancellation surface as exceptions.
        /// </summary>
        internal async Task<int> TryOpenAsync(string password)
        {
            (PdfiumDocument Candidate, SizeF[] Sizes, PdfPageEditor Editor) opened =
                await Task.Run(() =>
                {
                    token.ThrowIfCancellationRequested();
                    var document = PdfiumDocument.Open(path, password);
                    try
                    {
                        var count = document.PageCount;
                        // A document reporting zero or fewer pages is treated as corrupt.
                        if (count <= 0)
                            throw new OfficeException(OfficeErrorKind.CorruptFile, path);
                        var sizes = new SizeF[count];
                        for (int page = 0; page < count; page++)
                        {
                            token.ThrowIfCancellationRequested();
                            sizes[page] = document.PageSize(page);
                            // NaN, infinite, zero or negative widths and heights all count as
                            // corrupt.
                            if (!float.IsFinite(sizes[page].Width)
                                || !float.IsFinite(sizes[page].Height)
                                || sizes[page].Width <= 0
                                || sizes[page].Height <= 0)
                                throw new OfficeException(OfficeErrorKind.CorruptFile, path);
                        }
                        PdfPageEditor editor = null;
                        // Files over the size limit stay readable; an editor is still
                        // opened while organizing or drawing.
                        if (new FileInfo(path).Length <= 64L * 1024 * 1024
                            || owner._organizing || owner._drawing)
                            try
                            {
                                // Only the too-large-to-edit limit error is swallowed, which
                                // leaves the editor null; any other error reaches the outer catch.
                                editor = PdfPageEditor.Open(path, password);
                            }
                            catch (OfficeException error) when (
                                error.Kind == OfficeErrorKind.LimitExceeded
                                && error.Message == Strings.Pdf_TooLargeToEdit)
                            {
                            }
                        return (document, sizes, editor);
                    }
                    catch
                    {
                        // The document is disposed on any failure inside the worker, including
                        // cancellation, before the error is rethrown.
                        document.Dispose();
                        throw;
                    }
                }, token);
            // The fields are assigned only after the worker has finished without error.
            candidate = opened.Candidate; sizes = opened.Sizes; editor = opened.Editor;
            signaturePassword = password;

            // A cancellation requested during the open still ends in an exception here rather than
            // a page count.
            token.ThrowIfCancellationRequested();
            return sizes.Length;
        }

        internal Task<string> AskPasswordAsync(bool wrong)
        {
            // Null means no password, both when the attempt is cancelled and when the dialog is
            // dismissed.
            if (token.IsCancellationRequested) return Task.FromResult<string>(null);
            var dialog = new PdfPasswordDialog(System.Windows.Window.GetWindow(owner), path, wrong);
            return Task.FromResult(dialog.ShowDialog() == true ? dialog.Password : null);
        }
    }

    sealed class PageRenderer
    {
        public PdfWorkspace owner;
        public PdfiumDocument activeDocument;
        public System.Collections.Generic.IReadOnlySet<string>[] sourceMarks;
        public bool trimNativeCache;
        public int rendered;
        public string password;
        internal RenderedPage Render(int page, double dpi, CancellationToken cancel)
        {
            // This records whether any render ran on the UI thread.
            if (owner.Dispatcher.CheckAccess()) owner.RenderedOnDispatcher = true;
            var result = activeDocument.Render(page, dpi, true,
                cancel, sourceMarks?[page]);
            // Because of the short-circuit, the counter only advances while trimming is on; the
            // cache is trimmed on the 32nd, 64th and later renders.
            if (trimNativeCache && ++rendered % 32 == 0)
                activeDocument.TrimCache(password);
            owner.RenderCount++;
            return result;
        }
    }

    sealed class OverlayPainter
    {
        public PdfWorkspace owner;
        public int page;
        public System.Windows.Controls.Canvas overlay;
        internal bool IsNotDrawText(System.Windows.UIElement c) => c != owner._drawText;

        /// <summary>
        /// A mark is hidden only while a gesture on this page is moving a mark with the same name.
        /// </summary>
        internal bool IsNotMoving(PdfMark m) =>
            owner._gesturePage != page || owner._movingMark?.Nm != m.Nm;

        internal bool IsSelected(PdfMark m) => m.Nm == owner._selectedMark;

        internal void Place(System.Windows.UIElement element, double x, double y)
        {
            System.Windows.Controls.Canvas.SetLeft(element, x);
            System.Windows.Controls.Canvas.SetTop(element, y);
            overlay.Children.Add(element);
        }
    }

    sealed class EditorRelease
    {
        public PdfPageEditor editor;
        /// <summary>
        /// The task parameter lets this serve as a continuation; the editor is disposed whatever
        /// the task's outcome.
        /// </summary>
        internal void Release(Task completed) => editor.Dispose();
    }
}
