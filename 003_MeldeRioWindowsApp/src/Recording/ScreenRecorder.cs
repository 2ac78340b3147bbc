using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using NAudio.MediaFoundation;
using static MeldeRio.Windows.App.Recording.MediaFoundation;

namespace MeldeRio.Windows.App.Recording;

/// <summary>
/// Encodes one recording: frames from <see cref="FrameGrabber"/> as H.264 and the mixed sound from
/// <see cref="RecordingAudio"/> as AAC, through a Media Foundation sink writer, into an .mp4 in the
/// output folder. Time only moves while not paused, so a pause leaves no gap in the file.
/// </summary>
internal sealed class ScreenRecorder : IAsyncDisposable
{
    private const int SampleRate = 48_000;
    private const int Channels = 2;
    // Media Foundation counts time in 100 ns units.
    private const long Second = 10_000_000;
    private const int AacBytesPerSecond = 24_000;

    private readonly RecordingOptions _options;
    private readonly Stopwatch _clock = new();
    private readonly CancellationTokenSource _stop = new();
    private readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private IReadOnlyList<(System.Drawing.Rectangle Bounds, System.Drawing.Rectangle Real)> _displays = [];
    private FrameGrabber? _grabber;
    private IMFSinkWriter? _writer;
    private int _videoStream, _audioStream = -1;
    private Task<string>? _loop;
    private string _path = "";
    private volatile bool _paused;
    private bool _started;
    private int _disposed;

    public ScreenRecorder(RecordingOptions options) => _options = options;

    /// <summary>Completes when the recording ends, on its own or by <see cref="StopAsync"/>.</summary>
    public Task Ended => _ended.Task;

    /// <summary>Why the recording ended on its own, for the user; null after a normal stop.</summary>
    public string? EndReason { get; private set; }

    public bool IsPaused => _paused;

    /// <summary>How much has been recorded, pauses left out.</summary>
    public TimeSpan Elapsed => _clock.Elapsed;

    /// <summary>Opens the file and the encoders and starts recording.</summary>
    public Task StartAsync() => Task.Run(() =>
    {
        _displays = ScreenCapture.Displays();
        var area = RecordingOptions.Even(ScreenCapture.ToReal(_options.Area, _displays));
        _grabber = new FrameGrabber(area, _options.IncludeCursor, _options.HighlightCursor);
        Directory.CreateDirectory(_options.OutputFolder);
        _path = Path.Combine(_options.OutputFolder, $"Recording {DateTime.Now:yyyy-MM-dd HH-mm-ss}.mp4");

        MediaFoundationApi.Startup();
        _started = true;
        MFCreateSinkWriterFromURL(_path, 0, 0, out var writer);
        _writer = writer;
        _videoStream = AddVideo(writer, area.Width, area.Height, _options.FramesPerSecond);
        if (_options.Audio is not null) _audioStream = AddAudio(writer);
        writer.BeginWriting();

        _options.Audio?.Clear();
        _clock.Start();
        _loop = Task.Factory.StartNew(Record, TaskCreationOptions.LongRunning);
    });

    /// <summary>Follows the region frame; the new rectangle is fitted into the fixed output size.</summary>
    public void MoveTo(Int32Rect area)
    {
        if (_grabber is { } grabber) grabber.Source = ScreenCapture.ToReal(area, _displays);
    }

    public void Pause()
    {
        _paused = true;
        _clock.Stop();
        _grabber?.SetPaused(true);
    }

    public void Resume()
    {
        // What the sources buffered during the pause is not part of the recording.
        _options.Audio?.Clear();
        _grabber?.SetPaused(false);
        _clock.Start();
        _paused = false;
    }

    /// <summary>Finishes the file and returns its path.</summary>
    public async Task<string> StopAsync()
    {
        if (_loop is not { } loop) throw new InvalidOperationException("The recording has not started.");
        _stop.Cancel();
        return await loop.ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        // Both StopAsync's caller and the watcher dispose: only the first call does the work.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _stop.Cancel();
        if (_loop is { } loop)
        {
            try { await loop.ConfigureAwait(false); }
            catch (Exception ex) when (ex is IOException or COMException or InvalidOperationException or System.ComponentModel.Win32Exception or ArgumentException) { }
        }
        else
        {
            // A start that failed half way: nothing was written, so only the handles go.
            if (_writer is { } writer)
            {
                Marshal.ReleaseComObject(writer);
                try { File.Delete(_path); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
            _grabber?.Dispose();
            if (_started) MediaFoundationApi.Shutdown();
            _ended.TrySetResult();
        }
        _stop.Dispose();
    }

    /// <summary>The recording thread: a frame every 1/fps of recorded time, the sound that goes with it, and
    /// at the end the file's finalisation.</summary>
    private string Record()
    {
        var grabber = _grabber!;
        var writer = _writer!;
        var frame = new byte[grabber.ByteCount];
        var frameLength = Second / Math.Max(1, _options.FramesPerSecond);
        var pcm = new short[SampleRate / 10 * Channels];
        long frames = 0, samples = 0;
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                if (_paused)
                {
                    _options.Audio?.Clear();
                    _stop.Token.WaitHandle.WaitOne(20);
                    continue;
                }

                var now = _clock.Elapsed.Ticks;
                var due = frames * frameLength;
                if (now < due)
                {
                    _stop.Token.WaitHandle.WaitOne(TimeSpan.FromTicks(Math.Min(due - now, frameLength)));
                    continue;
                }

                grabber.Grab(frame);
                Write(writer, _videoStream, frame, frame.Length, due, frameLength);
                // A slow grab skips the frames it missed instead of falling further behind.
                frames = Math.Max(frames + 1, now / frameLength + 1);

                if (_audioStream >= 0)
                {
                    // The sound keeps pace with recorded time, a tenth of a second at most per pass.
                    var wanted = (int)Math.Min(now * SampleRate / Second - samples, SampleRate / 10);
                    if (wanted > 0)
                    {
                        var span = pcm.AsSpan(0, wanted * Channels);
                        _options.Audio!.Read(span);
                        var bytes = MemoryMarshal.AsBytes(span).ToArray();
                        Write(writer, _audioStream, bytes, bytes.Length, samples * Second / SampleRate, wanted * Second / SampleRate);
                        samples += wanted;
                    }
                }
            }

            writer.DoFinalize();
            return _path;
        }
        catch (Exception ex) when (ex is IOException or COMException or System.ComponentModel.Win32Exception or ArgumentException or InvalidOperationException)
        {
            // Stopped from outside or not, the caller learns why; a watcher hears it through EndReason.
            if (!_stop.IsCancellationRequested) EndReason = Strings.Rec_StopFailed;
            throw;
        }
        finally
        {
            _clock.Stop();
            Marshal.ReleaseComObject(writer);
            grabber.Dispose();
            MediaFoundationApi.Shutdown();
            _ended.TrySetResult();
        }
    }

    private static void Write(IMFSinkWriter writer, int stream, byte[] data, int length, long time, long duration)
    {
        MFCreateMemoryBuffer(length, out var buffer);
        MFCreateSample(out var sample);
        try
        {
            buffer.Lock(out var target, out _, out _);
            try { Marshal.Copy(data, 0, target, length); }
            finally { buffer.Unlock(); }
            buffer.SetCurrentLength(length);
            sample.AddBuffer(buffer);
            sample.SetSampleTime(time);
            sample.SetSampleDuration(duration);
            writer.WriteSample(stream, sample);
        }
        finally
        {
            Marshal.ReleaseComObject(sample);
            Marshal.ReleaseComObject(buffer);
        }
    }

    /// <summary>H.264 out, bottom-up RGB32 in - the rows FrameGrabber writes.</summary>
    private static int AddVideo(IMFSinkWriter writer, int width, int height, int fps)
    {
        MFCreateMediaType(out var output);
        MFCreateMediaType(out var input);
        try
        {
            foreach (var (type, subtype) in new[] { (output, VideoH264), (input, VideoRgb32) })
            {
                type.SetGUID(MediaFoundationAttributes.MF_MT_MAJOR_TYPE, MediaTypes.MFMediaType_Video);
                type.SetGUID(MediaFoundationAttributes.MF_MT_SUBTYPE, subtype);
                type.SetUINT32(InterlaceMode, Progressive);
                type.SetUINT64(FrameSize, Pack(width, height));
                type.SetUINT64(FrameRate, Pack(fps, 1));
                type.SetUINT64(PixelAspectRatio, Pack(1, 1));
            }
            // About 0.15 bit per pixel per frame: sharp text without a huge file.
            output.SetUINT32(MediaFoundationAttributes.MF_MT_AVG_BITRATE, (int)Math.Min(int.MaxValue, (long)width * height * fps * 3 / 20));
            writer.AddStream(output, out var stream);
            writer.SetInputMediaType(stream, input, 0);
            return stream;
        }
        finally
        {
            Marshal.ReleaseComObject(output);
            Marshal.ReleaseComObject(input);
        }
    }

    /// <summary>AAC out, 16-bit stereo PCM at 48 kHz in - what RecordingAudio.Read gives.</summary>
    private static int AddAudio(IMFSinkWriter writer)
    {
        MFCreateMediaType(out var output);
        MFCreateMediaType(out var input);
        try
        {
            foreach (var (type, subtype) in new[] { (output, AudioSubtypes.MFAudioFormat_AAC), (input, AudioSubtypes.MFAudioFormat_PCM) })
            {
                type.SetGUID(MediaFoundationAttributes.MF_MT_MAJOR_TYPE, MediaTypes.MFMediaType_Audio);
                type.SetGUID(MediaFoundationAttributes.MF_MT_SUBTYPE, subtype);
                type.SetUINT32(MediaFoundationAttributes.MF_MT_AUDIO_BITS_PER_SAMPLE, 16);
                type.SetUINT32(MediaFoundationAttributes.MF_MT_AUDIO_SAMPLES_PER_SECOND, SampleRate);
                type.SetUINT32(MediaFoundationAttributes.MF_MT_AUDIO_NUM_CHANNELS, Channels);
            }
            output.SetUINT32(MediaFoundationAttributes.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, AacBytesPerSecond);
            input.SetUINT32(MediaFoundationAttributes.MF_MT_AUDIO_BLOCK_ALIGNMENT, Channels * 2);
            input.SetUINT32(MediaFoundationAttributes.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, SampleRate * Channels * 2);
            writer.AddStream(output, out var stream);
            writer.SetInputMediaType(stream, input, 0);
            return stream;
        }
        finally
        {
            Marshal.ReleaseComObject(output);
            Marshal.ReleaseComObject(input);
        }
    }
}
