/*
 * Emits a practice pulse: the bass jumps to `Strength` every 60/`Bpm` seconds (about 0.652 s at 92
 * BPM), and the other meters sway on phase-shifted sines. The first call pulses at once because
 * `_next` starts at zero.
 */
using System;

namespace MeldeRio.Windows.App.Media;

/// <summary>
/// The practice beat shown while nothing is audible: a steady pulse with gently swaying meters.
/// </summary>
internal sealed class FakeBeat
{
    public const double Bpm = 92;
    public const double Strength = 0.55;

    private double _t;
    private double _next;
    private double _raw;

    public MusicFrame Next(double dt)
    {
        _t += dt;
        double bass = 0;
        if (_t >= _next)
        {
            bass = Strength;
            _next = _t + 60.0 / Bpm;
        }

        // The pulse peak decays with a 0.08 s time constant: 0.55 falls to about 0.20 after 0.08
        // s.
        _raw = Math.Max(_raw, bass) * Math.Exp(-dt / 0.08);
        // The phase makes one full turn per beat, reaching about π at 0.326 s.
        var phase = _t * Bpm / 60 % 1 * 2 * Math.PI;

        return new MusicFrame(
            Level: 0.30 + 0.12 * Math.Sin(phase),
            Bass: 0.25 + 0.30 * _raw,
            Mid: 0.30 + 0.10 * Math.Sin(phase + 1.6),
            Treble: 0.25 + 0.08 * Math.Sin(phase + 3.1),
            Beat: bass,
            Fake: true);
    }
}
