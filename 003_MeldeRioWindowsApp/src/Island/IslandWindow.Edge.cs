using System.Windows;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>Wanted, not yet proven settled: what decides the fill to carry.</summary>
    private bool EdgeWanted
        => !_notch && _view == IslandView.Expanded && _mode != IslandMode.Hidden
           && SkinNow() is not null && _music is not null && MusicThemes.Effective(_musicTheme) != MusicFx.None
           && !EnergySaverOn();

    /// <summary>Switches the edge on or off, starting it afresh on each switch-on.</summary>
    private void UpdateEdge()
    {
        // Theme and tones are set first, because Animates may depend on them.
        _rim.Theme = MusicThemes.Effective(_musicTheme);
        _rim.Tones = _toneTo;
        var on = EdgeWanted && _rim.Animates;
        // Only a change from off to on resets the edge; staying on keeps its state.
        if (on && !_edgeOn)
        {
            _rim.Reset();
            _rim.Visible = 0;
            _rim.ShowBand();
            // MaxValue tells StepEdge to start the quiet clock on its first tick.
            _edgeQuietSince = TimeSpan.MaxValue;
        }
        _edgeOn = on;
        EdgeFxOuter.Visibility = EdgeFxTop.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        // Without Motion no tick runs.
        if (on && !Motion.Enabled) FollowShellWithRim();
    }

    /// <summary>Without Motion nothing ticks, so the one frame size should still hand over whole.</summary>
    private void FollowShellWithRim()
    {
        if (!_edgeOn || _fxRunning) return;
        var size = FxOuterSize();
        // A half-pixel tolerance absorbs rounding when the size is compared with the target.
        var settled = Math.Abs(size.Width - _shellTarget.W) <= .5 && Math.Abs(size.Height - _shellTarget.H) <= .5;
        // Without a tick there is no fade, so the edge is either fully shown or hidden.
        _rim.Visible = settled ? 1 : 0;
        if (settled) _rim.Layout(size.Width, size.Height, ShellRadius, _notch);
        _rim.Draw(true);
    }

    /// <summary>One of the two clocks; a quiet shell rests a while before the fill is seated.</summary>
    private void StepEdge(double dt, TimeSpan now, MusicFrame frame, bool playing)
    {
        // Energy saver is polled every two seconds.
        if ((_saverCheck += dt) >= 2)
        {
            _saverCheck = 0;
            // Once the energy saver is on, this frame does nothing after turning the edge off.
            if (EnergySaverOn()) { UpdateEdge(); UpdateSkin(); return; }
        }
        var size = FxOuterSize();
        var moving = Math.Abs(size.Width - _shellTarget.W) > .5 || Math.Abs(size.Height - _shellTarget.H) > .5;
        if (moving || _edgeQuietSince == TimeSpan.MaxValue) _edgeQuietSince = now;
        var settled = !moving && now - _edgeQuietSince >= EdgeSettle;
        // The fill is seated only once the shell has stopped resizing for a while.
        if (settled) _rim.Layout(size.Width, size.Height, ShellRadius, _notch);
        // Visibility eases toward 1 with a time constant of about 80 ms; at dt 0.016 it covers 20%
        // of the gap. When not settled it snaps to 0.
        _rim.Visible = settled ? _rim.Visible + (1 - _rim.Visible) * Math.Min(1, dt / .08) : 0;
        _rim.Step(dt, frame, playing);
        if (_rim.Due(dt)) _rim.Draw(false);
        else _rim.ShowBand();
        // Only the change to settled triggers UpdateSkin, not every settled frame.
        if (_rim.Settled && !_rimSettled) { _rimSettled = true; UpdateSkin(); } // the fill has gone, so the plate may return
        _rimSettled = _rim.Settled;
    }

    /// <summary>The Dark fallback carries the title for as long as the edge has not vanished.</summary>
    private bool EdgeHoldsSkin => EdgeWanted && !_rim.Settled;
}
