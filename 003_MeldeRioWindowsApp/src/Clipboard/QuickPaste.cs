using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using MeldeRio.Windows.App.Island;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// A long middle press, or a long Ctrl+left press, anywhere on the desktop opens the quick paste
/// card at the cursor. Picking a row puts it on the clipboard and pastes it into the foreground
/// application. A low-level mouse hook on the UI thread watches the buttons; presses that turn out
/// not to be holds are handed back to the application.
/// </summary>
internal sealed class QuickPaste : IDisposable
{
    /// <summary>Rows offered in the card, newest first.</summary>
    public const int MaxItems = 30;

    private const int WhMouseLl = 14;
    private const int WmMouseMove = 0x0200;
    private const int WmLButtonDown = 0x0201;
    private const int WmLButtonUp = 0x0202;
    private const int WmMButtonDown = 0x0207;
    private const int WmMButtonUp = 0x0208;
    private const uint LlmhfInjected = 0x01;

    private const uint InputMouse = 0;
    private const uint InputKeyboard = 1;
    private const uint MouseLeftDown = 0x0002;
    private const uint MouseLeftUp = 0x0004;
    private const uint MouseMiddleDown = 0x0020;
    private const uint MouseMiddleUp = 0x0040;
    private const uint KeyUp = 0x0002;
    private const ushort VkControl = 0x11;
    private const ushort VkV = 0x56;

    private readonly ClipboardHistory _history;
    private readonly ClipboardMonitor _monitor;
    private readonly Dispatcher _dispatcher;
    private readonly LongPressGesture _gesture = new();
    private readonly DispatcherTimer _hold;
    // Held in a field so the collector cannot take the delegate Windows calls back.
    private readonly HookProc _proc;
    private IntPtr _hook;
    private QuickPasteWindow? _window;

    private delegate IntPtr HookProc(int code, IntPtr message, IntPtr data);

    [DllImport("user32.dll")]
    private static extern IntPtr SetWindowsHookEx(int hookId, HookProc proc, IntPtr module, uint threadId);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr hook);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr message, IntPtr data);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int key);

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out NativePoint point);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, Input[] inputs, int size);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string? name);

    [StructLayout(LayoutKind.Sequential)]
    private struct NativePoint
    {
        public int X, Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MouseHookData
    {
        public NativePoint Point;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MouseInput
    {
        public int X, Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct KeyboardInput
    {
        public ushort Key;
        public ushort Scan;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion
    {
        [FieldOffset(0)] public MouseInput Mouse;
        [FieldOffset(0)] public KeyboardInput Keyboard;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Input
    {
        public uint Type;
        public InputUnion Data;
    }

    public QuickPaste(ClipboardHistory history, ClipboardMonitor monitor, Dispatcher dispatcher)
    {
        _history = history;
        _monitor = monitor;
        _dispatcher = dispatcher;
        _hold = new DispatcherTimer(DispatcherPriority.Input, dispatcher);
        _hold.Tick += OnHeld;
        _proc = OnMouse;
        // Without the hook (zero) quick paste stays off; nothing else depends on it.
        _hook = SetWindowsHookEx(WhMouseLl, _proc, GetModuleHandle(null), 0);
    }

    public void Dispose()
    {
        _hold.Stop();
        if (_hook != IntPtr.Zero)
        {
            UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }
        _window?.Close();
        _window = null;
    }

    private IntPtr OnMouse(int code, IntPtr message, IntPtr data)
    {
        if (code < 0)
        {
            return CallNextHookEx(_hook, code, message, data);
        }
        var info = Marshal.PtrToStructure<MouseHookData>(data);
        // Injected input, the replays below among it, passes untouched.
        if ((info.Flags & LlmhfInjected) != 0)
        {
            return CallNextHookEx(_hook, code, message, data);
        }
        GestureStep step;
        switch ((int)message)
        {
            case WmLButtonDown:
                step = Down(PressButton.Left, info.Point);
                break;
            case WmMButtonDown:
                step = Down(PressButton.Middle, info.Point);
                break;
            case WmMouseMove:
                step = _gesture.Move(info.Point.X, info.Point.Y);
                break;
            case WmLButtonUp:
                step = _gesture.Up(PressButton.Left);
                break;
            case WmMButtonUp:
                step = _gesture.Up(PressButton.Middle);
                break;
            default:
                return CallNextHookEx(_hook, code, message, data);
        }

        if (step.Wait is { } wait)
        {
            _hold.Stop();
            _hold.Interval = wait;
            _hold.Start();
        }
        if (step.Replay is not Replay.None)
        {
            // Sent once the hook has returned, after the event that ended the hold.
            var button = _gesture.Button;
            var replay = step.Replay;
            _dispatcher.BeginInvoke(() => Click(button, replay));
        }
        return step.Swallow ? new IntPtr(1) : CallNextHookEx(_hook, code, message, data);
    }

    private GestureStep Down(PressButton button, NativePoint point)
    {
        // A press inside the open card belongs to the card; one outside closes it and goes on.
        var open = _window is { IsOpen: true };
        if (open && _window!.ContainsCursor())
        {
            return new(false);
        }
        if (open)
        {
            _window!.Dismiss();
        }
        var ctrl = (GetAsyncKeyState(VkControl) & 0x8000) != 0;
        return _gesture.Down(button, !open && LongPressGesture.IsCandidate(button, ctrl), point.X, point.Y);
    }

    private void OnHeld(object? sender, EventArgs e)
    {
        _hold.Stop();
        if (!_gesture.Elapsed() || !GetCursorPos(out var cursor))
        {
            return;
        }
        if (_window is null)
        {
            _window = new QuickPasteWindow();
            _window.Picked += OnPicked;
        }
        var items = _history.Items.Where(entry => !string.IsNullOrEmpty(entry.Text)).Take(MaxItems).ToList();
        _window.Open(items, new Point(cursor.X, cursor.Y));
    }

    private void OnPicked(ClipboardEntry entry)
    {
        _monitor.IgnoreOwnWrite();
        if (!ClipboardTransfer.CopyBack(entry, TimeProvider.System))
        {
            return;
        }
        // The card never takes the focus, so Ctrl+V goes to the application the press was made in.
        Send(
            Key(VkControl, 0), Key(VkV, 0), Key(VkV, KeyUp), Key(VkControl, KeyUp));
    }

    /// <summary>Hands a swallowed press back: the down, or the down and its up.</summary>
    private static void Click(PressButton button, Replay replay)
    {
        var (down, up) = button is PressButton.Middle
            ? (MouseMiddleDown, MouseMiddleUp)
            : (MouseLeftDown, MouseLeftUp);
        if (replay is Replay.Up)
        {
            Send(Mouse(down), Mouse(up));
        }
        else
        {
            Send(Mouse(down));
        }
    }

    private static Input Mouse(uint flags) =>
        new() { Type = InputMouse, Data = new InputUnion { Mouse = new MouseInput { Flags = flags } } };

    private static Input Key(ushort key, uint flags) =>
        new() { Type = InputKeyboard, Data = new InputUnion { Keyboard = new KeyboardInput { Key = key, Flags = flags } } };

    private static void Send(params Input[] inputs) =>
        SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<Input>());
}
