using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MeldeRio.Windows.App.Island;

//  The "it worked" flare on a copy button: the glyph swings to a green check for a moment, then
//  settles back. One timer per button, created on first use — a button that never copies never
//  materializes one (the ConditionalWeakTable also lets a disposed button drop its timer with it).
internal static class CopyTick
{
    /// <summary>
    /// The check mark stays for 1500 ms after the most recent copy.
    /// </summary>
    static readonly TimeSpan ShowFor = TimeSpan.FromMilliseconds(1500);

    static readonly ConditionalWeakTable<Button, DispatcherTimer> Timers = new();

    public static void Show(Button button, Brush? tint = null)
    {
        // Content and foreground are captured only on the first call. Later calls during the flare
        // reuse this timer, so the check mark is never saved as the original.
        var timer = Timers.GetValue(button, b =>
        {
            //  UnsetValue means "no foreground of our own" — restoring to that is "stop overriding".
            var original = b.Content;
            var foreground = b.ReadLocalValue(Control.ForegroundProperty);
            var restore = new DispatcherTimer(DispatcherPriority.Normal, b.Dispatcher) { Interval = ShowFor };
            restore.Tick += (_, _) =>
            {
                restore.Stop();
                b.Content = original;
                if (foreground == DependencyProperty.UnsetValue) b.ClearValue(Control.ForegroundProperty);
                else b.SetValue(Control.ForegroundProperty, foreground);
            };
            return restore;
        });

        button.Content = Icons.Get(Icons.Check);
        // A null tint keeps the current foreground; the restore still puts back the value captured
        // at first use.
        if (tint != null) button.Foreground = tint;
        // Restarting on a repeat copy extends the flare instead of queueing a second restore.
        timer.Stop();
        timer.Start();
    }

    //  For handlers whose `sender` is the copy button itself and that know whether the copy succeeded.
    public static void ShowIf(bool copied, object sender)
    {
        if (copied && sender is Button button) Show(button);
    }
}
