using System;
using System.Threading.Tasks;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.App.Media;

internal sealed class MusicListener : IDisposable
{
    public ICompanionLog? Log { get; set; }

    private BeatAnalyser _analyser = new();
    private readonly FakeBeat _fake = new();
    /// <summary>
    /// Holds two seconds of interleaved stereo at the analyser's rate; Take fills at most this much
    /// per frame.
    /// </summary>
    private readonly float[] _buffer = new float[BeatAnalyser.SampleRate * 2];
    private AudioSource? _source;
    private bool _wanted;
    private volatile bool _failed;
    private int _opening;
    private long _failedAt;
    // How long a failed source stays off before it is opened again.
    private const int RetryMs = 2_000;
    // After this many seconds of silence from the current source, the other kind is tried once.
    private const double SwitchAfterSilence = 4;
    private bool _endpointFirst;
    private bool _switched;

    public void Listen(bool on)
    {
        if (on == _wanted)
        {
            return;
        }

        _wanted = on;
        if (!on)
        {
            _source?.Dispose();
            _source = null;
            _failed = false;
            _switched = false;
            return;
        }

        // A fresh analyser so silence time, ceilings and beat history from the old source do not
        // carry over.
        _analyser = new();
        // Each open gets a number; OpenAsync drops its source when a newer Listen call has moved
        // the number on.
        var attempt = ++_opening;
        _ = OpenAsync(attempt);
    }

    /// <summary>One frame: what is actually playing or, while nothing is audible, the practice
    /// beat.</summary>
    public MusicFrame Next(double dt, bool fake)
    {
        // A failed source is opened again after a while.
        if (_wanted && _failed && Environment.TickCount64 - _failedAt >= RetryMs)
        {
            // Toggling off and on disposes the dead source, clears _failed and starts a new
            // numbered attempt.
            Listen(false);
            Listen(true);
        }

        // Too long silent: try the other kind of source.
        if (_wanted && !_switched && _source is not null && _analyser.SilentFor >= SwitchAfterSilence)
        {
            // Flipping this before the restart makes OpenAnyAsync try the other kind first.
            _endpointFirst = !_endpointFirst;
            Log?.Info("MeldeRio music: switching to " + Kind(_endpointFirst) + " – " + Diagnose());
            Listen(false);
            Listen(true);
            // Only one switch until listening stops.
            _switched = true;
        }

        // While a source is still opening or has failed, or a fake frame is asked for, the
        // practice beat is returned.
        if (!fake && _source is { } source && !_failed)
        {
            var n = source.Take(_buffer);
            var frame = _analyser.Feed(_buffer.AsSpan(0, n), dt);
            // Only after SilentSeconds of quiet does the practice beat take over, so short gaps
            // still show real frames.
            if (!_analyser.Silent)
            {
                return frame;
            }
        }

        return _fake.Next(dt);
    }

    public void Dispose() => Listen(false);

    /// <summary>For diagnostics: what the current source has delivered so far.</summary>
    public string Diagnose()
    {
        if (_source is not { } source)
        {
            return "Not listeni.";
        }

        return $"Off-media {source.Packets}, {source.SilentPackets} silence {source.TakePeak():F1}";
    }

    private async Task OpenAsync(int attempt)
    {
        try
        {
            var source = await OpenAnyAsync(_endpointFirst, Log);
            // Also catches a stop that landed during the open; otherwise a stopped listener would
            // keep a live source.
            if (attempt != _opening || !_wanted)
            {
                // A Listen(false/true) landed while the source was opening: this source belongs to
                // a state that is no longer.
                source.Dispose();
                return;
            }

            // From the audio thread.
            source.Failed += () =>
            {
                Log?.Warn("MeldeRio music listening: The off-media is dead (gone or unplugged). Every VU is off – one second. It stays off until that anchor is being listened to.", null);
                Fail();
            };
            _source = source;
            Log?.Info("MeldeRio music listening: Hearing what is played via " + Kind(_endpointFirst));
        }
        catch (Exception ex) when (AudioSource.IsAudioError(ex))
        {
            Log?.Warn("MeldeRio music listening: No off-media could be opened. LED every VU are stroking themselves.", ex);
            // Only the latest attempt marks the listener as failed.
            if (attempt == _opening)
            {
                Fail();
            }
        }
    }

    private void Fail()
    {
        // The time is set before the volatile flag so the retry check never sees the flag with an
        // old time.
        _failedAt = Environment.TickCount64;
        _failed = true;
    }

    private static string Kind(bool endpointFirst)
    {
        return endpointFirst ? "the default speaker" : "the process stream";
    }

    private static async Task<AudioSource> OpenAnyAsync(bool endpointFirst, ICompanionLog? log)
    {
        // A null device id opens the process stream; the endpoint variant passes the default
        // speaker's id.
        var process = () => AudioSource.OpenSystemAsync(null);
        var endpoint = () => AudioSource.OpenSystemAsync(DefaultSpeaker());

        try
        {
            return await (endpointFirst ? endpoint : process)();
        }
        catch (Exception ex) when (AudioSource.IsAudioError(ex))
        {
            log?.Warn("MeldeRio music listening: " + Kind(endpointFirst) + " in reserve – another one.", ex);
            // When the fallback fails too, its exception reaches OpenAsync, which marks the
            // listener failed.
            return await (endpointFirst ? process : endpoint)();
        }
    }

    /// <summary>WASAPI device id of the default render endpoint, or null when there is none or it
    /// cannot be read.</summary>
    private static string? DefaultSpeaker()
    {
        try
        {
            using var devices = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            return devices.HasDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render,
                    NAudio.CoreAudioApi.Role.Multimedia)
                ? devices.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render,
                        NAudio.CoreAudioApi.Role.Multimedia).ID
                : null;
        }
        catch (Exception ex) when (AudioSource.IsAudioError(ex))
        {
            return null;
        }
    }
}
