using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow : Window
{
    private enum FeedbackPhase
    {
        Idle,
        Uploading,
        Sending
    }

    private sealed partial class aum
    {

        /// <summary>
        /// Drag-enter and drag-over handler: the copy cursor appears only for file drops while
        /// premium is set, and every other drop shows as refused.
        /// </summary>
        internal void cry(object a, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) && premium
                ? DragDropEffects.Copy
                : DragDropEffects.None;

            e.Handled = true;
        }

        /// <summary>
        /// Drag-leave also fires when the pointer moves onto a child element, so the highlight is
        /// cleared only once the pointer lies on or outside the picker's bounds.
        /// </summary>
        internal void crz(object a, DragEventArgs e)
        {
            var point = e.GetPosition(picker);

            if (point.X <= 0 || point.Y <= 0 ||
                point.X >= picker.ActualWidth || point.Y >= picker.ActualHeight)
                SetAvatarDragOver(false);
        }

        internal void csa(object a, DragEventArgs e)
        {
            SetAvatarDragOver(false);

            // Only the first dropped path opens the crop step. Further files, an empty list, or a
            // non-premium account are ignored.
            if (premium && e.Data.GetData(DataFormats.FileDrop) is string[] { Length: > 0 } paths)
                crv.OpenAvatarCrop(paths[0]);

            e.Handled = true;
        }
    }

    private delegate bool MonitorEnumProc(
        nint monitor,
        nint dc,
        nint rect,
        nint data);
    /// <summary>
    /// Size must be set to the struct's marshalled size before the native call fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private struct MonitorInfoEx
    {
        public int Size;

        public NativeRect Monitor;

        public NativeRect Work;

        public uint Flags;
        /// <summary>
        /// The device name is a fixed 32-character inline buffer, as the native layout expects.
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
