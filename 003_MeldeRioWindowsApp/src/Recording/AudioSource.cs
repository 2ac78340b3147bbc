using System.Runtime.InteropServices;
using MeldeRio.Windows.App.Media;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace MeldeRio.Windows.App.Recording;

/// <summary>
/// One live WASAPI capture - the system sound (loopback) or a microphone - turned into interleaved
/// stereo float at <see cref="BeatAnalyser.SampleRate"/> and held in a short buffer. The beat
/// analyser drains it with <see cref="Take"/>, the recorder with <see cref="MixInto"/>.
/// </summary>
internal sealed class AudioSource : IDisposable
{
    /// <summary>The per-user microphone consent key Windows keeps for programs that are not packaged.</summary>
    public const string RequestAccessKey = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone\NonPackaged";
    /// <summary>The value under a consent key that says allowed or denied.</summary>
    public const string ValueName = "Value";
    public const string Denied = "Deny";

    private const int Rate = BeatAnalyser.SampleRate;
    // Two seconds of stereo; an older sample is dropped when nobody drains in time.
    private const int Capacity = Rate * 2 * 2;
    private const int AccessDenied = unchecked((int)0x80070005);

    private readonly WasapiRecorder _capture;
    private readonly object _gate = new();
    private readonly float[] _ring = new float[Capacity];
    private int _start;
    private int _count;
    private float _peak;
    private long _packets;
    private long _silentPackets;
    // Resampling state: where the next output frame falls, in source frames after the last frame
    // of the previous packet, and that frame itself.
    private double _phase;
    private float _lastLeft, _lastRight;
    private float[] _frames = [];
    private bool _disposed;

    private AudioSource(WasapiRecorder capture)
    {
        _capture = capture;
        _capture.DataAvailable += OnData;
        _capture.RecordingStopped += (_, e) =>
        {
            // A stop we asked for carries no exception; anything else means the device went away.
            if (e.Exception is not null && !_disposed) Failed?.Invoke();
        };
    }

    /// <summary>Raised from the audio thread when the capture dies, e.g. the device was unplugged.</summary>
    public event Action? Failed;

    /// <summary>Packets delivered so far, and how many of them Windows marked silent.</summary>
    public long Packets => Interlocked.Read(ref _packets);
    public long SilentPackets => Interlocked.Read(ref _silentPackets);

    /// <summary>What the speakers play. Null captures every program but this one (process loopback); an id
    /// captures that render endpoint in loopback.</summary>
    public static Task<AudioSource> OpenSystemAsync(string? deviceId) => Task.Run(async () =>
    {
        // The process stream's virtual device has no format of its own, so one is asked for; an endpoint
        // delivers its mix format, which ToStereo and the resampler take as it comes.
        if (deviceId is null)
            return Start(await new WasapiRecorderBuilder().WithFormat(WaveFormat.CreateIeeeFloatWaveFormat(Rate, 2))
                .WithProcessLoopback((uint)Environment.ProcessId, ProcessLoopbackMode.ExcludeTargetProcessTree).BuildAsync().ConfigureAwait(false));
        using var devices = new MMDeviceEnumerator();
        return Start(new WasapiRecorderBuilder().WithDevice(devices.GetDevice(deviceId)).WithLoopbackCapture().Build());
    });

    /// <summary>The microphone with that endpoint id. Throws <see cref="UnauthorizedAccessException"/> when
    /// Windows' privacy settings block it.</summary>
    public static Task<AudioSource> OpenMicrophoneAsync(string deviceId) => Task.Run(() =>
    {
        using var devices = new MMDeviceEnumerator();
        return Start(new WasapiRecorderBuilder().WithDevice(devices.GetDevice(deviceId)).Build());
    });

    /// <summary>The failures an audio device can throw at us: COM and WASAPI errors, refused access, a device
    /// in the wrong state or a capture this Windows cannot do.</summary>
    public static bool IsAudioError(Exception ex) =>
        ex is COMException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException;

    private static AudioSource Start(WasapiRecorder capture)
    {
        var source = new AudioSource(capture);
        try
        {
            capture.StartRecording();
            return source;
        }
        catch (COMException ex) when (ex.HResult == AccessDenied)
        {
            source.Dispose();
            throw new UnauthorizedAccessException(ex.Message, ex);
        }
        catch
        {
            source.Dispose();
            throw;
        }
    }

    /// <summary>Drains up to <paramref name="buffer"/>'s length of samples into it; returns how many.</summary>
    public int Take(float[] buffer)
    {
        lock (_gate)
        {
            // Whole frames only, so left and right never swap.
            var n = Math.Min(buffer.Length, _count) & ~1;
            for (var i = 0; i < n; i++) buffer[i] = _ring[(_start + i) % Capacity];
            Drop(n);
            return n;
        }
    }

    /// <summary>The loudest sample since the last call, 0 to 1.</summary>
    public float TakePeak()
    {
        lock (_gate)
        {
            var peak = _peak;
            _peak = 0;
            return peak;
        }
    }

    /// <summary>Adds what is buffered, up to the mix's length, onto the mix and drains it.</summary>
    public void MixInto(float[] mix)
    {
        lock (_gate)
        {
            var n = Math.Min(mix.Length, _count) & ~1;
            for (var i = 0; i < n; i++) mix[i] += _ring[(_start + i) % Capacity];
            Drop(n);
        }
    }

    public void Clear()
    {
        lock (_gate) Drop(_count);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _capture.DataAvailable -= OnData;
        try { _capture.StopRecording(); }
        catch (Exception ex) when (IsAudioError(ex)) { }
        _capture.Dispose();
    }

    private void Drop(int n)
    {
        _start = (_start + n) % Capacity;
        _count -= n;
    }

    private void OnData(ReadOnlySpan<byte> data, AudioClientBufferFlags flags, long devicePosition, long qpcPosition)
    {
        Interlocked.Increment(ref _packets);
        var format = _capture.WaveFormat;
        var frames = data.Length / format.BlockAlign;
        if (frames == 0) return;
        if (_frames.Length < frames * 2) _frames = new float[frames * 2];
        if ((flags & AudioClientBufferFlags.Silent) != 0)
        {
            Interlocked.Increment(ref _silentPackets);
            Array.Clear(_frames, 0, frames * 2);
        }
        else
        {
            ToStereo(data, format, _frames, frames);
        }

        lock (_gate)
        {
            if (format.SampleRate == Rate)
            {
                for (var i = 0; i < frames * 2; i++) Put(_frames[i]);
            }
            else
            {
                Resample(frames, (double)format.SampleRate / Rate);
            }
        }
    }

    /// <summary>Linear interpolation from the device's rate to ours, carried across packets.</summary>
    private void Resample(int frames, double step)
    {
        while (_phase < frames)
        {
            var i = (int)_phase;
            var f = (float)(_phase - i);
            // Position 0 is the previous packet's last frame; this packet's frame k sits at k + 1.
            var (l0, r0) = i == 0 ? (_lastLeft, _lastRight) : (_frames[2 * i - 2], _frames[2 * i - 1]);
            var (l1, r1) = (_frames[2 * i], _frames[2 * i + 1]);
            Put(l0 + (l1 - l0) * f);
            Put(r0 + (r1 - r0) * f);
            _phase += step;
        }
        _phase -= frames;
        _lastLeft = _frames[2 * frames - 2];
        _lastRight = _frames[2 * frames - 1];
    }

    private void Put(float sample)
    {
        if (_count == Capacity) Drop(2);
        _ring[(_start + _count) % Capacity] = sample;
        _count++;
        var level = Math.Abs(sample);
        if (level > _peak) _peak = Math.Min(level, 1);
    }

    /// <summary>Any PCM or float layout the engine hands over, as interleaved stereo float: mono is doubled,
    /// channels past the second are left out.</summary>
    private static void ToStereo(ReadOnlySpan<byte> data, WaveFormat format, float[] target, int frames)
    {
        var channels = format.Channels;
        var bytes = format.BitsPerSample / 8;
        var isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat
            || (format is WaveFormatExtensible extensible && extensible.SubFormat == AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT);
        for (var frame = 0; frame < frames; frame++)
        {
            var at = frame * format.BlockAlign;
            var left = Sample(data[at..], bytes, isFloat);
            var right = channels > 1 ? Sample(data[(at + bytes)..], bytes, isFloat) : left;
            target[2 * frame] = left;
            target[2 * frame + 1] = right;
        }
    }

    private static float Sample(ReadOnlySpan<byte> at, int bytes, bool isFloat) => (isFloat, bytes) switch
    {
        (true, 4) => BitConverter.ToSingle(at),
        (true, 8) => (float)BitConverter.ToDouble(at),
        (_, 2) => BitConverter.ToInt16(at) / 32768f,
        (_, 3) => ((at[2] << 24) | (at[1] << 16) | (at[0] << 8)) / 2147483648f,
        (_, 4) => BitConverter.ToInt32(at) / 2147483648f,
        _ => 0,
    };
}
