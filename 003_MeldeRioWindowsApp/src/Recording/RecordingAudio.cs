using System.Windows.Threading;
using Microsoft.Win32;
using NAudio.CoreAudioApi;

namespace MeldeRio.Windows.App.Recording;

/// <summary>Whatever you heard and whatever the microphone caught, mixed into one shared timeline as they arrive. The system source is loopback, so what it carries is what the speakers play.</summary>
internal sealed class RecordingAudio : IDisposable
{
    private volatile AudioSource? _micSource;
    private volatile AudioSource? _systemSource;
    private bool _disposed;
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;
    private float[] _mix = [];
    // Each Open is asynchronous, the completion continuation runs on the UI thread, and a later call can finish first (toggle off while an older capture is still resolving its endpoint). Whichever source was created for an older call has to be disposed instead of stored, or it outlives the recording as a live capture.
    private int _micOpening;
    private int _systemOpening;
    // What the toggle asks for, kept apart from whether Windows allows capture.
    private bool _micWanted;
    private const string MicrophoneConsent = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";

    public RecordingAudio(bool mic, string? micId, bool system, string? speakerId)
    {
        Mics = List(DataFlow.Capture);
        Speakers = List(DataFlow.Render);
        Mic = Pick(Mics, micId);
        Speaker = Pick(Speakers, speakerId);
        // The permission is read once here; later refusals only move it to Blocked, never back to
        // Ok.
        MicState = Mics.Count == 0 ? MicState.NoDevice : MicBlocked() ? MicState.Blocked : MicState.Ok;
        _micWanted = mic;
        SystemOn = system;
        OpenMic();
        OpenSystem();
    }

    /// <summary>Raised when a source is toggled, chosen, blocked or fails.</summary>
    public event Action? Changed;

    /// <summary>The capture and render endpoints found at start, default first.</summary>
    public IReadOnlyList<AudioDevice> Mics { get; }
    public IReadOnlyList<AudioDevice> Speakers { get; }
    public AudioDevice? Mic { get; private set; }
    public AudioDevice? Speaker { get; private set; }
    /// <summary>Taken at start and downgraded to blocked when capture is refused.</summary>
    public MicState MicState { get; private set; }
    /// <summary>Whether the toggle is asking for the microphone, independent of whether Windows let it be captured.</summary>
    public bool MicWanted => _micWanted;
    public bool MicOn => _micWanted && MicState == MicState.Ok;
    public bool SystemOn { get; private set; }

    /// <summary>The microphone is mixed over the system sound; it only toggles while the microphone is usable.</summary>
    public void SetMic(bool on)
    {
        // While the microphone is blocked or missing, the toggle is ignored so the wanted flag
        // cannot drift from what is possible.
        if (MicState != MicState.Ok || on == _micWanted) return;
        _micWanted = on;
        OpenMic();
        Changed?.Invoke();
    }

    public void SetSystem(bool on)
    {
        if (on == SystemOn) return;
        SystemOn = on;
        OpenSystem();
        Changed?.Invoke();
    }

    public void ChooseMic(AudioDevice? device)
    {
        Mic = device;
        // Picking a device implies wanting it, so choosing also turns the microphone on.
        _micWanted = true;
        OpenMic();
        Changed?.Invoke();
    }

    public void ChooseSpeaker(AudioDevice device)
    {
        Speaker = device;
        SystemOn = true;
        OpenSystem();
        Changed?.Invoke();
    }

    public float TakeMicLevel() => _micSource?.TakePeak() ?? 0;
    public float TakeSystemLevel() => _systemSource?.TakePeak() ?? 0;

    /// <summary>Always fills the whole buffer, since a source that is off contributes silence rather than fewer samples.</summary>
    public void Read(Span<short> pcm)
    {
        // The scratch buffer is reused across reads and only reallocated when the requested length
        // changes.
        if (_mix.Length != pcm.Length) _mix = new float[pcm.Length];
        Array.Clear(_mix);
        _micSource?.MixInto(_mix);
        _systemSource?.MixInto(_mix);
        ToPcm16(_mix, pcm);
    }

    public void Clear()
    {
        _micSource?.Clear();
        _systemSource?.Clear();
    }

    public void Dispose()
    {
        _disposed = true;
        _micSource?.Dispose();
        _systemSource?.Dispose();
        _systemSource = _micSource = null;
    }

    /// <summary>Clamped so a loud mix saturates at full scale instead of wrapping into a negative spike.</summary>
    internal static void ToPcm16(ReadOnlySpan<float> mix, Span<short> pcm)
    {
        for (var i = 0; i < pcm.Length; i++)
            pcm[i] = (short)Math.Clamp(mix[i] * 32767, short.MinValue, short.MaxValue);
    }

    private void OpenMic()
    {
        // The old source is disposed before the new attempt begins, so two microphone captures
        // never overlap.
        _micSource?.Dispose();
        _micSource = null;
        // Bumping the counter makes every older pending open see itself as stale and dispose what
        // it gets.
        var attempt = _micOpening += 1;
        // Nothing opens without a device, and the attempt number still advances so earlier opens
        // are cancelled.
        if (MicOn && Mic is { } device)
            OpenAsync(() => AudioSource.OpenMicrophoneAsync(device.Id), () => attempt == _micOpening, s => _micSource = s, () => { MicState = MicState.Blocked; Changed?.Invoke(); });
    }

    private void OpenSystem()
    {
        _systemSource?.Dispose();
        _systemSource = null;
        var attempt = _systemOpening += 1;
        if (SystemOn)
        {
            // The ID is captured now, so a later speaker choice cannot change which device this
            // attempt opens.
            var speaker = Speaker?.Id;
            OpenAsync(() => AudioSource.OpenSystemAsync(speaker), () => attempt == _systemOpening, s => _systemSource = s, null);
        }
    }

    /// <summary>
    /// Callers do not await this; all errors are handled inside, and audio errors of other kinds
    /// are swallowed by the filter.
    /// </summary>
    private async Task OpenAsync(Func<Task<AudioSource>> open, Func<bool> current, Action<AudioSource> set, Action? blocked)
    {
        try
        {
            var started = await open();
            // A disposed owner or a newer attempt means this source is unwanted, so it is closed
            // instead of stored.
            if (_disposed || !current()) { started.Dispose(); return; }
            // Failures are posted to the UI thread, because the source may raise them from its
            // capture thread.
            started.Failed += () => _ui?.Post(_ => Changed?.Invoke(), null);
            set(started);
        }
        catch (Exception ex) when (AudioSource.IsAudioError(ex))
        {
            // Only an access refusal on the current microphone attempt marks it blocked; the
            // system source passes no callback and never does.
            if (ex is UnauthorizedAccessException && blocked is not null && !_disposed && current()) blocked();
        }
    }

    /// <summary>Lists endpoints without a recording, so Settings can offer devices before anything is captured.</summary>
    internal static IReadOnlyList<AudioDevice> Devices(bool microphones) => List(microphones ? DataFlow.Capture : DataFlow.Render);

    private static List<AudioDevice> List(DataFlow flow)
    {
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            // With no default endpoint every device is listed as not default, and the ordering
            // keeps the default first.
            var defaultId = enumerator.HasDefaultAudioEndpoint(flow, Role.Console) ? enumerator.GetDefaultAudioEndpoint(flow, Role.Console).ID : null;
            return enumerator.EnumerateAudioEndPoints(flow, DeviceState.Active).Select(d => new AudioDevice(d.ID, d.FriendlyName, d.ID == defaultId)).OrderByDescending(d => d.IsDefault).ToList();
        }
        catch (Exception ex) when (AudioSource.IsAudioError(ex)) { return []; }
    }

    /// <summary>A device that disappeared since the last run falls back to whatever is default now, then to the first one listed.</summary>
    internal static AudioDevice? Pick(IReadOnlyList<AudioDevice> devices, string? savedId) => devices.FirstOrDefault(d => d.Id == savedId) ?? devices.FirstOrDefault(d => d.IsDefault) ?? devices.FirstOrDefault();

    // The machine key carries policy, the user keys carry the user's own consent.
    private static bool MicBlocked() => Denied(Registry.LocalMachine, MicrophoneConsent) || Denied(Registry.CurrentUser, MicrophoneConsent) || Denied(Registry.CurrentUser, AudioSource.RequestAccessKey);

    /// <summary>Whether the consent value under that key denies access.</summary>
    internal static bool Denied(RegistryKey root, string path)
    {
        using var key = root.OpenSubKey(path);
        // A missing key or value reads as null and so counts as not denied; the comparison ignores
        // case.
        return string.Equals(key?.GetValue(AudioSource.ValueName) as string, AudioSource.Denied, StringComparison.OrdinalIgnoreCase);
    }
}
