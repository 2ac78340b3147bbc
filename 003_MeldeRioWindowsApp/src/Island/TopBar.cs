/*
 * Reserves a horizontal strip along the top of a monitor as a shell appbar, so other windows keep
 * clear of it. A hidden zero-size tool window serves as the appbar window and also receives the
 * shell's callback messages. Reserve records the wanted rectangle, and Place registers if needed,
 * asks the shell to adjust the rectangle, claims the adjusted one, moves the hidden window there
 * and raises Changed. WndProc runs Place again on position-change notices and registers again
 * after Explorer recreates the taskbar. Release, Dispose and process exit or crash remove the
 * registration.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace MeldeRio.Windows.App.Island
{
    internal sealed class TopBar : IDisposable
    {
        /// <summary>
        /// These are the shell appbar message codes for querying, setting, registering and
        /// removing.
        /// </summary>
        const uint AbmQueryPos = 2;
        const uint AbmSetPos = 3;

        const uint AbmNew = 0x0;
        const uint AbmRemove = 0x1;

        // appbar 回调里的通知码：预留区位置需要重新协商。
        const int AbnPosChanged = 1;

        /// <summary>
        /// The same string always yields the same message id, so every instance shares this
        /// callback value.
        /// </summary>
        readonly uint _callback = RegisterWindowMessage("AppBarCallback");
        static readonly uint TaskbarCreated = RegisterWindowMessage("TaskbarCreated");

        /// <summary>
        /// This combines SWP_NOZORDER and SWP_NOACTIVATE, so moving the hidden window neither
        /// reorders nor focuses anything.
        /// </summary>
        const uint SwpNoZOrderNoActivate = 0x0010 | 0x0004;

        const uint AbeTop = 1;

        readonly HwndSource _window;              // 只用来接消息
        readonly IntPtr _hwnd;
        bool _registered;

        // 期望占用的区域与当前登记的区域是两件事：期望可以反复刷新，
        // 登记报的是协商结果。
        Rectangle? _wanted;

        // —— API ——

        [DllImport("shell32.dll")]
        static extern nuint SHAppBarMessage(uint message, ref AppBarData data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern uint RegisterWindowMessage(string name);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr handle, IntPtr after, int x, int y, int width, int height, uint flags);

        [StructLayout(LayoutKind.Sequential)]
        struct Rect32
        {
            public int Left, Top, Right, Bottom;
            public static Rect32 From(Rectangle r) => new()
            {
                Left = r.Left,
                Top = r.Top,
                Right = r.Right,
                Bottom = r.Bottom
            };
            public readonly Rectangle ToRectangle() => Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }

        [StructLayout(LayoutKind.Sequential)]
        struct AppBarData
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public Rect32 rc;
            public IntPtr lParam;
        }

        public TopBar()
        {
            // This is a popup style with no size. The window exists only to carry the appbar
            // registration and receive its messages.
            _window = new HwndSource(new HwndSourceParameters("AppBarCallback")
            {
                WindowStyle = unchecked((int)0x80000000),
                // WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE
                ExtendedWindowStyle = 0x00000080 | 0x08000000,
                Width = 0,
                Height = 0,
            });
            _window.AddHook(WndProc);
            _hwnd = _window.Handle;

            // 登记不会自动撤销 —— 进程死掉而没撤，那块顶边就被一个已经不存在的窗口永久占着了。
            AppDomain.CurrentDomain.ProcessExit += OnProcessEnd;
            AppDomain.CurrentDomain.UnhandledException += OnProcessEnd;
        }

        /// <summary>
        /// 当前登记（协商后）的预留区域。
        /// </summary>
        public Rectangle? Reserved { get; private set; }

        public event Action Changed;

        /// <summary>
        /// 在屏幕顶部登记一块水平预留区。
        /// 同规格的重复调用不重新登记（幂等），不同规格时更新。
        /// </summary>
        public void Reserve(Rectangle monitor, int height)
        {
            // Example: a monitor at (0,0,1920,1080) with height 32 gives (0,0,1920,32).
            var rc = new Rectangle(monitor.X, monitor.Y, monitor.Width, height);

            // The early return needs both conditions, so a Reserve whose registration failed tries
            // again on the next call.
            if (_wanted == rc && _registered)
                return;

            _wanted = rc;
            Place();
        }

        /// <summary>撤销整块预留。</summary>
        public void Release()
        {
            _wanted = null;
            Reserved = null;

            if (!_registered)
                return;

            // The flag is cleared before the remove message, so a second Release, such as Dispose
            // followed by process exit, sends nothing.
            _registered = false;
            var data = Data();
            SHAppBarMessage(AbmRemove, ref data);
        }

        // —— 登记 ——

        void Place()
        {
            // After Release, _wanted is null, so notifications that arrive later do nothing.
            if (_wanted is not Rectangle rc)
                return;

            var data = Data();

            if (!_registered)
            {
                // 返回码：0 = 登记失败 / 非 0 = 成功
                _registered = SHAppBarMessage(AbmNew, ref data) != UIntPtr.Zero;

                if (!_registered)
                    return;
            }

            data.uEdge = AbeTop;
            data.rc = Rect32.From(rc);

            // 第一次广播：询问位置 —— 壳层可能改写 rect，所以以回填的结果为准。
            SHAppBarMessage(AbmQueryPos, ref data);
            // The shell's left, top and right are kept, but the requested height is restored. If
            // another top bar pushes the top to 40, the result is (0,40,1920,32).
            var settled = new Rectangle(data.rc.Left, data.rc.Top, data.rc.Right - data.rc.Left, rc.Height);

            // When the settled rectangle is unchanged, the set-position call, the window move and
            // Changed are all skipped.
            if (settled == Reserved)
                return;

            data.rc = Rect32.From(settled);

            // 第二次广播：正式占用这块区域。
            SHAppBarMessage(AbmSetPos, ref data);
            Reserved = data.rc.ToRectangle();

            SetWindowPos(_hwnd, IntPtr.Zero, Reserved.Value.X, Reserved.Value.Y,
                         Reserved.Value.Width, Reserved.Value.Height,
                         SwpNoZOrderNoActivate);

            Changed?.Invoke();
        }

        // —— 消息 ——

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == _callback && wParam.ToInt32() == AbnPosChanged)
            {
                Place();
            }
            else if (msg == TaskbarCreated)
            {
                // 资源管理器重建 —— 登记随壳层一起丢失，重新登记一遍
                _registered = false;
                // Reserved is cleared so the comparison in Place cannot skip setting the position
                // again.
                Reserved = null;
                Place();
            }

            // The handled flag is never set, so every message still reaches default processing.
            return IntPtr.Zero;
        }

        void OnProcessEnd(object sender, EventArgs e) => Release();

        /// <summary>
        /// The edge and rectangle are left at zero here. Place fills them in before the query and
        /// set-position calls.
        /// </summary>
        AppBarData Data() => new()
        {
            cbSize = Marshal.SizeOf<AppBarData>(),
            hWnd = _hwnd,
            uCallbackMessage = _callback,
        };

        /// <summary>
        /// The exit hooks are detached first, the registration is removed while the window handle
        /// is still valid, and the window is destroyed last.
        /// </summary>
        public void Dispose()
        {
            AppDomain.CurrentDomain.ProcessExit -= OnProcessEnd;
            AppDomain.CurrentDomain.UnhandledException -= OnProcessEnd;
            Release();
            _window.Dispose();
        }
    }
}
