using System.Net;
using MeldeRio.Windows.Core.Companion;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Tests.Companion;

/// <summary>
/// What the companion needs from this machine: the App's own pairing and device-key stores in a fresh
/// folder, a clipboard that records, the loopback host, and a clock that can be moved on.
/// </summary>
internal sealed class CompanionHost : TimeProvider, IClipboardWriter, ILanAddressProvider, IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("companion-");

    public TaskCompletionSource<string> Clipboard { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public TimeSpan Shift { get; set; }
    public IReadOnlyList<string> Hosts { get; set; } = ["127.0.0.1"];

    /// <summary>The pairing as the store holds it on disk.</summary>
    public LanPairingState? Stored => Pairings.Load();

    private LocalFiles Files => new(_dir.FullName);
    private DpapiLanPairingStore Pairings => new(Files, NullCompanionLog.Instance);

    public LanCompanion Create(TimeSpan? deadAfter = null) => new(
        new LanOptions("Desk", "desk.local", PreferredPort: 0, BindAddress: IPAddress.Loopback, DeadAfter: deadAfter),
        new DpapiDeviceKeyStore(Files, NullCompanionLog.Instance), Pairings,
        new FileDedupeStateStore(Files, NullCompanionLog.Instance, LocalFiles.LanDedupeFileName), this, this,
        new NullLanAdvertiser(), NullCompanionLog.Instance, this);

    /// <summary>Flips one bit of a stored file, as a damaged or tampered file would have it.</summary>
    public void Damage(string fileName)
    {
        var path = Files.PathFor(fileName);
        var bytes = File.ReadAllBytes(path);
        bytes[^1] ^= 1;
        File.WriteAllBytes(path, bytes);
    }

    public override DateTimeOffset GetUtcNow() => TimeProvider.System.GetUtcNow() + Shift;

    public Task WriteTextAsync(string text, CancellationToken cancellationToken)
    {
        Clipboard.TrySetResult(text);
        return Task.CompletedTask;
    }

    public IReadOnlyList<string> GetHosts() => Hosts;

    public void Dispose() => _dir.Delete(recursive: true);
}
