/*
 * Edits one note: Open loads a note, or a blank one, from a NoteBook into the title, rich-text
 * body, checklist, pictures and reminder controls, then records a snapshot string. IsDirty
 * compares a fresh snapshot, and the picture data by reference, against that baseline; that result
 * decides whether closing or opening another note shows the unsaved bar instead. Save checks the
 * title and reminder, builds a Note, and passes it with the picture PNG data to the book. On
 * success it resets the baseline and raises Closed(true). Pictures come in by paste, file dialog
 * or drop, are decoded off the UI thread and capped at 20, and can be picked, then copied or
 * dragged out as one bundle. The reminder time lives in _when and is only ever assigned through
 * SetWhen.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Xml;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Strings = global::MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Notes;

/// <summary>メモの編集シート。タイトル・本文・チェックリスト。</summary>
internal sealed partial class NoteEditor : UserControl, IComponentConnector
{
    /// <summary>
    /// Checklist drafts bound to ChecklistList; each change refreshes the done/total count, and
    /// each addition after loading slides its row in.
    /// </summary>
    readonly ObservableCollection<ChecklistDraft> _items = [];
    /// <summary>
    /// Pictures in display order. Their Png arrays are compared by reference with _baselineImages,
    /// so only adding, removing or reordering makes the note dirty.
    /// </summary>
    readonly List<ClipImage> _images = [];
    /// <summary>
    /// The host is told before and after every clipboard write this editor makes.
    /// </summary>
    readonly INoteHost _host;
    /// <summary>
    /// Runs only while the "copied" notice is up; ShowPictureBar reads IsEnabled to decide which
    /// picture bar to show.
    /// </summary>
    readonly DispatcherTimer _copiedTimer;
    // 写真は選んでからまとめてコピーやドラッグで持っていく。選んだ写真は枠が変わる
    readonly HashSet<ClipImage> _picked = new(ReferenceEqualityComparer.Instance);

    // 開いた時点のスナップショット。本文は保存の XAML をそのまま持つから、書式だけの変更も拾える
    string _baseline = string.Empty;
    /// <summary>
    /// Png references taken at load and again after a successful save.
    /// </summary>
    List<byte[]> _baselineImages = [];

    /// <summary>
    /// _note is null for a new note: Save then makes a new Guid id, and the Delete button is
    /// hidden.
    /// </summary>
    NoteBook? _book;
    Note? _note;
    /// <summary>
    /// Press tile and position, kept until the pointer moves past the system drag distance (start a
    /// drag) or the button is released (toggle the pick).
    /// </summary>
    ImageTile? _pressedTile;
    Point _pressPoint;
    /// <summary>
    /// True while DoDragDrop runs for pictures dragged out of this editor, so its own drop handlers
    /// refuse the drag and GiveFeedback goes to the ghost window.
    /// </summary>
    bool _draggingOut;
    /// <summary>
    /// Created on the first drag and reused for later drags.
    /// </summary>
    DragGhostWindow? _ghost;
    /// <summary>
    /// Local reminder time with seconds dropped; it is kept even while the reminder is off, so
    /// switching the reminder back on restores it.
    /// </summary>
    DateTime _when;
    /// <summary>
    /// First day of the month the calendar shows; it starts from _when and moves only with the
    /// month buttons.
    /// </summary>
    DateTime _month;

    public NoteEditor(INoteHost host)
    {
        _host = host;
        InitializeComponent();
        // Every paste into the body goes through OnPaste, which keeps plain text only.
        DataObject.AddPastingHandler(BodyBox, OnPaste);
        ChecklistList.ItemsSource = _items;
        _items.CollectionChanged += (_, e) =>
        {
            UpdateChecklistCount();
            // Rows added before the control has loaded appear without the slide-in animation.
            if (e.Action == NotifyCollectionChangedAction.Add && IsLoaded)
                SlideInNewItem(e.NewStartingIndex);
        };
        // Times out 1600 ms after a copy; the tick stops the timer so it fires once, and
        // ShowPictureBar then sees IsEnabled false and brings back the pick bar or drop hint.
        _copiedTimer = new(TimeSpan.FromMilliseconds(1600), DispatcherPriority.Normal, (_, _) =>
        {
            _copiedTimer.Stop();
            ShowPictureBar();
        }, Dispatcher);
        // A DispatcherTimer built with a callback starts at once, so it is stopped here until the
        // first copy starts it.
        _copiedTimer.Stop();
        // 本文も見出しの入力欄も、受け取る枠は 1 つ
        PreviewDragEnter += OnDragOverCard;
        // Preview events on the whole control, so a drop over the title, body or any other field
        // reaches the same handlers.
        PreviewDragOver += OnDragOverCard;
        PreviewDragLeave += OnDragLeaveCard;
        PreviewDrop += OnDropOnCard;
        // Feedback for drags started from picture tiles, used by the ghost window.
        GiveFeedback += OnDragOutFeedback;
        PreviewKeyDown += (_, e) => OnKey(e);
        Localize();
    }

    /// <summary>
    /// The argument is true only when the sheet closes after a successful save.
    /// </summary>
    public event Action<bool>? Closed;
    /// <summary>
    /// Raised after pictures are added or removed, not when they are loaded or picked.
    /// </summary>
    public event Action? PicturesChanged;
    public bool IsOpen { get; private set; }
    public bool HasPictures => _images.Count > 0;
    /// <summary>
    /// True only while the picture file dialog is open.
    /// </summary>
    public bool PickingPictures { get; private set; }

    /// <summary>書きかけがあるときだけ true。本文は保存の XAML、写真は読み込んだデータそのものを見る</summary>
    public bool IsDirty =>
        IsOpen && (Snapshot() != _baseline
                   || !_images.Select(i => i.Png).SequenceEqual(_baselineImages, ReferenceEqualityComparer.Instance));

    /// <summary>
    /// Falls back to the current UI culture when no language has been chosen for the resources.
    /// </summary>
    static CultureInfo Culture => Strings.Culture ?? CultureInfo.CurrentUICulture;

    bool Daily => RepeatDaily.IsChecked == true;

    /// <summary>
    /// 開く。未保存の内容が別のメモにあるなら捨てない
    /// </summary>
    public void Open(NoteBook book, Note? note, string? folderId)
    {
        // A request for a new note (note null) never counts as the same note.
        var same = note is not null && note.Id == _note?.Id;
        // If the sheet is open and the request is for the same note, or the current note has
        // unsaved edits, the current content stays. Example: note A is edited and Open(B) is
        // called; the unsaved bar appears and A stays. Calling Open(A) again only refocuses.
        if (IsOpen && (same || IsDirty))
        {
            if (!same) ShowUnsaved();
            FocusSoon();
            return;
        }

        // Load takes its snapshot before IsOpen becomes true; IsDirty is false while the sheet is
        // closed.
        Load(book, note, folderId);
        IsOpen = true;
        Body.ScrollToTop();
        FocusSoon();
    }

    public void RequestClose()
    {
        if (!IsOpen) return;
        // Unsaved edits show the save/discard bar instead of closing.
        if (IsDirty) ShowUnsaved();
        else BeginClose();
    }

    /// <summary>
    /// Closes without saving; the edits are dropped because the next Open reloads every field.
    /// </summary>
    public void Discard() => BeginClose();

    /// <summary>プロセスが終わるから、ドラッグ用の窓だけ仕舞う</summary>
    public void CloseForExit() => _ghost?.Close();

    /// <summary>
    /// Focus is queued on the dispatcher, so it runs after the current call and any pending work at
    /// higher priority.
    /// </summary>
    void FocusSoon() => Dispatcher.BeginInvoke(DispatcherPriority.Input, FocusFirstField);

    /// <summary>見出し・本文のプレースホルダー・書式ボタンの文言。言語を切り替えた時も呼ぶ</summary>
    public void Localize()
    {
        TitlePlaceholder.Text = Strings.Note_Title;
        BodyPlaceholder.Text = Strings.Note_Body;
        BoldButton.ToolTip = Strings.Note_Bold;
        ItalicButton.ToolTip = Strings.Note_Italic;
        UnderlineButton.ToolTip = Strings.Note_Underline;
        StrikeButton.ToolTip = Strings.Note_Strike;
        BulletsButton.ToolTip = Strings.Note_Bullets;
        NumberingButton.ToolTip = Strings.Note_Numbering;
        ChecklistLabel.Text = Strings.Note_Checklist;
        NewItemPlaceholder.Text = Strings.Note_AddItem;
        AddItemButton.ToolTip = Strings.Note_AddItemTip;
        AutomationProperties.SetName(AddItemButton, Strings.Note_AddItemTip);
        ReminderLabel.Text = Strings.Note_Reminder;
        RepeatLabel.Text = Strings.Note_Repeat;
        RepeatOnceText.Text = Strings.Note_Once;
        RepeatDailyText.Text = Strings.Note_EveryDay;
        HourBox.ToolTip = MinuteBox.ToolTip = Strings.Note_TimeHint;
        PresetQuarter.Content = Strings.Note_PresetQuarter;
        PresetHour.Content = Strings.Note_PresetHour;
        // The evening and morning presets show 20:00 and 9:00, the same times OnPreset sets.
        PresetEvening.Content = Strings.Format(Strings.Note_PresetEvening, Clock(20, 0));
        PresetMorning.Content = Strings.Format(Strings.Note_PresetMorning, Clock(9, 0));
        DeleteButton.Content = Strings.Note_Delete;
        CancelButton.Content = Strings.Note_Cancel;
        SaveButton.Content = SaveAndCloseButton.Content = Strings.Note_Save;
        CloseButton.ToolTip = Strings.Note_Close;
        UnsavedText.Text = Strings.Detail_Unsaved;
        DiscardButton.Content = Strings.Detail_Discard;
        AddPictureText.Text = Strings.Detail_AddPicture;
        PasteText.Text = Strings.Detail_Paste;
        DropHint.Text = Strings.Detail_DropHint;
        PickClearButton.Content = Strings.Note_ClearPicks;
        // 編集中に言語を切り替えたら、件数・日時・写真まわりの文言も作り直す
        if (IsOpen)
        {
            UpdateChecklistCount();
            ShowWhen();
            RefreshTiles();
        }
    }

    /// <summary>
    /// Every field is reset from the note or cleared for a new one. The snapshot is taken last so
    /// that the state just loaded compares equal to the baseline.
    /// </summary>
    void Load(NoteBook book, Note? note, string? folderId)
    {
        _book = book;
        _note = note;
        // An entry with an empty id stands for "no folder"; Save turns that empty id into a null
        // folder.
        var general = new ClipboardFolder(string.Empty, Strings.Note_General);
        FolderBox.ItemsSource = book.Folders.Prepend(general).ToList();
        // A null or unknown folder id selects the general entry; it is the same instance that was
        // put in the list, so selecting it works.
        FolderBox.SelectedItem = book.Folders.FirstOrDefault(f => f.Id == folderId) ?? general;

        TitleBox.Text = note?.Title ?? string.Empty;
        // Cleared first because LoadBody returns early for an empty body, which must then open
        // blank.
        BodyBox.Document.Blocks.Clear();
        LoadBody(note?.Body);
        _items.Clear();
        foreach (var item in note?.Checklist ?? [])
            _items.Add(new ChecklistDraft { Text = item.Text, Done = item.Done });
        NewItemBox.Clear();
        _images.Clear();
        // Stored images that the codec returns null for are left out.
        _images.AddRange((note is null ? [] : book.ImagesOf(note.Id)).Select(ClipImageCodec.Decode).OfType<ClipImage>());
        _baselineImages = _images.Select(i => i.Png).ToList();
        _picked.Clear();
        RefreshTiles();
        // A daily reminder shows its next occurrence after now. A one-time reminder shows only if
        // it is still in the future; a past one opens with the reminder off.
        DateTime? when = note?.DailyAt is { } daily
            ? NoteBook.NextDaily(daily, DateTimeOffset.UtcNow).ToLocalTime().DateTime
            : note?.RemindAt is { } at && at > DateTimeOffset.UtcNow
                ? at.ToLocalTime().DateTime
                : null;
        (note?.DailyAt is null ? RepeatOnce : RepeatDaily).IsChecked = true;
        // Without a reminder, a rounded default time is still preset, so ticking the box offers a
        // sensible time.
        SetWhen(when ?? DefaultReminder());
        ReminderCheck.IsChecked = when is not null;
        ReminderChip.Visibility = RepeatRow.Visibility = when is not null ? Visibility.Visible : Visibility.Collapsed;
        ReminderPopup.IsOpen = false;
        CalendarPanel.Visibility = Visibility.Collapsed;
        DeleteButton.Visibility = note is null ? Visibility.Collapsed : Visibility.Visible;
        ErrorText.Visibility = Visibility.Collapsed;
        HideUnsaved();
        UpdateChecklistCount();
        UpdateFormatState();
        _baseline = Snapshot();
    }

    /// <summary>
    /// One string holds the title, folder id, body XAML, each checklist item's done flag and text,
    /// the pending item text, the reminder time (only while the reminder is on) and the daily flag.
    /// Text is trimmed, so edits that only add surrounding spaces do not count. Changing the time
    /// while the reminder is off does not count either.
    /// </summary>
    string Snapshot() => string.Join('\u0001',
        TitleBox.Text.Trim(),
        (FolderBox.SelectedItem as ClipboardFolder)?.Id ?? string.Empty,
        SaveBody(),
        string.Join('\u0002', _items.Select(i => $"{i.Done}{i.Text.Trim()}")),
        NewItemBox.Text.Trim(),
        ReminderCheck.IsChecked == true ? _when.ToString(UiStrings.SnapshotTimeFormat, CultureInfo.InvariantCulture) : string.Empty,
        ReminderCheck.IsChecked == true && Daily);

    void FocusFirstField()
    {
        // A new note starts at the title; an existing one puts the caret at the end of the body.
        if (_note is null)
        {
            TitleBox.Focus();
            Keyboard.Focus(TitleBox);
            return;
        }

        BodyBox.CaretPosition = BodyBox.Document.ContentEnd;
        BodyBox.Focus();
        Keyboard.Focus(BodyBox);
    }

    void LoadBody(string? xaml)
    {
        // Null or empty means there is no body; the document stays empty.
        if (string.IsNullOrEmpty(xaml)) return;
        try
        {
            var document = BodyBox.Document;
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml));
            // Loading into the range from content start to content end replaces the whole
            // document.
            new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Xaml);
            ClearLookOverrides(document);
        }
        catch (Exception e) when (e is ArgumentException or XmlException or XamlParseException)
        {
            // 読めない本文は空のまま開く
        }
    }

    string SaveBody()
    {
        var document = BodyBox.Document;
        var range = new TextRange(document.ContentStart, document.ContentEnd);
        // A body with only whitespace saves as an empty string, so clearing a new note's body
        // leaves it equal to the baseline.
        if (string.IsNullOrWhiteSpace(range.Text)) return string.Empty;
        using var stream = new MemoryStream();
        range.Save(stream, DataFormats.Xaml);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>貼り付け元の色や字体は持ち込まない。見た目はテーマに任せる</summary>
    static void ClearLookOverrides(DependencyObject node)
    {
        // Only local values are cleared: text colour, background, font family and size. Bold,
        // italic, decorations and lists stay.
        if (node is TextElement element)
        {
            element.ClearValue(TextElement.ForegroundProperty);
            element.ClearValue(TextElement.BackgroundProperty);
            element.ClearValue(TextElement.FontFamilyProperty);
            element.ClearValue(TextElement.FontSizeProperty);
        }

        // Walks the whole logical tree, so inlines inside paragraphs and list items are covered.
        foreach (var child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
            ClearLookOverrides(child);
    }

    /// <summary>本文への貼り付けは文字だけ</summary>
    static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        // The data object is replaced with one holding only Unicode text, which drops any
        // formatting from the source.
        if (e.DataObject.GetData(DataFormats.UnicodeText) is string text)
        {
            e.DataObject = new DataObject(DataFormats.UnicodeText, text);
            return;
        }

        // Data without text is never pasted into the body; Ctrl+V with pictures only is handled by
        // OnKey instead.
        e.CancelCommand();
    }

    void OnBold(object sender, RoutedEventArgs e) => Format(EditingCommands.ToggleBold);
    void OnItalic(object sender, RoutedEventArgs e) => Format(EditingCommands.ToggleItalic);
    void OnUnderline(object sender, RoutedEventArgs e) => Format(EditingCommands.ToggleUnderline);
    void OnBullets(object sender, RoutedEventArgs e) => Format(EditingCommands.ToggleBullets);
    void OnNumbering(object sender, RoutedEventArgs e) => Format(EditingCommands.ToggleNumbering);

    /// <summary>
    /// The command runs on the body. Focus then returns to the body and the toolbar state is read
    /// again from the selection.
    /// </summary>
    void Format(RoutedUICommand command)
    {
        command.Execute(null, BodyBox);
        BodyBox.Focus();
        UpdateFormatState();
    }

    void OnStrike(object sender, RoutedEventArgs e)
    {
        // Any strikethrough in the selection replaces its decorations with an empty collection;
        // otherwise strikethrough is applied.
        BodyBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty,
            HasDecoration(TextDecorationLocation.Strikethrough) ? new TextDecorationCollection() : TextDecorations.Strikethrough);
        BodyBox.Focus();
        UpdateFormatState();
    }

    /// <summary>
    /// A selection with mixed values returns a non-collection unset value, so the check is false
    /// and the button shows as off.
    /// </summary>
    bool HasDecoration(TextDecorationLocation location) =>
        BodyBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) is TextDecorationCollection decorations
        && decorations.Any(d => d.Location == location);

    void OnBodySelectionChanged(object sender, RoutedEventArgs e) => UpdateFormatState();

    void UpdateFormatState()
    {
        var selection = BodyBox.Selection;
        // The selection is in a list when the paragraph holding its start sits inside a ListItem;
        // the marker style separates bullets from numbering.
        var list = (selection.Start.Paragraph?.Parent as ListItem)?.List;
        SetActive(BoldButton, Equals(selection.GetPropertyValue(TextElement.FontWeightProperty), FontWeights.Bold));
        SetActive(ItalicButton, Equals(selection.GetPropertyValue(TextElement.FontStyleProperty), FontStyles.Italic));
        SetActive(UnderlineButton, HasDecoration(TextDecorationLocation.Underline));
        SetActive(StrikeButton, HasDecoration(TextDecorationLocation.Strikethrough));
        SetActive(BulletsButton, list is not null && list.MarkerStyle == TextMarkerStyle.Disc);
        SetActive(NumberingButton, list is not null && list.MarkerStyle == TextMarkerStyle.Decimal);
    }

    /// <summary>
    /// Resource references keep active and muted buttons in step with theme changes.
    /// </summary>
    static void SetActive(Button button, bool active)
    {
        if (active)
        {
            button.SetResourceReference(BackgroundProperty, UiStrings.ActiveBackgroundKey);
            button.SetResourceReference(ForegroundProperty, UiStrings.ActiveForegroundKey);
            return;
        }

        button.Background = Brushes.Transparent;
        button.SetResourceReference(ForegroundProperty, UiStrings.MutedForegroundKey);
    }

    void OnBodyChanged(object sender, TextChangedEventArgs e)
    {
        var document = BodyBox.Document;
        // The placeholder shows only when the body has at most one block, that block is not a list
        // and there is no visible text; an empty bullet list counts as content.
        var empty = document.Blocks.Count <= 1
                    && document.Blocks.FirstBlock is not List
                    && string.IsNullOrWhiteSpace(new TextRange(document.ContentStart, document.ContentEnd).Text);
        BodyPlaceholder.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
    }

    void OnBodyFocus(object sender, KeyboardFocusChangedEventArgs e) =>
        BodyFocusLine.BeginAnimation(OpacityProperty, Motion.To(BodyBox.IsKeyboardFocusWithin ? 1 : 0, 200, null, 0));

    /// <summary>
    /// Runs at Loaded priority, so the new row's container exists by then; if there is no
    /// container, nothing is animated.
    /// </summary>
    void SlideInNewItem(int index) => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
    {
        if (ChecklistList.ItemContainerGenerator.ContainerFromIndex(index) is not UIElement row) return;
        var slide = new TranslateTransform(0, -8);
        var scale = new ScaleTransform(0.97, 0.97);
        row.RenderTransformOrigin = new Point(0.5, 0.5);
        // The row grows from 97% to full size around its centre while it slides down 8 pixels and
        // fades in, all over 450 ms.
        row.RenderTransform = new TransformGroup { Children = { scale, slide } };
        row.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 450, Motion.EaseOut, 0));
        slide.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(-8, 0, 450, Motion.RowIn, 0));
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(0.97, 1, 450, Motion.RowIn, 0));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(0.97, 1, 450, Motion.RowIn, 0));
    });

    void OnNewItemKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        // Enter is consumed, so it does not reach anything else.
        e.Handled = true;
        AddPendingItem();
    }

    /// <summary>
    /// Also called by Save, so text typed but not yet added is saved as an item.
    /// </summary>
    void AddPendingItem()
    {
        var text = NewItemBox.Text.Trim();
        // Blank input is ignored; the input box keeps whatever spaces it has.
        if (text.Length == 0) return;
        _items.Add(new ChecklistDraft { Text = text });
        NewItemBox.Clear();
    }

    void OnAddItemClick(object sender, RoutedEventArgs e)
    {
        AddPendingItem();
        NewItemBox.Focus();
    }

    void OnRemoveItem(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: ChecklistDraft item })
            _items.Remove(item);
    }

    void UpdateChecklistCount() =>
        ChecklistCount.Text = _items.Count == 0
            ? string.Empty
            : Strings.Format(Strings.Note_Progress, _items.Count(i => i.Done), _items.Count);

    void OnNewItemChanged(object sender, TextChangedEventArgs e)
    {
        // The placeholder goes by raw length, while the add button needs text that is not blank
        // once trimmed.
        NewItemPlaceholder.Visibility = NewItemBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        AddItemButton.IsEnabled = NewItemBox.Text.Trim().Length > 0;
    }

    void OnTitleChanged(object sender, TextChangedEventArgs e)
    {
        TitlePlaceholder.Visibility = TitleBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Editing the title hides an earlier "title required" error.
        ErrorText.Visibility = Visibility.Collapsed;
    }

    /// <summary>30 分以上先の、切りのいい時刻</summary>
    static DateTime DefaultReminder()
    {
        // Adds 30 minutes, drops the minutes, then adds an hour. Examples: 14:10 gives 14:40, then
        // 14:00, then 15:00; 14:45 gives 15:15, then 15:00, then 16:00. The result is always more
        // than 30 and at most 90 minutes ahead.
        var soon = DateTime.Now.AddMinutes(30);
        return new DateTime(soon.Year, soon.Month, soon.Day, soon.Hour, 0, 0, DateTimeKind.Local).AddHours(1);
    }

    void SetWhen(DateTime when)
    {
        // Seconds and smaller units are dropped, and the kind is set to Local for the conversion
        // to DateTimeOffset in Save.
        _when = new DateTime(when.Year, when.Month, when.Day, when.Hour, when.Minute, 0, DateTimeKind.Local);
        ShowWhen();
        ErrorText.Visibility = Visibility.Collapsed;
    }

    void ShowWhen()
    {
        var today = DateTime.Today;
        // Today and tomorrow use words; other dates use the culture's date format.
        var day = _when.Date == today ? Strings.Note_Today
            : _when.Date == today.AddDays(1) ? Strings.Note_Tomorrow
            : _when.ToString(UiStrings.DateFormat, Culture);
        DateText.Text = day;
        ReminderChip.Content = (Daily ? Strings.Note_EveryDay : day) + UiStrings.DateTimeSeparator + _when.ToString(UiStrings.TimeFormat, Culture);
        // A daily reminder only has a time of day, so the date button and calendar are hidden.
        DateButton.Visibility = Daily ? Visibility.Collapsed : Visibility.Visible;
        if (Daily) CalendarPanel.Visibility = Visibility.Collapsed;
        HourBox.Text = _when.Hour.ToString(UiStrings.TwoDigits, CultureInfo.InvariantCulture);
        MinuteBox.Text = _when.Minute.ToString(UiStrings.TwoDigits, CultureInfo.InvariantCulture);
        // The "this evening" preset is offered only before 19:30.
        PresetEvening.Visibility = DateTime.Now.TimeOfDay < new TimeSpan(19, 30, 0) ? Visibility.Visible : Visibility.Collapsed;
    }

    void OnRepeatChanged(object sender, RoutedEventArgs e)
    {
        ShowWhen();
        ErrorText.Visibility = Visibility.Collapsed;
    }

    static string Clock(int hour, int minute) =>
        new DateTime(2000, 1, 1, hour, minute, 0).ToString(UiStrings.TimeFormat, Culture);

    void OnReminderToggled(object sender, RoutedEventArgs e)
    {
        var on = ReminderCheck.IsChecked == true;
        // Turning on a one-time reminder whose time has already passed resets it to the default
        // time.
        if (on && !Daily && _when <= DateTime.Now) SetWhen(DefaultReminder());
        ReminderChip.Visibility = RepeatRow.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        // The animation runs only if the chip's render transform is a TranslateTransform.
        if (on && ReminderChip.RenderTransform is TranslateTransform slide)
        {
            ReminderChip.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 350, Motion.EaseOut, 0));
            slide.BeginAnimation(TranslateTransform.XProperty, Motion.FromTo(-6, 0, 350, Motion.EaseOut, 0));
        }

        ErrorText.Visibility = Visibility.Collapsed;
    }

    void OnReminderChip(object sender, RoutedEventArgs e) => ReminderPopup.IsOpen = true;

    void OnReminderPopupClosed(object? sender, EventArgs e)
    {
        // Closing the popup commits whatever is typed in the hour and minute boxes.
        CommitTime();
        CalendarPanel.Visibility = Visibility.Collapsed;
    }

    void OnPreset(object sender, RoutedEventArgs e)
    {
        var now = DateTime.Now;
        // The button's Tag picks the preset; any other tag means tomorrow at 9:00.
        var when = ((sender as FrameworkElement)?.Tag as string) switch
        {
            var tag when tag == UiStrings.PresetQuarterTag => now.AddMinutes(15),
            var tag when tag == UiStrings.PresetHourTag => now.AddHours(1),
            var tag when tag == UiStrings.PresetEveningTag => now.Date.AddHours(20),
            _ => now.Date.AddDays(1).AddHours(9),
        };
        // A partial minute rounds up, because SetWhen drops seconds: at 14:07:30 the 15-minute
        // preset gives 14:22:30, which becomes 14:23 and not 14:22.
        SetWhen(when.Second > 0 ? when.AddMinutes(1) : when);
    }

    void OnTimeFocused(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is TextBox box)
            Dispatcher.BeginInvoke(box.SelectAll);
    }

    void OnTimeCommitted(object sender, KeyboardFocusChangedEventArgs e) => CommitTime();

    void CommitTime()
    {
        // NumberStyles.None takes digits only, with no sign or spaces. Text that does not parse,
        // or is too large for int, keeps the current value; numbers out of range are clamped, so
        // "75" minutes becomes 59.
        var hour = int.TryParse(HourBox.Text, NumberStyles.None, CultureInfo.InvariantCulture, out var h)
            ? Math.Clamp(h, 0, 23)
            : _when.Hour;
        var minute = int.TryParse(MinuteBox.Text, NumberStyles.None, CultureInfo.InvariantCulture, out var m)
            ? Math.Clamp(m, 0, 59)
            : _when.Minute;
        SetWhen(_when.Date.AddHours(hour).AddMinutes(minute));
    }

    void OnTimeKey(object sender, KeyEventArgs e)
    {
        var step = e.Key switch
        {
            Key.Up => 1,
            Key.Down => -1,
            _ => 0,
        };
        if (step != 0)
        {
            e.Handled = true;
            // The hour box steps hours; the minute box steps minutes.
            StepTime(sender == HourBox, step);
            ((TextBox)sender).SelectAll();
            return;
        }

        // Enter commits the typed time without moving focus.
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            CommitTime();
        }
    }

    void OnTimeWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;
        // The wheel steps hours while the pointer is over the hour box and minutes otherwise.
        StepTime(HourBox.IsMouseOver, e.Delta > 0 ? 1 : -1);
    }

    /// <summary>
    /// The up and down buttons step minutes only.
    /// </summary>
    void OnTimeUp(object sender, RoutedEventArgs e) => StepTime(false, 1);
    void OnTimeDown(object sender, RoutedEventArgs e) => StepTime(false, -1);

    /// <summary>時は 1 ずつ、分は 5 分の区切りへ。日付はまたがずに回る</summary>
    void StepTime(bool hours, int direction)
    {
        // Typed values are committed first, so stepping starts from what the user sees.
        CommitTime();
        var time = _when.TimeOfDay;
        if (hours)
        {
            time += TimeSpan.FromHours(direction);
        }
        else
        {
            var minutes = (int)time.TotalMinutes;
            // Minutes move to the next multiple of 5 in that direction. Up from 14:07 (847 min):
            // 847/5+1 = 170, and 170×5 = 850, so 14:10. Down from 14:10: (850+4)/5×5−5 = 845, so
            // 14:05.
            time = TimeSpan.FromMinutes(direction > 0 ? (minutes / 5 + 1) * 5 : (minutes + 4) / 5 * 5 - 5);
        }

        var day = TimeSpan.FromDays(1);
        // The double modulo keeps negative times in range: down from 00:00 gives −5 minutes, which
        // becomes 23:55 on the same date. Up from 23:30 by an hour gives 00:30 on the same date.
        SetWhen(_when.Date + TimeSpan.FromTicks((time.Ticks % day.Ticks + day.Ticks) % day.Ticks));
    }

    void OnDateClick(object sender, RoutedEventArgs e)
    {
        CommitTime();
        // The calendar opens on the month of the current reminder date, whichever month was
        // browsed before.
        _month = new DateTime(_when.Year, _when.Month, 1);
        BuildCalendar();
        CalendarPanel.Visibility = CalendarPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }

    void OnPreviousMonth(object sender, RoutedEventArgs e)
    {
        _month = _month.AddMonths(-1);
        BuildCalendar();
    }

    void OnNextMonth(object sender, RoutedEventArgs e)
    {
        _month = _month.AddMonths(1);
        BuildCalendar();
    }

    /// <summary>月曜始まりの 6 週。過去の日は押せない</summary>
    void BuildCalendar()
    {
        // Builds six weeks of seven day buttons starting on the Monday on or before the 1st of
        // _month, so every month fits.
        var culture = Culture;
        var month = _month.ToString(UiStrings.MonthFormat, culture);
        // The first character of the month name is upper-cased using the culture's rules.
        MonthText.Text = char.ToUpper(month[0], culture) + month[1..];
        WeekdayRow.Children.Clear();
        for (var i = 0; i < 7; i++)
        {
            WeekdayRow.Children.Add(new TextBlock
            {
                Text = culture.DateTimeFormat.ShortestDayNames[(i + 1) % 7],
                FontSize = 10,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 4),
                Foreground = (Brush)FindResource(UiStrings.MutedForegroundKey),
            });
        }

        DayGrid.Children.Clear();
        var style = (Style)FindResource(UiStrings.DayButtonStyleKey);
        var accent = (Brush)FindResource(UiStrings.AccentBrushKey);
        var today = DateTime.Today;
        // Steps back to Monday: Sunday (0) gives (0+6)%7 = 6 days back, Monday gives 0, and a
        // month starting on Wednesday (3) gives 2.
        var first = _month.AddDays(-(((int)_month.DayOfWeek + 6) % 7));
        for (var i = 0; i < 42; i++)
        {
            var day = first.AddDays(i);
            var button = new Button
            {
                Style = style,
                Content = day.Day.ToString(culture),
                Tag = day,
                IsEnabled = day >= today,
            };
            // The selected day is filled with the accent colour, days from nearby months are
            // muted, and today gets an accent border.
            if (day == _when.Date)
            {
                button.Background = accent;
                button.Foreground = Brushes.White;
            }
            else if (day.Month != _month.Month)
            {
                button.SetResourceReference(ForegroundProperty, UiStrings.MutedForegroundKey);
            }

            if (day == today)
            {
                button.BorderBrush = accent;
                button.BorderThickness = new Thickness(1);
            }

            button.Click += OnDayClick;
            DayGrid.Children.Add(button);
        }
    }

    void OnDayClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: DateTime day }) return;
        // The chosen date keeps the current time of day.
        SetWhen(day + _when.TimeOfDay);
        CalendarPanel.Visibility = Visibility.Collapsed;
    }

    void OnSave(object sender, RoutedEventArgs e) => Save();

    void Save()
    {
        // Checks run in order: title, then reminder, then the book's limit; each failure shows an
        // error and leaves the sheet open.
        if (_book is not { } book) return;
        HideUnsaved();
        var title = TitleBox.Text.Trim();
        if (title.Length == 0)
        {
            ShowError(Strings.Note_TitleRequired);
            TitleBox.Focus();
            return;
        }

        DateTimeOffset? remind = null;
        TimeSpan? daily = null;
        if (ReminderCheck.IsChecked == true && Daily)
        {
            CommitTime();
            daily = _when.TimeOfDay;
            // A daily reminder stores both the time of day and its next occurrence after now as
            // the reminder instant.
            remind = NoteBook.NextDaily(daily.Value, DateTimeOffset.UtcNow);
        }
        else if (ReminderCheck.IsChecked == true)
        {
            CommitTime();
            // _when has Local kind, so the local offset is used.
            remind = new DateTimeOffset(_when);
            // A one-time reminder must still be in the future when Save runs.
            if (remind <= DateTimeOffset.Now)
            {
                ShowError(Strings.Note_TimePast);
                return;
            }
        }

        // Runs only after the checks pass, so a failed check leaves typed item text in the input
        // box.
        AddPendingItem();
        var folder = FolderBox.SelectedItem as ClipboardFolder;
        // An existing note keeps its id. The general folder is stored as null, blank checklist
        // items are dropped and the others trimmed, and the save time and reminder are in UTC.
        var note = new Note(
            _note?.Id ?? Guid.NewGuid().ToString(UiStrings.GuidFormat),
            title,
            string.IsNullOrEmpty(folder?.Id) ? null : folder!.Id,
            SaveBody(),
            _items.Where(i => !string.IsNullOrWhiteSpace(i.Text)).Select(i => new ChecklistItem(i.Text.Trim(), i.Done)).ToList(),
            DateTimeOffset.UtcNow,
            remind?.ToUniversalTime(),
            daily);
        // False means the note book is full: a new note is refused at the plan's notes cap.
        if (!book.Save(note, _images.Select(i => i.Png).ToList()))
        {
            ShowError(Strings.Format(Strings.Note_Limit, Plan.MaxNotes));
            return;
        }

        // The baseline is reset before closing, so nothing reads the just-saved state as dirty.
        _baseline = Snapshot();
        _baselineImages = _images.Select(i => i.Png).ToList();
        BeginClose(true);
    }

    void OnDelete(object sender, RoutedEventArgs e)
    {
        if (_note is null || _book is null) return;
        // Deletes only after confirmation, then closes with saved false.
        if (!ConfirmDialog.Ask(Window.GetWindow(this), Strings.Note_Delete,
                Strings.Format(Strings.Note_DeleteConfirm, _note.Title), Strings.Note_Delete, true))
            return;
        _book.Delete(_note.Id);
        BeginClose();
    }

    void OnCloseClick(object sender, RoutedEventArgs e) => RequestClose();

    void OnDiscardClick(object sender, RoutedEventArgs e) => BeginClose();

    /// <summary>
    /// Closes the popup and folder list and clears picks. Setting IsOpen false makes IsDirty false.
    /// The fields keep their content until the next Open reloads them.
    /// </summary>
    void BeginClose(bool saved = false)
    {
        ReminderPopup.IsOpen = false;
        FolderBox.IsDropDownOpen = false;
        HideUnsaved();
        _picked.Clear();
        IsOpen = false;
        Closed?.Invoke(saved);
    }

    void ShowUnsaved()
    {
        // Hidden keeps the action bar's layout space while the unsaved bar is shown.
        ActionBar.Visibility = Visibility.Hidden;
        UnsavedBar.Visibility = Visibility.Visible;
    }

    void HideUnsaved()
    {
        ActionBar.Visibility = Visibility.Visible;
        UnsavedBar.Visibility = Visibility.Collapsed;
    }

    void ShowError(string text)
    {
        ErrorText.Text = text;
        ErrorText.Visibility = Visibility.Visible;
    }

    /// <summary>Esc は開いている物を内側から 1 つずつ閉じ、最後にシートを閉じる</summary>
    public void Escape()
    {
        // Each press closes one thing, innermost first: reminder popup, folder list, unsaved bar,
        // picks, and last the sheet.
        if (ReminderPopup.IsOpen)
        {
            ReminderPopup.IsOpen = false;
            return;
        }

        if (FolderBox.IsDropDownOpen)
        {
            FolderBox.IsDropDownOpen = false;
            return;
        }

        if (UnsavedBar.Visibility == Visibility.Visible)
        {
            HideUnsaved();
            return;
        }

        if (_picked.Count > 0)
        {
            _picked.Clear();
            RefreshTiles();
            return;
        }

        RequestClose();
    }

    public void OnKey(KeyEventArgs e)
    {
        // Modifiers must equal Control exactly, so Ctrl+Shift+S is not taken.
        if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
        {
            e.Handled = true;
            Save();
            return;
        }

        // Ctrl+V is taken over only when the clipboard has pictures or files and no text;
        // otherwise the focused box pastes as usual.
        if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && ClipboardHasOnlyPictures())
        {
            e.Handled = true;
            PastePictures();
        }
    }

    void RefreshTiles()
    {
        // The tile list is rebuilt each time with the current pick flags; the images in the
        // previous list are kept by reference to spot new ones.
        var shown = ImageList.ItemsSource as IReadOnlyList<ImageTile>;
        ImageList.ItemsSource = _images.Select(image => new ImageTile(image, _picked.Contains(image))).ToList();
        ImageStrip.Visibility = _images.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        ShowPictureBar();
        HashSet<object> known = shown?.Select(t => (object)t.Image).ToHashSet(ReferenceEqualityComparer.Instance) ?? [];
        // 新しく増えた写真だけ、ふくらませて見せる
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            for (var i = 0; i < _images.Count; i++)
            {
                if (shown is null || known.Contains(_images[i])) continue;
                if (ImageList.ItemContainerGenerator.ContainerFromIndex(i) is not FrameworkElement tile) continue;
                var pop = new ScaleTransform(0, 0);
                tile.RenderTransformOrigin = new Point(0.5, 0.5);
                tile.RenderTransform = pop;
                pop.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 450, Motion.Pop, 0));
                pop.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 450, Motion.Pop, 0));
            }
        });
    }

    void ShowPictureBar()
    {
        // There are three exclusive states: the copied notice while the timer runs; otherwise the
        // pick bar when any picture is picked; otherwise the drop hint.
        var copied = _copiedTimer.IsEnabled;
        var picked = _picked.Count;
        CopiedNote.Visibility = copied ? Visibility.Visible : Visibility.Collapsed;
        PickBar.Visibility = !copied && picked > 0 ? Visibility.Visible : Visibility.Collapsed;
        DropHint.Visibility = !copied && picked == 0 ? Visibility.Visible : Visibility.Collapsed;
        PickCount.Text = Strings.Format(Strings.Note_Picked, picked);
        PickCopyText.Text = picked == 1 ? Strings.Note_CopyImage : Strings.Format(Strings.Note_CopyImages, picked);
    }

    void OnClearPicks(object sender, RoutedEventArgs e)
    {
        _picked.Clear();
        RefreshTiles();
    }

    void OnCopyPicks(object sender, RoutedEventArgs e)
    {
        // Picked pictures are copied in display order, not in the order they were picked.
        var pictures = _images.Where(_picked.Contains).ToList();
        if (pictures.Count == 0) return;
        _host.BeforeClipboardWrite();
        var ok = ClipboardTransfer.CopyBundle(new BundleContent(string.Empty, pictures, Array.Empty<string>()), TimeProvider.System);
        _host.ClipboardWriteCompleted(ok);
        if (!ok)
        {
            ShowError(Strings.Clip_CopyFailed);
            return;
        }

        CopiedText.Text = pictures.Count == 1 ? Strings.Note_ImageCopied : Strings.Format(Strings.Note_ImagesCopied, pictures.Count);
        _picked.Clear();
        // Stopping before starting makes the notice last the full interval again after each copy.
        _copiedTimer.Stop();
        _copiedTimer.Start();
        RefreshTiles();
        CopiedTick.BeginAnimation(System.Windows.Shapes.Shape.StrokeDashOffsetProperty,
            Motion.FromTo(Motion.Enabled ? 5.5 : 0, 0, 300, Motion.EaseOut, 0));
    }

    void ChangedPictures()
    {
        RefreshTiles();
        PicturesChanged?.Invoke();
    }

    bool AddImage(ClipImage image)
    {
        // At 20 pictures no more are added; the caller reports the cap.
        if (_images.Count >= 20) return false;
        _images.Add(image);
        return true;
    }

    async void AddPaths(IReadOnlyList<string> paths)
    {
        // Only paths that pass the codec's picture-file check and exist are loaded; if none
        // remain, the "not added" error shows.
        var pictures = paths.Where(path => ClipImageCodec.IsPictureFile(path) && File.Exists(path)).ToList();
        if (pictures.Count == 0)
        {
            ShowError(Strings.Detail_NotAdded);
            return;
        }

        // Decoding runs on the thread pool, and files the codec returns null for are dropped.
        var images = await Task.Run(() => pictures.Select(ClipImageCodec.Load).OfType<ClipImage>().ToList());
        // If the sheet closed while decoding, the pictures are thrown away.
        if (!IsOpen) return;
        AddImages(images);
    }

    async void AddBitmap(BitmapSource bitmap)
    {
        // Detach runs on the UI thread, and only its result goes to the background encode; a null
        // result adds nothing and shows the error.
        var frozen = ClipImageCodec.Detach(bitmap);
        var image = frozen is null ? null : await Task.Run(() => ClipImageCodec.Encode(frozen));
        if (!IsOpen) return;
        AddImages(image is null ? [] : [image]);
    }

    void AddImages(IReadOnlyList<ClipImage> images)
    {
        if (images.Count == 0)
        {
            ShowError(Strings.Detail_NotAdded);
            return;
        }

        // All stops at the first image that does not fit, so the earlier ones stay. Example: with
        // 18 already present, dropping 5 adds 2 and then shows the cap error. Tiles refresh either
        // way.
        if (!images.All(AddImage))
            ShowError(Strings.Format(Strings.Detail_TooMany, 20));
        ChangedPictures();
    }

    /// <summary>文字が無く、写真かファイルだけがクリップボードにあるとき</summary>
    internal static bool ClipboardHasOnlyPictures()
    {
        // Clipboard calls can throw; a failure counts as "no pictures", so Ctrl+V falls through to
        // the normal paste.
        try
        {
            return !System.Windows.Clipboard.ContainsText()
                   && (System.Windows.Clipboard.ContainsImage() || System.Windows.Clipboard.ContainsFileDropList());
        }
        catch (Exception e) when (e is COMException or ExternalException)
        {
            return false;
        }
    }

    void PastePictures()
    {
        ClipboardCapture? capture;
        try
        {
            var data = System.Windows.Clipboard.GetDataObject();
            // ClipboardReader sorts the clipboard into kinds; only an image or a file list adds
            // pictures here.
            capture = data is not null ? ClipboardReader.Read(data) : null;
        }
        catch (Exception e) when (e is COMException or InvalidOperationException or ExternalException)
        {
            ShowError(Strings.Clip_CopyFailed);
            return;
        }

        switch (capture)
        {
            case { Kind: ClipboardKind.Image, Bitmap: { } bitmap }:
                AddBitmap(bitmap);
                return;
            case { Kind: ClipboardKind.Files, Files: { } files }:
                AddPaths(files);
                return;
        }

        // Text or any other kind shows the "not added" error.
        ShowError(Strings.Detail_NotAdded);
    }

    void OnPasteClick(object sender, RoutedEventArgs e) => PastePictures();

    void OnAddPictureClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = Strings.Detail_PickTitle,
            Multiselect = true,
            CheckFileExists = true,
            Filter = Strings.Detail_PickPictures + UiStrings.PictureFilter,
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
        };
        var owner = Window.GetWindow(this);
        // PickingPictures is set while the modal dialog is open and cleared in finally even if the
        // dialog throws.
        PickingPictures = true;
        try
        {
            if (dialog.ShowDialog(owner) == true && dialog.FileNames.Length != 0)
                AddPaths(dialog.FileNames);
        }
        finally
        {
            PickingPictures = false;
        }

        // Activates the owner window again once the dialog has closed.
        owner?.Activate();
    }

    /// <summary>選んだ写真に入っていればその全部、そうでなければその 1 枚</summary>
    BundleContent PicturesFor(ClipImage image)
    {
        // Example: with A and C picked, copying or dragging C takes A and C in display order,
        // while dragging the unpicked B takes only B.
        List<ClipImage> pictures = _picked.Contains(image) ? _images.Where(_picked.Contains).ToList() : [image];
        return new BundleContent(string.Empty, pictures, Array.Empty<string>());
    }

    void OnCopyImage(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: ImageTile tile }) return;
        _host.BeforeClipboardWrite();
        var ok = ClipboardTransfer.CopyBundle(PicturesFor(tile.Image), TimeProvider.System);
        _host.ClipboardWriteCompleted(ok);
        if (!ok) ShowError(Strings.Clip_CopyFailed);
        // The tick appears on the clicked button only when the copy succeeded.
        CopyTick.ShowIf(ok, sender);
    }

    void OnRemoveImage(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: ImageTile tile }) return;
        _images.Remove(tile.Image);
        // Removed from the picks as well, so a removed picture cannot stay in a copy or drag
        // bundle.
        _picked.Remove(tile.Image);
        ChangedPictures();
    }

    void OnTileDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: ImageTile tile }) return;
        _pressedTile = tile;
        _pressPoint = e.GetPosition(this);
    }

    void OnTileMove(object sender, MouseEventArgs e)
    {
        if (_pressedTile is not { } tile) return;
        // If the button is no longer down, the press is forgotten without a toggle.
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            _pressedTile = null;
            return;
        }

        var moved = e.GetPosition(this) - _pressPoint;
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;
        // Cleared before the drag, so the release that ends it does not also toggle the pick.
        _pressedTile = null;
        DragPictures((DependencyObject)sender, tile.Image);
    }

    /// <summary>押して離しただけなら選ぶ・外すの切り替え</summary>
    void OnTileUp(object sender, MouseButtonEventArgs e)
    {
        if (_pressedTile is not { } tile) return;
        _pressedTile = null;
        // Remove returns false when the picture was not picked, and it is added instead, so one
        // click toggles.
        if (!_picked.Remove(tile.Image)) _picked.Add(tile.Image);
        RefreshTiles();
    }

    void DragPictures(DependencyObject source, ClipImage image)
    {
        var bundle = PicturesFor(image);
        // If no drag data can be built, an error shows and no drag starts.
        var data = ClipboardTransfer.CreateBundleData(bundle, TimeProvider.System, true);
        if (data is null)
        {
            ShowError(Strings.Clip_DragFailed);
            return;
        }

        // The flag and ghost window last for the whole drag, because DoDragDrop blocks until the
        // drop ends; finally clears them even if DoDragDrop throws.
        _draggingOut = true;
        _ghost ??= new DragGhostWindow();
        _ghost.Begin(bundle.Images.Select<ClipImage, ImageSource>(picture => picture.Thumbnail).ToList());
        try
        {
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
        }
        catch (COMException)
        {
            ShowError(Strings.Clip_DragFailed);
        }
        finally
        {
            _draggingOut = false;
            _ghost.End();
        }
    }

    void OnDragOutFeedback(object sender, GiveFeedbackEventArgs e)
    {
        if (_draggingOut) _ghost?.Feedback(e);
    }

    static bool CanTake(IDataObject data) =>
        data.GetDataPresent(DataFormats.FileDrop)
        || (data.GetDataPresent(DataFormats.Bitmap) && !data.GetDataPresent(DataFormats.UnicodeText));

    void OnDragOverCard(object sender, DragEventArgs e)
    {
        if (!CanTake(e.Data)) return;
        // Marking an accepted drag handled stops the inner text boxes from handling it.
        e.Handled = true;
        // While the sheet is closed, or during this editor's own drag-out, the drop is refused.
        if (!IsOpen || _draggingOut)
        {
            e.Effects = DragDropEffects.None;
            return;
        }

        DropOverlay.Visibility = Visibility.Visible;
        e.Effects = DragDropEffects.Copy;
    }

    void OnDragLeaveCard(object sender, DragEventArgs e)
    {
        // DragLeave also fires when the pointer moves between child elements, so the overlay hides
        // only once the pointer is outside the card's bounds.
        var point = e.GetPosition(Card);
        if (point.X <= 0 || point.Y <= 0 || point.X >= Card.ActualWidth || point.Y >= Card.ActualHeight)
            DropOverlay.Visibility = Visibility.Collapsed;
    }

    void OnDropOnCard(object sender, DragEventArgs e)
    {
        // Hidden on every drop, whether or not the data is taken.
        DropOverlay.Visibility = Visibility.Collapsed;
        if (!CanTake(e.Data)) return;
        e.Handled = true;
        if (!IsOpen || _draggingOut) return;
        try
        {
            // A file list is preferred over a bitmap when both are present.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] { Length: > 0 } files)
                AddPaths(files);
            else if (e.Data.GetData(DataFormats.Bitmap) is BitmapSource bitmap)
                AddBitmap(bitmap);
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException or ExternalException)
        {
            ShowError(Strings.Detail_NotAdded);
        }
    }
}
