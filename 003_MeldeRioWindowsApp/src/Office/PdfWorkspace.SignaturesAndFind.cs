/*
 * Builds the signature side panel of a PDF workspace and runs its text search and drag selection.
 * ShowSignatures turns the current _signatureReport into one card per signature through
 * SignatureCard. Each card carries a status badge, clickable changed-page numbers, notes, an
 * optional trust button and collapsible certificate details. SignatureRect maps each widget area
 * onto a displayed page, so clicks, selection and the outline frame share one geometry. FindAsync
 * searches the pages one after another on the thread pool and maps the glyph boxes into organiser
 * slots, and NavigateHit steps through the hits. Drag selection records points and is throttled by
 * the timers that InitializeText creates, so InitializeText must run before the find or selection
 * handlers fire.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Signatures;

namespace MeldeRio.Windows.App.Office;

sealed partial class PdfWorkspace
{
    /// <summary>
    /// The index is the signature's position in the report and keys _certificateDetails and
    /// _signatureSelected. The card is appended to _signatureCards, so list positions match report
    /// indices only when cards are built in order from an empty list, as ShowSignatures does.
    /// </summary>
    Border SignatureCard(SignatureInfo info, int index)
    {
        var content = new StackPanel();
        DockPanel identity = new();
        System.Windows.Shapes.Path icon = new()
        {
            Data = Geometry.Parse("M12 2.75 19 6v5.2c0 4.2-2.8 7.85-7 9.05-4.2-1.2-7-4.85-7-9.05V6l7-3.25ZM9 12.1l2 2 4-4.2"),
            Width = 18, Height = 18, Stretch = Stretch.Uniform, StrokeThickness = 2, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center
        };
        icon.SetResourceReference(Shape.StrokeProperty, "CBBrush.Secondary");
        Border mark = new() { Child = icon, Width = 36, Height = 36, CornerRadius = new(10), Margin = new(0, 0, 10, 0) };
        mark.SetResourceReference(Border.BackgroundProperty, "CBBrush.Surface2");
        identity.Children.Add(mark);
        StackPanel signer = new();
        signer.Children.Add(ToolsVisual.Text(info.SignerName, 14, "CBBrush.Text", FontWeights.Bold));
        // The organisation line is left out when the string is empty.
        if (info.Organization.Length > 0)
            signer.Children.Add(ToolsVisual.Text(info.Organization, 12, "CBBrush.Secondary"));
        identity.Children.Add(signer);
        content.Children.Add(identity);

        // The border key colours the card's outline, the background key colours the badge, and
        // status supplies the badge's words.
        var (border, background, label, status) = SignaturePresentation.State(info.Status);
        Border badge = new() { Child = SignatureLabel(status, info.Status), CornerRadius = new(13), Padding = new(8, 4, 10, 4), HorizontalAlignment = HorizontalAlignment.Left, Margin = new(0, 8, 0, 0) };
        badge.SetResourceReference(Border.BackgroundProperty, background);
        content.Children.Add(badge);

        var sentence = ToolsVisual.Text(SignaturePresentation.Sentence(info), 12.5, "CBBrush.TextSecondary");
        sentence.Margin = new(0, 8, 0, 0);
        // Page numbers become links only for a signature changed after signing with pages listed,
        // and only if the formatted page list appears verbatim in the sentence; otherwise the
        // plain sentence stays.
        if (info.Status == SignatureStatus.ChangedAfterSigning && info.ChangedPages.Count > 0)
        {
            var pages = SignaturePresentation.Pages(info.ChangedPages);
            var offset = sentence.Text.IndexOf(pages, StringComparison.Ordinal);
            if (offset >= 0)
            {
                var text = sentence.Text;
                // The text is cleared so that the sentence can be rebuilt from three inline parts:
                // the text before the page list, the list itself, and the text after it.
                sentence.Text = string.Empty;
                sentence.Inlines.Add(new Run(text[..offset]));
                // The capture group keeps the digit runs in the split result. For example, "3, 5"
                // yields "", "3", ", ", "5", "". The digit runs become links and everything else,
                // empty parts included, becomes plain runs.
                foreach (var segment in Regex.Split(pages, "(\\d+)"))
                {
                    if (!int.TryParse(segment, out var number)) { sentence.Inlines.Add(new Run(segment)); continue; }
                    var link = new Hyperlink(new Run(segment));
                    link.SetResourceReference(TextElement.ForegroundProperty, "CBBrush.System.Accent");
                    AutomationProperties.SetName(link, Strings.Format(Strings.Tools_SigPage, number));
                    // Shown numbers are 1-based and GoToPage takes a zero-based index, so the link
                    // "3" goes to page index 2.
                    link.Click += (_, _) => GoToPage(number - 1);
                    sentence.Inlines.Add(link);
                }
                sentence.Inlines.Add(new Run(text[(offset + pages.Length)..]));
            }
        }
        content.Children.Add(sentence);
        // A signature without a widget area cannot be placed on a page, so the card says so.
        if (info.Area == null) Note(Strings.Tools_SigNoArea);
        foreach (var note in SignaturePresentation.Notes(info)) Note(note);
        // The notes always run in this order: the missing-area note, the presentation notes, the
        // signed line, then reason and location when they are non-empty.
        Note(SignaturePresentation.Signed(info));
        if (info.Reason.Length > 0) Note(Strings.Format(Strings.Tools_SigReason, info.Reason));
        if (info.Location.Length > 0) Note(Strings.Format(Strings.Tools_SigLocation, info.Location));
        // The trust button appears only for an untrusted signature that carries leaf certificate
        // bytes, because ShowCertificate loads exactly those bytes.
        if (info.Status == SignatureStatus.NotTrusted && info.LeafCertificate.Length > 0)
        {
            var trust = ToolsVisual.Button(Strings.Format(Strings.Tools_SigTrust, info.Issuer), () => ShowCertificate(info));
            // The plain button content is swapped for accent-coloured text with the same wording.
            trust.Content = ToolsVisual.Text(Strings.Format(Strings.Tools_SigTrust, info.Issuer), 12.5, "CBBrush.System.Accent", FontWeights.SemiBold);
            trust.HorizontalContentAlignment = HorizontalAlignment.Left;
            trust.Margin = new(0, 8, 0, 0);
            content.Children.Add(trust);
        }

        var details = CertificateDetails(info);
        // Visibility is restored from _certificateDetails, so an expanded panel stays expanded
        // when the cards are rebuilt, for example after relabelling.
        details.Visibility = _certificateDetails.Contains(index) ? Visibility.Visible : Visibility.Collapsed;
        var button = ToolsVisual.Button(string.Empty, () => {
            // Remove returns true when the index was expanded, which collapses it. Otherwise the
            // index is recorded and this card's details are shown.
            if (_certificateDetails.Remove(index)) details.Visibility = Visibility.Collapsed;
            else { _certificateDetails.Add(index); details.Visibility = Visibility.Visible; }
        });
        button.Content = ToolsVisual.Text(Strings.Tools_SigDetails, 12.5, "CBBrush.System.Accent", FontWeights.SemiBold);
        button.HorizontalAlignment = HorizontalAlignment.Left; button.Margin = new(0, 8, 0, 0);
        SetAccessibleName(button, SignaturePresentation.AccessibleName(info) + ", " + Strings.Tools_SigDetails);
        content.Children.Add(button);
        content.Children.Add(details);

        Border card = new() { Child = content, CornerRadius = new(18), Padding = new(14), Margin = new(0, 0, 0, 12) };
        card.SetResourceReference(Border.BackgroundProperty, "CBBrush.Surface");
        card.SetResourceReference(Border.BorderBrushProperty, border);
        SetAccessibleName(card, SignaturePresentation.AccessibleName(info));
        card.Focusable = true;
        card.Cursor = Cursors.Hand;
        card.MouseLeftButtonDown += (sender, _) =>
        {
            if (ReferenceEquals(sender, card) && _signatureSelected != index) SelectSignature(index);
            // Focus is queued on the dispatcher so that it is applied after the current mouse
            // input has been processed.
            Dispatcher.BeginInvoke(() => card.Focus());
        };
        card.KeyDown += (_, e) =>
        {
            // Enter or Space selects a card that is not yet selected and marks the key handled.
            // Other keys, and a card that is already selected, leave the event alone.
            if (e.Key is not (Key.Enter or Key.Space) || _signatureSelected == index) return;
            SelectSignature(index);
            e.Handled = true;
        };
        _signatureCards.Add(card);
        return card;

        // Appends a secondary-coloured line to the card's content stack.
        void Note(string text)
        {
            var note = ToolsVisual.Text(text, 12, "CBBrush.TextSecondary");
            note.Margin = new(0, 4, 0, 0);
            content.Children.Add(note);
        }
    }

    /// <summary>
    /// The first certificate in the chain fills the issued-to, issued-by, validity and serial rows,
    /// and these are skipped when the chain is empty. The signed-on and chain rows are always
    /// added, and the chain row joins every subject with the separator, which gives an empty string
    /// for an empty chain.
    /// </summary>
    static Border CertificateDetails(SignatureInfo info)
    {
        Grid fields = new();
        fields.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        fields.ColumnDefinitions.Add(new());
        var certificate = info.Certificates.FirstOrDefault();
        if (certificate != null)
        {
            Field(Strings.Tools_SigIssuedTo, certificate.Subject);
            Field(Strings.Tools_SigIssuedBy, certificate.Issuer);
            Field(Strings.Tools_SigValidity, SignaturePresentation.Date(certificate.NotBefore) + " - " + SignaturePresentation.Date(certificate.NotAfter));
            Field(Strings.Tools_SigSerial, certificate.SerialNumber);
        }
        Field(Strings.Tools_SigSignedOn, SignaturePresentation.Signed(info));
        Field(Strings.Tools_SigChain, string.Join(ToolsKeys.ChainSeparator, info.Certificates.Select(c => c.Subject)));

        void Field(string label, string value)
        {
            // Each call adds an auto-height row and writes into it, so rows appear in call order.
            var row = fields.RowDefinitions.Count;
            fields.RowDefinitions.Add(new() { Height = GridLength.Auto });
            var name = ToolsVisual.Text(label, 12, "CBBrush.Secondary");
            name.Margin = new(0, 0, 12, 4); name.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(name, row); fields.Children.Add(name);
            var text = ToolsVisual.Text(value, 12, "CBBrush.Text", FontWeights.SemiBold);
            text.Margin = new(0, 0, 0, 4);
            // The serial row is recognised by its localised label and gets a monospace font.
            if (label == Strings.Tools_SigSerial) { text.FontFamily = new("Cascadia Mono, Consolas"); text.FontSize = 11.5; }
            Grid.SetRow(text, row); Grid.SetColumn(text, 1); fields.Children.Add(text);
        }
        Border border = new() { Child = fields, CornerRadius = new(12), Padding = new(12, 10, 12, 10), Margin = new(0, 8, 0, 0) };
        border.SetResourceReference(Border.BackgroundProperty, "CBBrush.Surface2");
        return border;
    }

    /// <summary>The width of the signature panel beside the pages.</summary>
    const double SignaturePanelWidth = 340;

    /// <summary>No extra room is kept beside the pages: the panel has a column of its own.</summary>
    double SignatureOverlay => 0;

    /// <summary>The status of a signature as its mark and words, for the card's badge.</summary>
    UIElement SignatureLabel(string text, SignatureStatus status)
    {
        var state = SignaturePresentation.State(status);
        var label = new StackPanel { Orientation = Orientation.Horizontal };
        label.Children.Add(ToolsVisual.Text(state.Mark, 11, state.Color, FontWeights.Bold));
        var words = ToolsVisual.Text(text, 12, "CBBrush.Text", FontWeights.SemiBold);
        words.Margin = new(6, 0, 0, 0);
        label.Children.Add(words);
        return label;
    }

    /// <summary>
    /// The signature whose widget lies under a point of a displayed page, or -1. Widgets are found
    /// on pages shown unrotated, where page points map straight to the source page.
    /// </summary>
    int SignatureAt(int page, Point point)
    {
        // Returns -1 without a report or when the page has no visual. Signatures are tested in
        // report order, so where widgets overlap the lower index wins.
        if (_signatureReport is not { } report || !_pages.TryGetValue(page, out var visual)) return -1;
        for (var index = 0; index < report.Signatures.Count; index++)
            if (SignatureRect(report.Signatures[index], page, visual) is { } rect && rect.Contains(point)) return index;
        return -1;
    }

    /// <summary>Where a signature's widget is drawn on a displayed page, in page pixels, or null.</summary>
    Rect? SignatureRect(SignatureInfo info, int page, PageVisual visual)
    {
        // Returns null when there is no widget area or the page index lies outside the displayed
        // pages.
        if (info.Area is not { } area || page < 0 || page >= _sizes.Length) return null;
        // Without an organiser, the displayed page is taken to be the source page of the same
        // index, with rotation 0.
        var slot = _editor?.Pages[page] ?? new PageSlot(_path, page, 0, _sourceSizes[page]);
        // A slot that is blank, shows another source page, or is rotated has no widget to draw, so
        // the result is null.
        if (slot.Source is null || slot.SourceIndex != area.Page || slot.Rotation != 0) return null;
        // PDF points are 72 per inch and WPF units are 96 per inch, so at zoom 1 one point is
        // 1.333 pixels.
        double scale = _zoom * 96 / 72;
        var r = area.Rect;
        // PDF y counts up from the page bottom, so the top is the visual height minus the widget's
        // top edge. At zoom 1 on a 1056 px page, Y=100 and height 50 give top 1056 - 150 × 1.333 =
        // 856. Width and height are at least 2 px, so a zero-size widget is still visible.
        return new Rect(r.X * scale, visual.Root.Height - (r.Y + r.Height) * scale, Math.Max(2, r.Width * scale), Math.Max(2, r.Height * scale));
    }

    /// <summary>Outlines the selected signature's widget on its page.</summary>
    void PaintSignatureFrame(int page, PageVisual visual)
    {
        // Nothing is drawn without a selection or when the selected index lies outside the report.
        if (_signatureReport is not { } report || _signatureSelected < 0 || _signatureSelected >= report.Signatures.Count) return;
        if (SignatureRect(report.Signatures[_signatureSelected], page, visual) is not { } rect) return;
        // The frame is 3 px larger on every side, hence +6 in size and -3 in position. It ignores
        // hit testing, so clicks still reach the page underneath.
        _signatureFrame = new Rectangle { Width = rect.Width + 6, Height = rect.Height + 6, StrokeThickness = 2, RadiusX = 4, RadiusY = 4, IsHitTestVisible = false };
        _signatureFrame.SetResourceReference(Shape.StrokeProperty, "CBBrush.System.Accent");
        Canvas.SetLeft(_signatureFrame, rect.X - 3);
        Canvas.SetTop(_signatureFrame, rect.Y - 3);
        Canvas.SetZIndex(_signatureFrame, 30);
        visual.Overlay.Children.Add(_signatureFrame);
    }

    /// <summary>
    /// Selects a signature: its card is marked, its page is brought into view and its widget
    /// outlined. Open also shows the panel, for a click on the widget itself.
    /// </summary>
    void SelectSignature(int index, bool open = false)
    {
        // An out-of-range index is ignored and the current selection stays.
        if (_signatureReport is not { } report || index < 0 || index >= report.Signatures.Count) return;
        _signatureSelected = index;
        // The panel is shown only if it is hidden; a panel that is already visible is not rebuilt.
        if (open && SignaturePanelSlot.Visibility != Visibility.Visible) ShowSignatures(true);
        // The selected card gets a 2 px border and every other card gets none, which relies on
        // card positions matching report indices.
        for (var i = 0; i < _signatureCards.Count; i++)
            _signatureCards[i].BorderThickness = new Thickness(i == index ? 2 : 0);
        if (report.Signatures[index].Area is { } area)
        {
            // The displayed page showing the widget's source page, unrotated.
            var page = _editor is null
                ? area.Page
                : _editor.Pages.Select((slot, i) => (slot, i)).FirstOrDefault(p => p.slot.Source is not null && p.slot.SourceIndex == area.Page && p.slot.Rotation == 0, (null!, -1)).Item2;
            // When the organiser has no unrotated slot for the widget's source page, the default
            // pair yields -1 and no navigation happens.
            if (page >= 0 && page < _sizes.Length) GoToPage(page);
        }
        RefreshHighlights();
    }

    /// <summary>Shows or hides the signature panel, building its cards from the report.</summary>
    void ShowSignatures(bool show)
    {
        // The hide branch also runs when show is requested but there is no report.
        if (!show || _signatureReport is not { } report)
        {
            SignaturePanelSlot.Visibility = Visibility.Collapsed;
            SignaturePanelSlot.Content = null;
            _signatureCards.Clear();
            // The badge's border acts as the open marker: 1 px while the panel shows and 0 when it
            // is hidden.
            _signatureBadge?.SetValue(Border.BorderThicknessProperty, new Thickness(0));
            UpdateSignatureLayout();
            return;
        }
        // The cards are cleared first so that the SignatureCard calls below rebuild the list with
        // indices 0 to n-1 in report order.
        _signatureCards.Clear();
        var panel = new StackPanel { Margin = new(16) };
        var head = new DockPanel { Margin = new(0, 0, 0, 12) };
        // The close button is recreated and reassigned on every rebuild.
        _signatureClose = ToolsVisual.Button(Strings.Tools_SigClose, () => ShowSignatures(false), lightweight: true);
        DockPanel.SetDock(_signatureClose, Dock.Right);
        head.Children.Add(_signatureClose);
        head.Children.Add(ToolsVisual.Text(SignaturePresentation.Badge(report), 14, "CBBrush.Text", FontWeights.Bold));
        panel.Children.Add(head);
        for (var index = 0; index < report.Signatures.Count; index++)
            panel.Children.Add(SignatureCard(report.Signatures[index], index));
        SignaturePanelSlot.Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        SignaturePanelSlot.Visibility = Visibility.Visible;
        _signatureBadge?.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        // Freshly built cards have no selection border, so the border of the current selection is
        // applied again here.
        if (_signatureSelected >= 0)
            for (var i = 0; i < _signatureCards.Count; i++) _signatureCards[i].BorderThickness = new Thickness(i == _signatureSelected ? 2 : 0);
        UpdateSignatureLayout();
    }

    /// <summary>The badge tells whether the file is being checked or what its signatures say.</summary>
    void RelocalizeSignatures()
    {
        if (_signatureBadge is null) return;
        // A report with signatures shows its summary and rebuilds an open panel so the cards pick
        // up the current wording. While checking with no report yet, the badge shows the checking
        // text. A report with no signatures, or any other state, hides the badge.
        if (_signatureReport is { } report && report.Signatures.Count > 0)
        {
            _signatureBadge.Content = SignaturePresentation.Badge(report);
            _signatureBadge.Visibility = Visibility.Visible;
            if (SignaturePanelSlot.Visibility == Visibility.Visible) ShowSignatures(true);
        }
        else if (_signatureChecking && _signatureReport is null)
        {
            _signatureBadge.Content = Strings.Tools_SigChecking;
            _signatureBadge.Visibility = Visibility.Visible;
        }
        else _signatureBadge.Visibility = Visibility.Collapsed;
        // The accessible name follows the badge's content, and becomes empty when that content is
        // not a string.
        SetAccessibleName(_signatureBadge, _signatureBadge.Content as string ?? string.Empty);
    }

    /// <summary>The panel takes its column only while it is shown.</summary>
    void UpdateSignatureLayout()
    {
        // The column is 340 px while the panel is visible and 0 otherwise, so the pages get the
        // full width when it is hidden.
        SignatureColumn.Width = SignaturePanelSlot.Visibility == Visibility.Visible
            ? new GridLength(SignaturePanelWidth)
            : new GridLength(0);
    }

    void OnSignatureSize(object sender, SizeChangedEventArgs e) => UpdateSignatureLayout();

    /// <summary>
    /// Keeps the widest width a header control has had, so relabelling (another language, the
    /// badge of a mode) doesn't make the bar jump.
    /// </summary>
    static void SettleWidth(FrameworkElement element) => element.MinWidth = Math.Max(element.MinWidth, element.ActualWidth);

    /// <summary>
    /// The leaf certificate bytes are loaded and shown in the system certificate dialog, owned by
    /// this control's window. The certificate is disposed when the method returns. Bytes that fail
    /// to parse are logged under a fixed code, and the panel's tooltip is set to the generic
    /// failure text.
    /// </summary>
    void ShowCertificate(SignatureInfo info)
    {
        try
        {
            using var certificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(info.LeafCertificate);
            System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(certificate,
                new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)!).Handle);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            LogSignatureFailure("save.documentSignature.certificateCorrupt");
            SignaturePanelSlot.ToolTip = Strings.Tools_ActionFailed;
        }
    }

    static void LogSignatureFailure(string code)
    {
        // The message goes to the app log when the current application is an App with a log, and
        // to a trace warning otherwise.
        if (System.Windows.Application.Current is App { Log: { } log }) log.Warn(code);
        else Trace.TraceWarning(code);
    }

    /// <summary>
    /// Resets every piece of signature state, including pending work, the report, the selection,
    /// the expanded details and the cards. It then collapses the badge and the panel and recomputes
    /// the column width.
    /// </summary>
    void ClearSignatures()
    {
        _signaturePending = null;
        _signatureReport = null;
        _signatureChecking = false;
        _certificateDetails.Clear();
        _signatureCards.Clear();
        _signatureSelected = -1;
        _signatureFrame = null;
        _signatureBadge.Visibility = Visibility.Collapsed;
        _signatureBadge.BorderThickness = new(0);
        _signatureClose = null!;
        SignaturePanelSlot.Visibility = Visibility.Collapsed;
        SignaturePanelSlot.Content = null;
        UpdateSignatureLayout();
    }

    /// <summary>
    /// Exposes the hit count and the selected text to other code in the assembly; the selected text
    /// is empty when nothing is selected.
    /// </summary>
    internal int HitCount => _hits.Count;
    internal string SelectedText => _selection?.Text ?? string.Empty;

    void InitializeText()
    {
        _findTimer = new() { Interval = TimeSpan.FromMilliseconds(200) };
        // Debounces typing: each text change restarts the 200 ms wait, and on the tick the timer
        // stops and searches once for the current input.
        _findTimer.Tick += (_, _) => { _findTimer.Stop(); SearchTask = FindAsync(FindInput.Text); };
        _selectionTimer = new() { Interval = TimeSpan.FromMilliseconds(35) };
        // Throttles drag selection: every 35 ms at most one SelectAsync starts, and only when a
        // newer point is pending and the previous request has finished.
        _selectionTimer.Tick += (_, _) =>
        {
            if (!_selectionPending || !SelectionTask.IsCompleted) return;
            _selectionPending = false;
            SelectionTask = SelectAsync(_dragPage, _dragStart, _dragEnd, false);
            // The timer stops after starting a selection while the button is up, so the final
            // point set by EndSelection is still processed.
            if (Mouse.LeftButton != MouseButtonState.Pressed) _selectionTimer.Stop();
        };
    }

    void OnFind(object sender, RoutedEventArgs e) => ShowFind();

    internal void ShowFind()
    {
        FindPanel.Visibility = Visibility.Visible;
        FindButton.Visibility = Visibility.Collapsed;
        UpdateFindLayout();
        FindInput.Focus();
        FindInput.SelectAll();
        // Reopening the panel with existing text searches again at once, without the debounce.
        if (FindInput.Text.Length > 0) SearchTask = FindAsync(FindInput.Text);
    }

    void OnCloseFind(object sender, RoutedEventArgs e) => CloseFind();

    void CloseFind()
    {
        // The pending debounce and any running search are cancelled before the hits are cleared,
        // so no late page can add hits afterwards.
        _findTimer.Stop();
        _searchCancel?.Cancel();
        _hits.Clear();
        _hitIndex = -1;
        FindPanel.Visibility = Visibility.Collapsed;
        FindButton.Visibility = Visibility.Visible;
        UpdateFindLayout();
        RefreshHighlights();
        Focus();
    }

    void UpdateFindLayout()
    {
        // Compact mode applies only while the find panel is open. Below 850 px the fit slot is
        // hidden, and below 690 px the zoom controls are hidden too; at 700 px only the fit slot
        // goes.
        var compact = FindPanel.Visibility == Visibility.Visible && PageScroll.ActualWidth < 850;
        FitSlot.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        ZoomControls.Visibility = compact && PageScroll.ActualWidth < 690 ? Visibility.Collapsed : Visibility.Visible;
    }

    void OnFindText(object sender, TextChangedEventArgs e)
    {
        _searchCancel?.Cancel();
        _hits.Clear(); _hitIndex = -1;
        _findTimer.Stop();
        // The debounce restarts only when a document is loaded, but the emptied count and
        // highlights show at once.
        if (_document != null) _findTimer.Start();
        UpdateFindCount(); RefreshHighlights();
    }

    internal async Task FindAsync(string query)
    {
        _findTimer.Stop();
        _searchCancel?.Cancel();
        _searchCancel?.Dispose();
        // The token is linked to the workspace lifetime, so closing the workspace also stops a
        // search. The previous source was cancelled and disposed above before being replaced.
        _searchCancel = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        var token = _searchCancel.Token;
        _hits.Clear(); _hitIndex = -1; UpdateFindCount(); RefreshHighlights();
        // The document is captured so that the whole search runs against the document it started
        // with.
        var document = _document;
        // With no document or an empty query, the search ends here with hits cleared and a zero
        // count.
        if (document == null || query.Length == 0) return;
        var pages = _sizes.Length;
        FindCount.Text = Strings.Tools_Searching;
        try
        {
            // Pages are searched one at a time in display order, and each search runs on the
            // thread pool so the UI stays responsive.
            for (var page = 0; page < pages; page++)
            {
                token.ThrowIfCancellationRequested();
                var index = page;
                var slot = _editor?.Pages[index] ?? new PageSlot(_path!, index, 0, _sourceSizes[index]);
                // A slot without a source page yields no hits.
                var hits = slot.Source == null
                    ? Array.Empty<PdfSearchHit>()
                    : (await Task.Run(() => document.Search(slot.SourceIndex, query, token), token)).Select(hit => hit with
                    {
                        // Glyph boxes belong to the source page; show them in
                        // the reordered and rotated organiser slot instead.
                        Page = index,
                        Rects = hit.Rects.Select(rect => PdfOrganizeState.Rotate(rect, _sourceSizes[slot.SourceIndex], slot.Rotation)).ToArray()
                    }).ToArray();
                // Checked again after the await, so a search cancelled mid-page adds no stale
                // hits.
                token.ThrowIfCancellationRequested();
                _hits.AddRange(hits);
                // The first hit found is navigated to at once: delta 1 from index -1 gives index
                // 0.
                if (_hitIndex < 0 && _hits.Count > 0) NavigateHit(1);
                // The count and highlights refresh only for pages with hits; the final count is
                // set after the loop.
                if (hits.Length > 0) { UpdateFindCount(); RefreshHighlights(); }
            }
            UpdateFindCount();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception exception)
        {
            var category = OfficeErrors.Classify(exception);
            OfficeTelemetry.Failure("find", category);
            // The error text is not shown when the search was cancelled in the meantime.
            if (!token.IsCancellationRequested) FindCount.Text = ToolsCatalog.ErrorText(category);
        }
    }

    void UpdateFindCount()
    {
        // Shows the 1-based current hit out of the total, so with no current hit (index -1) the
        // first number reads 0.
        FindCount.Text = Strings.Format(Strings.Tools_MatchCount, _hitIndex + 1, _hits.Count);
        PreviousHit.IsEnabled = NextHit.IsEnabled = _hits.Count > 0;
        // A live-region event is raised so screen readers announce the new count.
        System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(FindCount)?.RaiseAutomationEvent(System.Windows.Automation.Peers.AutomationEvents.LiveRegionChanged);
    }

    void OnPreviousHit(object sender, RoutedEventArgs e) => NavigateHit(-1);
    void OnNextHit(object sender, RoutedEventArgs e) => NavigateHit(1);

    internal void NavigateHit(int delta)
    {
        if (_hits.Count == 0 || _layout == null) return;
        // Adding the count before the modulo keeps the index non-negative and wraps both ways.
        // With 5 hits, index 0 and delta -1 give (0 - 1 + 5) % 5 = 4.
        _hitIndex = (_hitIndex + delta + _hits.Count) % _hits.Count;
        var hit = _hits[_hitIndex];
        var rect = hit.Rects.FirstOrDefault();
        // A hit whose first rectangle has a positive width is scrolled into view; otherwise only
        // its page is shown.
        if (rect.Width > 0) RevealRect(hit.Page, rect);
        else GoToPage(hit.Page);
        UpdateFindCount(); RefreshHighlights();
    }

    void RevealRect(int page, PdfTextRect rect)
    {
        GoToPage(page);
        if (_layout == null) return;
        var scale = _zoom * 96 / 72;
        // The page's bottom edge minus the match's top, measured from the bottom in points, gives
        // the match's top in the scroll content. Subtracting a third of the viewport places the
        // match about a third of the way down.
        PageScroll.ScrollToVerticalOffset(_layout[page].Bottom - (rect.Y + rect.Height) * scale - PageScroll.ViewportHeight / 3);
        // The horizontal offset likewise puts the match a third of the way in, clamped at 0.
        PageScroll.ScrollToHorizontalOffset(Math.Max(0, _layout[page].X + rect.X * scale - PageScroll.ViewportWidth / 3));
    }

    Point TextPoint(int page, Point point)
    {
        var scale = _zoom * 96 / 72;
        // Converts a pixel position in the page visual to points and clamps it to the page size;
        // at zoom 1, 400 px becomes 300 points.
        return new(Math.Clamp(point.X / scale, 0, _sizes[page].Width), Math.Clamp(point.Y / scale, 0, _sizes[page].Height));
    }

    void BeginSelection(int page, Border root, MouseButtonEventArgs e)
    {
        if (_document == null) return;
        Focus();
        _dragPage = page;
        _dragStart = _dragEnd = TextPoint(page, e.GetPosition(root));
        // The old selection is dropped and the highlights refreshed before the new selection
        // starts.
        _selectionPage = page; _selection = null;
        RefreshHighlights();
        // A double click selects at once with the last argument true and skips the timer. A single
        // click captures the mouse and leaves the updates to the throttle timer.
        if (e.ClickCount == 2)
        {
            _selectionTimer.Stop(); _selectionPending = false;
            SelectionTask = SelectAsync(page, _dragStart, _dragEnd, true);
        }
        else
        {
            root.CaptureMouse();
            _selectionPending = true;
            _selectionTimer.Start();
        }
        e.Handled = true;
    }

    void MoveSelection(int page, Border root, MouseEventArgs e)
    {
        // Moves count only for a drag that started on this page, holds the capture and still has
        // the left button down.
        if (_dragPage != page || !root.IsMouseCaptured || e.LeftButton != MouseButtonState.Pressed) return;
        _dragEnd = TextPoint(page, e.GetPosition(root));
        _selectionPending = true;
        var pointer = e.GetPosition(PageScroll);
        // Within 24 px of the viewport's top or bottom edge, each move event scrolls 24 px further
        // that way.
        if (pointer.Y < 24) PageScroll.ScrollToVerticalOffset(PageScroll.VerticalOffset - 24);
        else if (pointer.Y > PageScroll.ViewportHeight - 24) PageScroll.ScrollToVerticalOffset(PageScroll.VerticalOffset + 24);
        e.Handled = true;
    }

    void EndSelection(int page, Border root, MouseButtonEventArgs e)
    {
        if (!root.IsMouseCaptured) return;
        // The release point becomes the final end point and is marked pending; the throttle timer
        // then makes the last selection request.
        _dragEnd = TextPoint(page, e.GetPosition(root));
        _selectionPending = true;
        root.ReleaseMouseCapture();
        e.Handled = true;
    }
}
