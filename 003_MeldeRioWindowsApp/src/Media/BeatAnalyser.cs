using System;
using System.Linq;
using NAudio.Dsp;

namespace MeldeRio.Windows.App.Media;

/// <summary>
/// Turns stereo audio into level, bass, mid and treble (0–1) together with the beat.
/// </summary>
internal sealed class BeatAnalyser
{
    public const int SampleRate = 48_000;
    /// <summary>
    /// 2048 = 2^11; Size and Log2Size must change together for the FFT call.
    /// </summary>
    private const int Size = 2048;
    private const int Log2Size = 11;

    // 1024 bins of about 23.4 Hz in three bands: up to about 190 Hz, up to about 4 kHz, and above.
    private const int BassTop = 8;
    private const int MidTop = 170;

    // How far below the ceiling a level reads as zero; the ceiling falls this many dB per second
    // when the sound gets quieter.
    private const double RangeDb = 16;
    private const double CeilingFallDb = 2;

    // How many deviations above its mean the onset has to be to count as a beat.
    private const double PeakThreshold = 1.5;
    // Minimum seconds between two beats; also the release of the meters.
    private const double BeatGap = 0.12;
    // No beats during the first second of sound.
    private const double WarmUp = 1;
    // Share of the level in each meter; the rest is punch.
    private const double LoudnessShare = 0.4;
    // Floor for means and deviations.
    private const double FluxFloor = 0.05;
    // Below this RMS a frame counts as silence.
    private const double SilentRms = 0.000_1;
    // How long silence lasts before the analyser reports it.
    public const double SilentSeconds = 1.5;

    /// <summary>
    /// Ring of the last 2048 mono samples; _head is the oldest sample and the next write slot.
    /// </summary>
    private readonly float[] _ring = new float[Size];
    private int _head;

    // Scratch: complex spectrum and last frame's log energies.
    private readonly Complex[] _fft = new Complex[Size];
    private readonly float[] _previous = new float[Size / 2 + 1];
    /// <summary>
    /// NaN marks a ceiling not yet set, so the first loud frame becomes the ceiling directly.
    /// </summary>
    private readonly double[] _ceilings = [double.NaN, double.NaN, double.NaN, double.NaN];

    private readonly double[] _fluxMeans = new double[3];
    private readonly double[] _smooth = new double[4];
    private readonly double[] _punch = new double[4];
    private readonly double[] _wobbles = new double[3];
    private double _previousBass;
    private double _sinceBeat = 1;
    private double _heard;
    private double _onsetMean, _onsetDeviation, _onsetPeak;
    private double _last, _beforeLast;

    private static readonly double[] BandWeights = [1.0, 0.8, 0.6];

    // How long it has now been silent.
    public double SilentFor { get; private set; }
    public bool Silent => SilentFor >= SilentSeconds;

    /// <summary>
    /// Hann window over the ring, which softens the edges of each FFT block.
    /// </summary>
    private static readonly float[] Window = Enumerable.Range(0, Size)
        .Select(i => (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (Size - 1))))
        .ToArray();

    /// <summary>
    /// Feeds interleaved stereo audio heard since the last call and returns the meters.
    /// </summary>
    public MusicFrame Feed(ReadOnlySpan<float> stereo, double dt)
    {
        var frames = stereo.Length / 2;
        double sum = 0;
        for (var i = 0; i < frames; i++)
        {
            var mono = (stereo[2 * i] + stereo[2 * i + 1]) * 0.5f;
            sum += mono * mono;
            _ring[_head] = mono;
            _head = (_head + 1) % Size;
        }
        // Max(1, frames) avoids division by zero on an empty buffer, which then counts as silence.
        var rms = Math.Sqrt(sum / Math.Max(1, frames));

        var silent = frames == 0 || rms < SilentRms;
        SilentFor = silent ? SilentFor + dt : 0;
        _sinceBeat += dt;

        // Silence: the meters fall and the beat detector's history moves on.
        if (silent)
        {
            for (var i = 0; i < _smooth.Length; i++)
            {
                Smooth(ref _smooth[i], 0, dt);
            }

            // A zero onset still shifts the peak picker, so a peak just before silence can still
            // be judged.
            Shift(0, 0);
            return new MusicFrame(_smooth[0], _smooth[1], _smooth[2], _smooth[3], 0, Fake: false);
        }

        for (var i = 0; i < Size; i++)
        {
            // Reading from _head onward unrolls the ring into time order, oldest first.
            _fft[i].X = _ring[(_head + i) % Size] * Window[i];
            _fft[i].Y = 0;
        }

        FastFourierTransform.FFT(forward: true, Log2Size, _fft);

        // Energy per band; the rise of log(1 + 1000·magnitude) per bin is the flux.
        var energy = new double[3];
        var flux = new double[3];
        // Bin 0 (DC) is skipped; bin Size/2 is the Nyquist bin and falls into the treble band.
        for (var k = 1; k <= Size / 2; k++)
        {
            var band = k <= BassTop ? 0 : k <= MidTop ? 1 : 2;
            var magnitude = Math.Sqrt((double)(_fft[k].X * _fft[k].X + _fft[k].Y * _fft[k].Y));
            energy[band] += magnitude * magnitude;
            var logEnergy = (float)Math.Log(1 + 1000 * magnitude);
            flux[band] += Math.Max(0, logEnergy - _previous[k]);
            _previous[k] = logEnergy;
        }

        // The bass flux is the rise of the bass energy as a whole.
        var low = Math.Log(1 + 1_000_000 * energy[0]);
        // Bass has only 8 bins, so its whole-band rise is scaled by 8 to weigh like the per-bin
        // flux of the others.
        flux[0] = Math.Max(0, low - _previousBass) * 8;
        _previousBass = low;

        var peak = 0.0;
        var sides = new double[4];
        // Bin counts per band: 8, 162 and 854, matching the loop above.
        int[] bins = [BassTop, MidTop - BassTop, Size / 2 - MidTop];

        for (var band = 0; band < 3; band++)
        {
            // Flux per bin, relative to the band's own mean.
            var bandFlux = flux[band] / bins[band];
            var mean = _fluxMeans[band];
            // The first frame has no mean yet and reads as exactly average (1).
            var above = mean > 0 ? bandFlux / Math.Max(mean, FluxFloor) : 1;
            peak += BandWeights[band] * above;
            // How much this band usually wobbles sets how far above its mean it must go.
            var floor = Math.Max(_wobbles[band], FluxFloor);
            // Example: wobble 0.2 and above 1.5 gives (1.5 − 1 − 0.2) / 0.6 = 0.5.
            sides[band + 1] = Math.Clamp((above - 1 - floor) / (3 * floor), 0, 1);
            _wobbles[band] += (Math.Abs(above - 1) - _wobbles[band]) * Math.Min(1, dt / 1);

            // Slow running mean of the band's flux.
            _fluxMeans[band] = mean > 0
                ? mean + (bandFlux - mean) * Math.Min(1, dt / 2)
                : bandFlux;
        }

        // Peak is the weighted sum of band ratios, so a quiet average frame gives about 1 + 0.8 +
        // 0.6 = 2.4.
        var beat = Shift(peak, dt);
        sides[0] = beat;

        for (var i = 0; i < sides.Length; i++)
        {
            // The beat lifts every meter, weighted by band.
            var onset = Math.Max(sides[i], beat * (i == 0 ? 1 : BandWeights[i - 1]));
            _punch[i] = Math.Max(onset, _punch[i] * Math.Exp(-dt / BeatGap));
        }

        var levelDb = 20 * Math.Log10(rms);
        // Each level is measured against its own slowly falling ceiling.
        double[] decibels =
        [
            levelDb,
            Db(energy[0]),
            Db(energy[1]),
            Db(energy[2])
        ];
        for (var i = 0; i < decibels.Length; i++)
        {
            var previous = _ceilings[i];
            var ceiling = double.IsNaN(previous)
                ? decibels[i]
                : Math.Max(decibels[i], previous - CeilingFallDb * dt);
            _ceilings[i] = ceiling;
            // Level maps the 16 dB under the ceiling onto 0–1; a sound 8 dB below its ceiling
            // reads 0.5.
            var level = Math.Clamp((decibels[i] - (ceiling - RangeDb)) / RangeDb, 0, 1);

            Smooth(ref _smooth[i], LoudnessShare * level + (1 - LoudnessShare) * _punch[i], dt);
        }

        return new MusicFrame(_smooth[0], _smooth[1], _smooth[2], _smooth[3], beat, Fake: false);
    }

    /// <summary>
    /// Peak picking one frame late: the previous onset is a beat when it rose above the one before,
    /// is not below the current one and stands far enough above the running mean.
    /// </summary>
    private double Shift(double onset, double dt = 0)
    {
        double beat = 0;

        var relative = _last - _onsetMean;
        _heard += dt;
        // Decides on the previous onset: it must be a local maximum, clear the threshold and come
        // at least BeatGap after the last beat.
        if (_heard >= WarmUp && _last > _beforeLast && _last >= onset
            && relative > PeakThreshold * Math.Max(_onsetDeviation, FluxFloor)
            && _sinceBeat >= BeatGap)
        {
            _onsetPeak = Math.Max(_onsetPeak, relative);
            // Beat strength is relative to the recent peak, capped at four deviations, and never
            // below FluxFloor.
            beat = Math.Clamp(
                relative / Math.Min(_onsetPeak, 4 * Math.Max(_onsetDeviation, FluxFloor)),
                FluxFloor, 1);
            _sinceBeat = 0;
        }

        _onsetPeak *= Math.Exp(-dt / 4);
        var pace = Math.Min(1, dt / 1);
        // Onsets are clipped to four deviations above the mean before updating it, so one huge hit
        // barely shifts mean and deviation.
        var reject = Math.Min(onset, _onsetMean + 4 * Math.Max(_onsetDeviation, FluxFloor));
        _onsetDeviation += (Math.Abs(reject - _onsetMean) - _onsetDeviation) * pace;
        _onsetMean += (reject - _onsetMean) * pace;
        _beforeLast = _last;
        _last = onset;

        return beat;
    }

    /// <summary>
    /// The 1e-12 keeps the logarithm finite on zero energy, giving −120 dB.
    /// </summary>
    private static double Db(double energy) => 10 * Math.Log10(energy + 1e-12);
    private static void Smooth(ref double value, double target, double dt)
    {
        // Meters rise with a 30 ms time constant and fall with BeatGap (120 ms).
        var release = target > value ? 0.03 : BeatGap;
        value += (target - value) * (1 - Math.Exp(-dt / release));
    }
}
