using System.Net;
using System.Security.Cryptography;
using MeldeRio.Windows.Core.Companion;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Tests.Companion;

/// <summary>
/// What the companion needs from this machine, kept off DPAPI so it runs anywhere: in-memory pairing
/// and device-key stores, a clipboard that records, the loopback host, and a clock that can be moved on.
/// </summary>
internal sealed class CompanionHost : TimeProvider, ILanPairingStore, IDeviceKeyStore, IClipboardWriter,
    ILanAddressProvider, IDisposable
{
    private readonly byte[] _deviceKey = P256Keys.ExportPrivateKeyPkcs8(P256Keys.Generate());
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("companion-");

    public LanPairingState? Stored { get; private set; }
    public TaskCompletionSource<string> Clipboard { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public TimeSpan Shift { get; set; }

    public LanCompanion Create(TimeSpan? deadAfter = null) => new(
        new LanOptions("Desk", "desk.local", PreferredPort: 0, BindAddress: IPAddress.Loopback, DeadAfter: deadAfter),
        this, this, new FileDedupeStateStore(new LocalFiles(_dir.FullName), NullCompanionLog.Instance), this, this,
        new NullLanAdvertiser(), NullCompanionLog.Instance, this);

    public override DateTimeOffset GetUtcNow() => TimeProvider.System.GetUtcNow() + Shift;

    public LanPairingState? Load() => Stored;
    public void Save(LanPairingState state) => Stored = state;
    void ILanPairingStore.Delete() => Stored = null;

    public ECDiffieHellman GetOrCreate() => P256Keys.ImportPrivateKeyPkcs8(_deviceKey);
    void IDeviceKeyStore.Delete() { }

    public Task WriteTextAsync(string text, CancellationToken cancellationToken)
    {
        Clipboard.TrySetResult(text);
        return Task.CompletedTask;
    }

    public IReadOnlyList<string> GetHosts() => ["127.0.0.1"];

    public void Dispose() => _dir.Delete(recursive: true);
}
