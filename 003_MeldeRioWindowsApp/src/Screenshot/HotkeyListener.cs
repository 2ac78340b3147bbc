using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// One system-wide hotkey, registered on a message-only window. Any chord is taken as given, Escape
/// alone included: whether a chord makes a sensible shortcut is the caller's question.
/// </summary>
internal sealed class HotkeyListener : IDisposable
{
    private const int WmHotkey = 0x0312;
    private const int Id = 1;
    // HWND_MESSAGE: the window is never shown and only receives messages.
    private static readonly nint MessageOnly = -3;

    private readonly HwndSource _window;
    private bool _registered;

    public HotkeyListener()
    {
        _window = new HwndSource(new HwndSourceParameters("HotkeyListener") { ParentWindow = MessageOnly, Width = 0, Height = 0 });
        _window.AddHook(WndProc);
    }

    /// <summary>Raised on the UI thread each time the chord is pressed.</summary>
    public event Action? Pressed;

    /// <summary>Registers the chord in place of any earlier one; false when another program holds it.</summary>
    public bool TryRegister(HotkeySpec spec)
    {
        Unregister();
        // MOD_NOREPEAT: holding the chord down fires once, not at the keyboard's repeat rate.
        _registered = RegisterHotKey(_window.Handle, Id, spec.Modifiers | HotkeySpec.ModNoRepeat, spec.VirtualKey);
        return _registered;
    }

    public void Unregister()
    {
        if (!_registered) return;
        UnregisterHotKey(_window.Handle, Id);
        _registered = false;
    }

    public void Dispose()
    {
        Unregister();
        _window.RemoveHook(WndProc);
        _window.Dispose();
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WmHotkey && wParam == Id)
        {
            handled = true;
            Pressed?.Invoke();
        }
        return 0;
    }

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool RegisterHotKey(nint hwnd, int id, uint modifiers, uint virtualKey);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool UnregisterHotKey(nint hwnd, int id);
}
