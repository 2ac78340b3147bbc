using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// A button that records the chord pressed into it: a control, not
/// a text box — a text box would type the letter instead of taking the chord.
/// </summary>
internal sealed class ShortcutPicker : Button
{
    private bool _recording;
    private HotkeySpec _value = HotkeySpec.Default;

    public ShortcutPicker()
    {
        // Clicking while already recording starts again without ending the current recording.
        Click += (_, _) => BeginRecording();
        // Leaving the control without a chord cancels the recording.
        LostKeyboardFocus += (_, _) => EndRecording();
        Refresh();
    }

    public event Action<HotkeySpec>? Committed;
    public event Action<bool>? Rejected;

    /// <summary>The shortcut in effect.</summary>
    public HotkeySpec Value
    {
        get => _value;
        set { _value = value; Refresh(); }
    }

    public void Refresh()
    {
        Content = _recording ? Strings.Screenshot_Recording : _value.Label;
        AutomationProperties.SetName(this, $"{Strings.Screenshot_Record}, {Content}");
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (!_recording) { base.OnPreviewKeyDown(e); return; }
        // Marking the key handled stops Enter or Space from clicking the button again and stops
        // Tab from moving focus.
        e.Handled = true;                                        // swallow everything while recording
        Record(NormalizeTyping(e.Key, e.ImeProcessedKey, e.SystemKey));
    }

    protected override void OnPreviewKeyUp(KeyEventArgs e)
    {
        // Print Screen arrives only on release, so it is recorded on the way up.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // Outside recording, Print Screen passes through to the base handler untouched.
        if (_recording && key == Key.Snapshot)
        {
            e.Handled = true;
            Record(key);
            return;
        }
        base.OnPreviewKeyUp(e);
    }

    /// <summary>
    /// The real key behind a keystroke the IME or the system claimed.
    /// </summary>
    private static Key NormalizeTyping(Key key, Key processed, Key system) => key switch
    {
        Key.ImeProcessed => processed,
        Key.System => system,
        _ => key,
    };

    private void Record(Key key)
    {
        // Escape never becomes a shortcut; it always ends recording.
        if (key is Key.Escape) { EndRecording(); return; }       // Esc backs out, keeps the shortcut

        // A null spec means the key alone is not a chord yet, such as a lone modifier, so
        // recording goes on.
        if (HotkeySpec.FromKey(key, Keyboard.Modifiers) is not { } spec) return;

        // An invalid chord keeps recording active; Rejected(false) lets the screen report it.
        if (!spec.IsValid) { Rejected?.Invoke(false); return; }
        EndRecording();
        // Clearing focus before Committed means the LostKeyboardFocus handler finds recording
        // already off and raises nothing more.
        Keyboard.ClearFocus();
        Committed?.Invoke(spec);
    }

    private void BeginRecording()
    {
        _recording = true;
        Refresh();
        Focus();                                                 // PreviewKeyDown needs keyboard focus
    }

    private void EndRecording()
    {
        if (!_recording) return;
        _recording = false;
        Refresh();
        Rejected?.Invoke(true);
    }
}
