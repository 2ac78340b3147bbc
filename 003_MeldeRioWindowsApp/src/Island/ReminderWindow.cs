using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The card that drops out of the island when a note's reminder is due: the note's title and
/// when it was due, and Snooze and Done. A click on the card opens the note.
/// </summary>
internal sealed class ReminderWindow : Window
{
    private const double CardWidth = 300;

    private readonly DropCard _drop;
    private readonly TextBlock _title = new()
    {
        Foreground = Brushes.White, FontSize = 14, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
    };
    private readonly TextBlock _meta = new()
    {
        Foreground = new SolidColorBrush(Color.FromArgb(0xB3, 0xFF, 0xFF, 0xFF)), FontSize = 12,
        Margin = new Thickness(0, 2, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis,
    };
    private readonly Button _snooze = new() { Margin = new Thickness(0, 0, 4, 0) };
    private readonly Button _done = new() { Margin = new Thickness(4, 0, 0, 0) };
    private bool _exiting;

    public ReminderWindow(IDropHost host)
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        ShowActivated = false;
        Topmost = true;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.Manual;

        var shadow = new DropShadowEffect { BlurRadius = 24, ShadowDepth = 4, Opacity = 0.4 };
        var blob = new Border { CornerRadius = new CornerRadius(18), Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x1E, 0x1E)), Effect = shadow };
        var text = new StackPanel { Children = { _title, _meta }, Background = Brushes.Transparent, Cursor = Cursors.Hand };
        text.MouseLeftButtonUp += (_, _) => { if (NoteId is { } id) OpenRequested?.Invoke(id); };
        var buttons = new UniformGrid { Rows = 1, Columns = 2, Margin = new Thickness(0, 12, 0, 0), Children = { _snooze, _done } };
        var card = new StackPanel { Width = CardWidth, Margin = new Thickness(14), Children = { text, buttons } };
        var stage = new Canvas { Children = { blob, card } };
        Content = stage;

        _snooze.Click += (_, _) => Answer(Snoozed);
        _done.Click += (_, _) => Answer(Dismissed);
        _drop = new DropCard(this, stage, blob, shadow, card, host, 96);
        PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) { e.Handled = true; _drop.BeginClose(); } };
    }

    /// <summary>The card's note was asked to open.</summary>
    public event Action<string>? OpenRequested;

    /// <summary>The reminder was put off.</summary>
    public event Action<string>? Snoozed;

    /// <summary>The reminder was marked done.</summary>
    public event Action<string>? Dismissed;

    public bool IsOpen => _drop.IsOpen;

    public bool IsClosing => _drop.IsClosing;

    /// <summary>The note the card is showing, or null before the first one.</summary>
    public string? NoteId { get; private set; }

    /// <summary>Fills the card for <paramref name="note"/> and drops it out of the island.</summary>
    public void Present(Note note, string when)
    {
        Fill(note, when);
        _drop.Cancel();
        _drop.Open(activate: false);
        _drop.QueueRelayout();
    }

    /// <summary>Refreshes the card's texts in place.</summary>
    public void Fill(Note note, string when)
    {
        NoteId = note.Id;
        _title.Text = string.IsNullOrWhiteSpace(note.Title) ? Strings.Note_Untitled : note.Title;
        _meta.Text = Strings.Format(note.DailyAt is null ? Strings.Reminder_Meta : Strings.Reminder_MetaDaily, when);
        _snooze.Content = Strings.Reminder_SnoozeButton;
        _snooze.ToolTip = Strings.Reminder_SnoozeTip;
        _done.Content = note.DailyAt is null ? Strings.Reminder_Done : Strings.Reminder_DoneToday;
        System.Windows.Automation.AutomationProperties.SetName(this, _title.Text);
        if (_drop.IsOpen) _drop.QueueRelayout();
    }

    public void BeginClose() => _drop.BeginClose();

    public void Cancel() => _drop.Cancel();

    public void Reposition() => _drop.Reposition();

    /// <summary>Closes for good when the app exits.</summary>
    public void CloseForExit()
    {
        _exiting = true;
        _drop.Dispose();
        Close();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle, false, false);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing from outside animates the card back instead, so the drop card is never torn
        // down in mid-motion.
        if (!_exiting) { e.Cancel = true; _drop.BeginClose(); }
        base.OnClosing(e);
    }

    private void Answer(Action<string>? answered)
    {
        if (NoteId is not { } id) return;
        answered?.Invoke(id);
        _drop.BeginClose();
    }
}
