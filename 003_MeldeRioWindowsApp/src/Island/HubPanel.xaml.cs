/*
 * A WPF panel with two flows: sending text or a file to the user's phone, and receiving a shared
 * file or text by a six-digit code. Sending calls the host's SendToPhone delegate, and the
 * to-phone state picks which phone section is shown. Receiving mirrors CodeInput into six drawn
 * cells; a full code runs FileTransfer.FindAsync, then text is read inline and raised through
 * TextFound, and files wait for Download and FileTransfer.SaveAsync. The host calls Open with a
 * ShareClient and its sent-file list, then Tick to keep the transfer rows live, and Close. Every
 * receive step goes through Show, which sets _state, swaps the status rows and repaints the cells.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>Hub panel: send to the user's phone and receive a shared file or text by code from one surface.</summary>
internal sealed partial class HubPanel : UserControl
{
    /// <summary>
    /// Idle and Error accept typing; Checking and Saving block typed and pasted input; Found,
    /// Saving and Done paint every cell as accepted.
    /// </summary>
    private enum Receive
    {
        Idle,
        Checking,
        Found,
        Saving,
        Done,
        Error,
    }

    /// <summary>
    /// RebuildRows marks the newest file as just sent while more than 10 − 1 = 9 minutes remain
    /// before it expires; with 9:30 left it is fresh, with 8:59 left it is not.
    /// </summary>
    private static readonly TimeSpan JustSentFor = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Blinks the caret bar every 500 ms; PaintCells starts it only while a cell holds the caret.
    /// </summary>
    private readonly DispatcherTimer _caret;
    /// <summary>
    /// One entry per digit cell, filled in BuildCells; the index equals the character position in
    /// CodeInput.Text.
    /// </summary>
    private readonly List<(Border cell, TextBlock glyph, Border caret)> _cells = new();

    /// <summary>
    /// Set by Open; while null, lookups and downloads do nothing.
    /// </summary>
    private ShareClient? _share;
    private Receive _state = Receive.Idle;
    /// <summary>
    /// File from the last successful lookup, consumed by OnDownloadClick and cleared by Reset.
    /// </summary>
    private SharedFile? _found;
    private string? _savedPath;
    /// <summary>
    /// The host's list; Tick compares its count with _rows to spot added or removed files.
    /// </summary>
    private IReadOnlyList<SentFile> _sentFiles = Array.Empty<SentFile>();
    private List<SentRow> _rows = new();

    public HubPanel()
    {
        // Must run first: BuildCells, the paste handler and Localize all touch controls that
        // InitializeComponent creates.
        InitializeComponent();
        // This DispatcherTimer overload starts the timer at once, so the next line stops it until
        // a caret is shown.
        _caret = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal,
            (_, _) => BlinkCaret(), Dispatcher);
        _caret.Stop();
        BuildCells();
        // OnCodePaste cancels the normal paste and puts in only the digits, so pasting cannot
        // bypass the digit filter in OnCodePreviewInput.
        DataObject.AddPastingHandler(CodeInput, OnCodePaste);
        Localize();
    }

    public event Action? Closed;
    public event Action<string>? Activity;
    public event Action<LanFileOffer>? TextFound;
    public bool IsOpen { get; private set; }

    public const double QrExtraHeight = 136;
    /// <summary>
    /// PhoneExtraHeight chooses between these; the taller value leaves room for TpHint, which
    /// FillPhone shows under the same condition.
    /// </summary>
    private const double PhoneHeight = 104;
    private const double NoPhoneHeight = 126;

    // ── Send to phone ───────────────────────────────────────────────────────────────────────────
    private const int CountFrom = 9000;

    private enum ToPhoneState
    {
        Idle,
        Sending,
        Sent,
    }

    private ToPhoneState _toPhone;
    private bool _toPhoneSignedIn;
    private bool _phoneReady;
    private string? _phoneName;
    private string _toPhoneSentText = string.Empty;

    /// <summary>
    /// Called with either a file path or a text, plus a progress sink taking 0–1, and returns
    /// success; RunToPhoneAsync does nothing while it is null.
    /// </summary>
    public Func<string?, string?, IProgress<double>?, Task<bool>>? SendToPhone { get; set; }

    /// <summary>Height the phone section needs: taller while signed in, idle and without a ready phone.</summary>
    public double PhoneExtraHeight => _toPhoneSignedIn && !_phoneReady && _toPhone == ToPhoneState.Idle ? NoPhoneHeight : PhoneHeight;

    public event Action? SignInRequested;
    public event Action? QrChanged;

    /// <summary>
    /// Reapplies every string on the panel; the call to FillPhone also refreshes the phone
    /// section's strings and visibility.
    /// </summary>
    public void Localize()
    {
        TitleText.Text = Strings.File_HubTitle;
        ReceiveLabel.Text = Strings.File_ReceiveLabel;
        IdleText.Text = Strings.File_ReceiveHint;
        CheckingText.Text = Strings.File_Finding;
        DownloadButton.Content = Strings.Lan_Download;
        OpenButton.Content = Strings.File_Open;
        AnotherButton.Content = Strings.File_ReceiveAnother;
        DoneText.Text = Strings.File_SavedToDownloads;
        SentHeader.Text = Strings.File_SentLive;
        SentEmpty.Text = Strings.File_NoneSent;
        AutomationProperties.SetName(CloseButton, Strings.Detail_Close);
        AutomationProperties.SetName(CodeInput, Strings.File_ReceiveLabel);
        FillPhone();
    }

    public void SetPhone(bool signedIn, bool ready, string? name)
    {
        // Returns early when nothing changed, so the file button's content is not rebuilt
        // needlessly.
        if (signedIn == _toPhoneSignedIn && ready == _phoneReady && name == _phoneName) return;
        _toPhoneSignedIn = signedIn;
        _phoneReady = ready;
        _phoneName = name;
        FillPhone();
    }

    /// <summary>
    /// Rebuilds the phone section from _toPhoneSignedIn, _phoneReady and _toPhone: signed out shows
    /// only TpOut; signed in shows exactly one of the idle, sending or sent parts, with TpHint
    /// added when idle and no phone is ready.
    /// </summary>
    private void FillPhone()
    {
        TpTitle.Text = Strings.Hub_ToPhone;
        TpText.Tag = Strings.Hub_PasteText;
        TpSend.Content = Strings.Hub_Send;
        // A fresh icon-and-label panel is built on every call, which picks up the current
        // ChooseFile string.
        TpFile.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                new Path
                {
                    Data = Geometry.Parse(LucideIcon.Paperclip),
                    Stroke = TpFile.Foreground,
                    StrokeThickness = 2.2,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeLineJoin = PenLineJoin.Round,
                    Width = 14,
                    Height = 14,
                    Stretch = Stretch.Uniform,
                    Margin = new Thickness(0, 0, 6, 0),
                },
                new TextBlock { Text = Strings.Hub_ChooseFile, VerticalAlignment = VerticalAlignment.Center },
            },
        };
        TpAgain.Content = Strings.Hub_SendMore;
        TpReady.Text = Strings.Personal_PhoneReadyAny;
        TpHint.Text = Strings.Hub_NoPhoneHint;
        TpOutText.Text = Strings.Hub_SignInFirst;
        TpSignIn.Content = Strings.Personal_SignInShort;
        AutomationProperties.SetName(TpText, Strings.Hub_TextName);

        TpStatus.Visibility = Visible(_toPhoneSignedIn);
        // Green dot when a phone is ready, otherwise the theme's TextTertiary brush at 60%
        // opacity.
        TpDot.Fill = _phoneReady
            ? new SolidColorBrush(Color.FromRgb(48, 209, 88))
            : (Brush)FindResource("TextTertiary");
        TpDot.Opacity = _phoneReady ? 1 : 0.6;
        // A ready phone with no name falls back to the generic phone label.
        TpStatusText.Text = _phoneReady ? (string.IsNullOrEmpty(_phoneName) ? Strings.Personal_Phone : _phoneName) : Strings.Hub_NoPhone;

        TpOut.Visibility = Visible(!_toPhoneSignedIn);
        TpIdle.Visibility = Visible(_toPhoneSignedIn && _toPhone == ToPhoneState.Idle);
        TpHint.Visibility = Visible(_toPhoneSignedIn && !_phoneReady && _toPhone == ToPhoneState.Idle);
        TpSending.Visibility = Visible(_toPhoneSignedIn && _toPhone == ToPhoneState.Sending);
        TpSent.Visibility = Visible(_toPhoneSignedIn && _toPhone == ToPhoneState.Sent);
        TpSentText.Text = _toPhoneSentText;
        // Text entry and file choice are both disabled until a phone is ready.
        TpText.IsEnabled = TpFile.IsEnabled = _phoneReady;

        FillCount();
    }

    private void FillCount()
    {
        // The counter appears from 9,000 characters, e.g. "9,412/10,000" under an English culture,
        // with the group separator following the current culture.
        var count = TpText.Text.Length;
        TpCount.Visibility = Visible(count >= CountFrom);
        TpCount.Text = count.ToString("N0", CultureInfo.CurrentCulture) + "/" + 10000.ToString("N0", CultureInfo.CurrentCulture);
        // Uses the lighter orange when the AccentWarning brush has a red channel below 128, and
        // the darker amber when it is higher or the resource is missing or not a solid brush.
        TpCount.Foreground = TryFindResource("AccentWarning") is SolidColorBrush warning && warning.Color.R < 128
            ? new SolidColorBrush(Color.FromRgb(255, 159, 10))
            : new SolidColorBrush(Color.FromRgb(180, 83, 9));
        // Send needs a ready phone and non-blank text; OnTpKeyDown checks this same IsEnabled
        // flag.
        TpSend.IsEnabled = _phoneReady && !string.IsNullOrWhiteSpace(TpText.Text);
    }

    private void OnTpTextChanged(object sender, TextChangedEventArgs e) => FillCount();

    private void OnTpKeyDown(object sender, KeyEventArgs e)
    {
        // Enter sends only when Send is enabled; marking it handled keeps the key from reaching
        // the text box.
        if (e.Key != Key.Enter || !TpSend.IsEnabled) return;
        e.Handled = true;
        // Not awaited; RunToPhoneAsync updates the state itself, and its Sending check stops a
        // second send while one is running.
        RunToPhoneAsync(null, TpText.Text);
    }

    private void OnTpSend(object sender, RoutedEventArgs e) => RunToPhoneAsync(null, TpText.Text);

    private void OnTpFile(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Title = Strings.Hub_ChooseFile, CheckFileExists = true };
        // ShowDialog returns a nullable bool, so cancelling (false) and closing (null) both skip
        // the send.
        if (dialog.ShowDialog() == true) RunToPhoneAsync(dialog.FileName, null);
    }

    private void OnTpAgain(object sender, RoutedEventArgs e)
    {
        // PhoneExtraHeight depends on _toPhone, so QrChanged is raised after every change to it.
        _toPhone = ToPhoneState.Idle;
        FillPhone();
        QrChanged?.Invoke();
    }

    private void OnTpSignIn(object sender, RoutedEventArgs e) => SignInRequested?.Invoke();

    private async Task RunToPhoneAsync(string? path, string? text)
    {
        // Leaves when there is no delegate, when a send is running, or when there is no path and
        // the text is blank (&& binds tighter than ||).
        if (SendToPhone is null || _toPhone == ToPhoneState.Sending || path is null && string.IsNullOrWhiteSpace(text)) return;
        _toPhone = ToPhoneState.Sending;
        TpSendingText.Text = Strings.Format(Strings.ToPhone_Sending,
            path is not null ? System.IO.Path.GetFileName(path) : IslandWindow.Quoted(text, 26));
        TpPercent.Text = "0%";
        FillPhone();
        QrChanged?.Invoke();

        // Progress is created on the UI thread, so reports come back there; a value of 0.537 shows
        // "53%".
        var progress = new Progress<double>(v => TpPercent.Text = $"{(int)(v * 100)}%");
        var ok = await SendToPhone(path, text, progress);
        // The text box is cleared only after a successful text send; a failed send keeps the typed
        // text.
        if (ok && path is null) TpText.Text = string.Empty;
        _toPhoneSentText = path is null ? Strings.ToPhone_TextSent : Strings.ToPhone_Sent;
        // A failure returns to Idle rather than a separate state and is reported only through
        // Activity.
        _toPhone = ok ? ToPhoneState.Sent : ToPhoneState.Idle;
        FillPhone();
        QrChanged?.Invoke();
        if (!ok) Activity?.Invoke(Strings.ToPhone_Failed);
    }

    /// <summary>Refreshes the rows' live lines and drops the QR once its row has expired.</summary>
    public void Tick()
    {
        // Does nothing while the panel is closed. A count mismatch rebuilds the rows and skips
        // this tick's live update.
        if (!IsOpen) return;
        if (_rows.Count != _sentFiles.Count)
        {
            RebuildRows();
            return;
        }

        var now = DateTimeOffset.UtcNow;
        var qrOpen = QrOpen;
        _rows.ForEach(row => row.Tick(now));
        // If a row's QR closed during the row updates, the remembered code is dropped and the host
        // is told.
        if (qrOpen && !QrOpen)
        {
            _qrCode = null;
            QrChanged?.Invoke();
        }
    }

    /// <summary>Builds the transfer cards anew; Tick only changes each row's live lines.</summary>
    private void RebuildRows()
    {
        var now = DateTimeOffset.UtcNow;
        // The host's list runs oldest to newest, so its last item is the newest; the rows are
        // reversed so the newest card comes first.
        var newest = _sentFiles.LastOrDefault();
        _rows = _sentFiles.Reverse().Select(f => new SentRow(f, ReferenceEquals(f, newest) && f.ExpiresAt - now > TimeSpan.FromMinutes(10) - JustSentFor)
        {
            QrOpen = f.Code == _qrCode && f.ExpiresAt > now,
        }).ToList();
        _rows.ForEach(row => row.Tick(now));
        SentList.ItemsSource = _rows;
        SentEmpty.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // Newest card rises in; older ones follow with a growing delay.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            for (var i = 0; i < _rows.Count; i++)
            {
                if (SentList.ItemContainerGenerator.ContainerFromIndex(i) is not UIElement card) continue;
                RiseIn(card, 8, 400, Math.Min(i * 50, 400));
            }
        });
    }

    public void Open(ShareClient share, IReadOnlyList<SentFile> sentFiles)
    {
        _share = share;
        _sentFiles = sentFiles;
        // Only a fresh open clears the QR and resets receiving. A lookup or save still running is
        // left alone so its result can still show; a repeat Open while open only refreshes the
        // rows and focus.
        if (!IsOpen)
        {
            IsOpen = true;
            _qrCode = null;
            if (_state is not Receive.Checking and not Receive.Saving) Reset();
        }
        RebuildRows();
        FocusCode();
    }

    /// <summary>Hides the panel without resetting the receive state.</summary>
    public void Close()
    {
        // The receive state and the typed code are kept, so reopening goes on where it stopped
        // unless Open's reset applies.
        IsOpen = false;
        _caret.Stop();
    }

    public void FocusCode()
    {
        // Deferred to Input priority so focus is set after pending layout; both logical and
        // keyboard focus go to CodeInput.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
        {
            CodeInput.Focus();
            Keyboard.Focus(CodeInput);
        }));
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Closed?.Invoke();

    // ── Code cells ──────────────────────────────────────────────────────────────────────────────

    private void BuildCells()
    {
        // Six cells, one per code digit. The left margin is 0 on the first, 18 before the fourth
        // and 8 otherwise, splitting the digits 3 + 3 like Spaced.
        for (var i = 0; i < 6; i++)
        {
            var glyph = new TextBlock
            {
                FontSize = 22,
                FontWeight = FontWeights.ExtraBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform(),
            };
            System.Windows.Documents.Typography.SetNumeralAlignment(glyph, FontNumeralAlignment.Tabular);
            // Resource references rather than fixed brushes, so the cells follow theme changes.
            glyph.SetResourceReference(TextBlock.ForegroundProperty, "AccentReceive");

            var caret = new Border
            {
                Width = 2,
                Height = 22,
                CornerRadius = new CornerRadius(1),
                Visibility = Visibility.Collapsed,
            };
            caret.SetResourceReference(Border.BackgroundProperty, "AccentPrimary");

            var cell = new Border
            {
                Width = 46,
                Height = 54,
                CornerRadius = new CornerRadius(14),
                BorderThickness = new Thickness(1.5),
                Margin = new Thickness(i == 0 ? 0 : i == 3 ? 18 : 8, 0, 0, 0),
                Child = new Grid { Children = { glyph, caret } },
            };
            cell.SetResourceReference(Border.BackgroundProperty, "BackgroundTertiary");

            _cells.Add((cell, glyph, caret));
            DigitCells.Children.Add(cell);
        }
        PaintCells();
    }

    /// <summary>Re-renders glyphs, borders and caret.</summary>
    private void PaintCells()
    {
        var text = CodeInput.Text;
        var interactive = _state is Receive.Idle or Receive.Error;
        // The caret cell is capped at 5, so with all six digits it stays on the last cell; −1
        // hides it when the box is unfocused or not accepting input. With text "12" and caret 2,
        // cell 2 is highlighted and shows the blinking bar.
        var caret = CodeInput.IsKeyboardFocused && interactive ? Math.Min(CodeInput.CaretIndex, 5) : -1;
        var accepted = _state is Receive.Found or Receive.Saving or Receive.Done;

        for (var i = 0; i < _cells.Count; i++)
        {
            var (cell, glyph, tick) = _cells[i];
            var glyphText = i < text.Length ? text[i].ToString() : string.Empty;
            // Only a changed cell is touched, and only a newly filled one pops from scale 0; with
            // Motion disabled it starts at 1, so nothing visibly moves.
            if (glyph.Text != glyphText)
            {
                glyph.Text = glyphText;
                if (glyphText.Length > 0 && glyph.RenderTransform is ScaleTransform scale)
                {
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty,
                        Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 350, Motion.Pop));
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                        Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 350, Motion.Pop));
                }
            }

            cell.BorderThickness = new Thickness(i == caret || accepted ? 2 : 1.5);
            cell.SetResourceReference(Border.BorderBrushProperty,
                accepted ? "AccentReceive" : i == caret ? "AccentPrimary" : "SeparatorOpaqueBrush");
            // The bar shows only in an empty caret cell; a full code highlights the last cell's
            // border without a bar.
            tick.Visibility = i == caret && i >= text.Length ? Visibility.Visible : Visibility.Collapsed;
        }

        if (caret >= 0) _caret.Start();
        else _caret.Stop();
    }

    private void BlinkCaret()
    {
        // Toggles every bar together; only the one made visible in PaintCells is seen.
        foreach (var (_, _, caret) in _cells) caret.Opacity = caret.Opacity > 0.5 ? 0 : 1;
    }

    private void OnCodeCaretMoved(object sender, RoutedEventArgs e) => PaintCells();

    private void OnCodePreviewInput(object sender, TextCompositionEventArgs e)
    {
        // Marking the input handled drops it: any non-digit, and all input while a lookup or save
        // runs.
        e.Handled = _state is Receive.Checking or Receive.Saving || !e.Text.All(char.IsAsciiDigit);
    }

    private void OnCodePaste(object sender, DataObjectPastingEventArgs e)
    {
        // The default paste is always cancelled; a text clipboard is replaced by its first six
        // ASCII digits, e.g. "482 913-7" becomes "482913".
        e.CancelCommand();
        if (_state is Receive.Checking or Receive.Saving) return;
        if (e.SourceDataObject.GetData(DataFormats.UnicodeText) is not string clipped) return;
        CodeInput.Text = new string(clipped.Where(char.IsAsciiDigit).Take(6).ToArray());
        // Puts the caret at the end so the caret cell follows the pasted digits.
        CodeInput.CaretIndex = CodeInput.Text.Length;
    }

    private void OnCodeKeyDown(object sender, KeyEventArgs e)
    {
        // Enter downloads only once a file has been found.
        if (e.Key != Key.Enter || _state != Receive.Found) return;
        e.Handled = true;
        OnDownloadClick(sender, e);
    }

    // ── Typing → lookup ─────────────────────────────────────────────────────────────────────────

    private async void OnCodeChanged(object sender, TextChangedEventArgs e)
    {
        // Editing the code after a result or error returns to Idle once the text no longer forms a
        // valid code, so a new lookup can start; an error stays shown while the box is empty and
        // leaves on any new input, so a pasted full code still starts a lookup.
        if (_state is Receive.Found or Receive.Done && FileTransfer.NormalizeCode(CodeInput.Text) is null ||
            _state == Receive.Error && CodeInput.Text.Length > 0)
        {
            Show(Receive.Idle);
        }

        PaintCells();

        // A lookup starts only from Idle, with a share client set, and when
        // FileTransfer.NormalizeCode accepts the text.
        if (_state != Receive.Idle || _share is not { } share || FileTransfer.NormalizeCode(CodeInput.Text) is not { } code) return;

        Show(Receive.Checking);
        // Read-only during the lookup so the code cannot change beneath the result.
        CodeInput.IsReadOnly = true;
        var (file, failure) = await FileTransfer.FindAsync(share, code);
        CodeInput.IsReadOnly = false;
        if (file is null)
        {
            Fail(failure);
            return;
        }

        // Text shares resolve inline, otherwise it sits through Downloading… and Saved› with nothing to save.
        if (file.IsText)
        {
            await ShowTextAsync(share, file, code);
            return;
        }

        _found = file;
        // Badge from an extension of 2–5 characters including the dot, e.g. ".pdf" becomes "PDF";
        // no extension or a longer one shows the generic badge.
        FoundExt.Text = System.IO.Path.GetExtension(file.Name) is { Length: > 1 and <= 5 } ext
            ? ext[1..].ToUpperInvariant()
            : Strings.Hub_FileBadge;
        FoundName.Text = file.Name;
        FoundSize.Text = Plan.Size(file.Size);
        Show(Receive.Found);
    }

    private async Task ShowTextAsync(ShareClient share, SharedFile file, string code)
    {
        // Only ShareException is caught: a 404 maps to NotFound and any other status to Network.
        Show(Receive.Checking);
        string text;
        try
        {
            text = await share.ReadTextAsync(file.Url);
        }
        catch (ShareException ex)
        {
            Fail(ex.StatusCode == HttpStatusCode.NotFound ? ReceiveFailure.NotFound : ReceiveFailure.Network);
            return;
        }

        // Success clears the code and returns to Idle before raising TextFound, so the panel is
        // ready for a new code. A share with no expiry gets one ten minutes from now.
        Reset();
        Activity?.Invoke(Strings.Hub_TextReceived);
        TextFound?.Invoke(LanFileOffer.ForCode(Strings.Text_FromCode, text, code, file.ExpiresAt ?? DateTimeOffset.UtcNow.AddMinutes(10)));
    }

    // MARK: - Receive

    private async void OnDownloadClick(object sender, RoutedEventArgs e)
    {
        // Guards against Enter or a click arriving outside the Found state, or before a file and
        // client exist.
        if (_found is not { } file || _share is not { } share || _state != Receive.Found) return;
        SavingText.Text = Strings.Format(Strings.File_Downloading, file.Name);
        Show(Receive.Saving);
        var (path, failure) = await FileTransfer.SaveAsync(share, file);
        if (path is null)
        {
            Fail(failure);
            return;
        }
        // Kept for OnOpenClick, which shows the saved file in its folder.
        _savedPath = path;
        Activity?.Invoke(Strings.Hub_Downloaded);
        Show(Receive.Done);
        Pop(DoneTick);
        // Animates the tick's dash offset from 7.5 to 0 over 500 ms after 350 ms, drawing the
        // stroke in; with Motion disabled it starts at 0.
        DoneTickPath.BeginAnimation(Path.StrokeDashOffsetProperty,
            Motion.FromTo(Motion.Enabled ? 7.5 : 0, 0, 500, Motion.EaseOut, 350));
    }

    private void OnOpenClick(object sender, RoutedEventArgs e)
    {
        if (_savedPath is { } path) FileTransfer.ShowInFolder(path);
    }

    private void OnAnotherClick(object sender, RoutedEventArgs e)
    {
        Reset();
        FocusCode();
    }

    // MARK: - States

    private void Reset()
    {
        // Clearing the text also raises OnCodeChanged, whose lookup guard fails on empty text.
        _found = null;
        _savedPath = null;
        CodeInput.Text = string.Empty;
        Show(Receive.Idle);
    }

    private void Fail(ReceiveFailure failure)
    {
        // Failures not listed here, including Network, share the generic receive-failed text.
        ErrorText.Text = failure switch
        {
            ReceiveFailure.NotFound => Strings.File_NotFound,
            ReceiveFailure.RateLimited => Strings.File_TooManyTries,
            ReceiveFailure.SaveFailed => Strings.File_SaveFailed,
            _ => Strings.File_ReceiveFailed,
        };
        Show(Receive.Error);

        // Shake: -6, 6, -6, 6 px at 15/35/55/75 %, back to 0 at the end.
        if (CodeBoxes.RenderTransform is TranslateTransform transform && Motion.Enabled)
        {
            var animation = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(300) };
            foreach (var (offset, x) in new (double Offset, double X)[]
                         { (0.15, -6), (0.35, 6), (0.55, -6), (0.75, 6), (1.0, 0) })
            {
                animation.KeyFrames.Add(new LinearDoubleKeyFrame(x, KeyTime.FromPercent(offset)));
            }

            // The digits are cleared only when the shake ends, so they shake with the boxes;
            // without motion they clear at once. An empty box keeps the Error state until new
            // input.
            animation.Completed += (_, _) => CodeInput.Text = string.Empty;
            transform.BeginAnimation(TranslateTransform.XProperty, animation);
        }
        else
        {
            CodeInput.Text = string.Empty;
        }
    }

    /// <summary>Switches the status line to the given receive state.</summary>
    private void Show(Receive state)
    {
        // Every status row is set on each call; the rise-in runs only on a real change once
        // loaded, and PaintCells comes last because it reads the new _state.
        var changed = state != _state;
        _state = state;
        IdleText.Visibility = Visible(state == Receive.Idle);
        CheckingRow.Visibility = Visible(state == Receive.Checking);
        FoundRow.Visibility = Visible(state == Receive.Found);
        SavingRow.Visibility = Visible(state == Receive.Saving);
        DoneRow.Visibility = Visible(state == Receive.Done);
        ErrorText.Visibility = Visible(state == Receive.Error);

        // Only state changes re-animate the status line.
        if (changed && IsLoaded) RiseIn(StatusLine, 8, 350);
        PaintCells();
    }

    // MARK: - Motion

    /// <summary>Fades the element in while it rises from fromY to rest.</summary>
    private static void RiseIn(UIElement element, double fromY, double milliseconds, double delay = 0)
    {
        // Replaces the element's RenderTransform on each call, so any earlier transform on the
        // element is discarded.
        var transform = new TranslateTransform(0, fromY);
        element.RenderTransform = transform;
        element.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, milliseconds, Motion.EaseOut, delay));
        transform.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(fromY, 0, milliseconds, Motion.EaseOut, delay));
    }

    /// <summary>Pops the element in from zero scale after a short delay.</summary>
    private static void Pop(FrameworkElement element)
    {
        // Needs an existing ScaleTransform on the element and does nothing otherwise; both axes
        // use the same 200 ms delay.
        if (element.RenderTransform is not ScaleTransform scale) return;
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 550, Motion.Pop, 200));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 550, Motion.Pop, 200));
    }

    private static Visibility Visible(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    // MARK: - Your shares

    /// <summary>Code of the row whose QR is open; cleared when it closes or the panel reopens.</summary>
    private string? _qrCode;

    /// <summary>
    /// True when any row shows its QR; OnRowToggleQr keeps this to at most one row.
    /// </summary>
    public bool QrOpen => _rows.Any(r => r.QrOpen);

    /// <summary>
    /// "482913" becomes "482 913"; any other length is returned unchanged.
    /// </summary>
    internal static string Spaced(string code) => code.Length == 6 ? code[..3] + " " + code[3..] : code;

    /// <summary>
    /// Formats the remaining minutes and seconds invariantly, e.g. 4 min 7 s gives "4:07".
    /// </summary>
    internal static string ExpiresIn(TimeSpan left) =>
        Strings.Format(Strings.File_ExpiresIn, left.ToString(@"m\:ss", CultureInfo.InvariantCulture));

    private void OnRowCopyCode(object sender, RoutedEventArgs e)
    {
        // The row is marked copied only if the clipboard write succeeds.
        if (sender is FrameworkElement { Tag: SentRow row } && ClipboardRetry.TrySet(row.File.Code))
        {
            row.MarkCodeCopied();
        }
    }

    private void OnRowToggleQr(object sender, RoutedEventArgs e)
    {
        // Expired rows ignore the toggle. Opening one row closes every other row, and closing
        // leaves all rows closed.
        if (sender is not FrameworkElement { Tag: SentRow { Expired: false } row }) return;

        var open = !row.QrOpen;
        _rows.ForEach(r => r.QrOpen = open && ReferenceEquals(r, row));
        _qrCode = open ? row.File.Code : null;
        QrChanged?.Invoke();
        if (!open) return;

        // After layout, so the row's QR panel exists.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            // Finds the row's QR panel by its template name; if the container or panel is missing,
            // the animation is skipped.
            if (SentList.ItemContainerGenerator.ContainerFromItem(row) is not ContentPresenter presenter ||
                presenter.ContentTemplate.FindName("qrPanel", presenter) is not FrameworkElement panel) return;

            var scale = new ScaleTransform();
            panel.RenderTransform = scale;
            panel.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 300, Motion.EaseOut));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                Motion.FromTo(Motion.Enabled ? 0.9 : 1, 1, 450, Motion.Pop));
            panel.BringIntoView();
        });
    }

    private void OnRowCopyLink(object sender, RoutedEventArgs e)
    {
        // Copies the absolute share URL and marks the row only if the clipboard write succeeds.
        if (sender is FrameworkElement { Tag: SentRow row } && ClipboardRetry.TrySet(row.File.Url.AbsoluteUri))
        {
            row.MarkLinkCopied();
        }
    }
}
