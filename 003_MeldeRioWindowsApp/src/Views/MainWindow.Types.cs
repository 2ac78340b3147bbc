/*
 * Private nested types for MainWindow: the phases of sending feedback, and sequential Unicode
 * structs laid out to match the Win32 monitor-info structures for native calls.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow : Window
{
    private enum FeedbackPhase
    {
        Composing,
        Uploading,
        Sending
    }

    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private struct MonitorInfoEx
    {
        /// <summary>
        /// Must hold the struct's marshalled byte size before a native monitor query.
        /// </summary>
        public int Size;

        public NativeRect Monitor;

        public NativeRect Work;

        public uint Flags;
        /// <summary>
        /// A fixed 32-character inline buffer, so field order and this size must match the native
        /// layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Device;
    }
    private struct NativeRect
    {
        public int Left;

        public int Top;

        public int Right;

        public int Bottom;
    }
}
