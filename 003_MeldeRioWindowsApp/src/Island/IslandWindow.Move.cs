using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>A press on the shell may start a drag. Over a pressed row button the down does nothing.</summary>
    private void OnShellLeftDown(object sender, MouseButtonEventArgs e)
    {
        if (_pressedRow is not null) return;
        _pressX = e.GetPosition(this).X;
        // SubTree capture keeps moves flowing to the shell even when the pointer leaves it.
        Mouse.Capture(Shell, CaptureMode.SubTree);
    }

    /// <summary>Capture is taken on the press, so the drag begins only once the pointer has moved far enough.</summary>
    private void OnShellMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed) { EndMove(); return; }
        var x = e.GetPosition(this).X;
        // Once grabbed, the window follows the pointer, keeping the grab point under it.
        if (_grabX is { } grab) { DragTo(Left + x - grab); return; }
        if (_pressX is not { } from || Math.Abs(x - from) < SystemParameters.MinimumHorizontalDragDistance)
            return;
        StopSlide();                                        // grab it while it is mid-flight
        _pressX = null;
        _grabX = from;
        // The starting screen is kept with the grab.
        _grabScreen = (_screenName, IslandScreen.DeviceName);
        DragTo(Left + x - from);
    }

    private void OnShellLostCapture(object sender, MouseEventArgs e)
    {
        // Capture also passes among children inside the subtree; only the shell losing it ends the
        // move.
        if (!ReferenceEquals(e.OriginalSource, Shell)) return;   // the children finishing their own pass is not a release
        EndMove();
    }

    /// <summary>
    /// Within SnapDistance of the centre, or with a notch, the drop goes to the centre.
    /// </summary>
    internal static double DropLeft(double left, double centered, bool notch)
        => notch || Math.Abs(left - centered) <= SnapDistance ? centered : left;   // the notch lives in the middle

    /// <summary>Stops a slide in flight where it is now. Without setting <c>Left</c> again the window would
    /// jump back to the value under the animation.</summary>
    private void StopSlide()
    {
        var at = Left;
        BeginAnimation(SlideLeftProperty, null);
        Left = at;
    }

    /// <summary>One rule, <c>DragStop</c>, keyed on the working areas of all screens.</summary>
    private void DragTo(double left)
    {
        var (snapped, screen) = DragStop(System.Windows.Forms.Screen.AllScreens.Select(s => (s.DeviceName, Dips(s.WorkingArea))).ToList(), left, Width);
        if (screen is not null && screen != IslandScreen.DeviceName)
        {
            _screenName = screen;
            // Top is reset whenever the window crosses to another screen.
            Top = RowTop;                                   // the rail is not where the previous screen's was
        }
        Left = snapped;
    }
}
