/*
 * Declares the companion contract, an async-disposable object that holds a current snapshot and
 * raises events for snapshot changes, applied or failed handoffs, pairing failures, revocation and
 * phone readiness. It offers async calls to initialize, start or cancel pairing, unpair, send text
 * or a premium token, plus a synchronous forced reconnect.
 */
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.Core.Companion;

public enum PairingFailure
{
    VerificationFailed,
    Expired,
}

public interface ICompanion : IAsyncDisposable
{
    CompanionSnapshot Snapshot { get; }
    event Action<CompanionSnapshot>? SnapshotChanged;
    event Action<string>? HandoffApplied;
    event Action? HandoffFailed;
    event Action<PairingFailure>? PairingFailed;
    event Action? PairRevoked;
    Task InitializeAsync(CancellationToken cancellationToken);
    Task StartPairingAsync(CancellationToken cancellationToken);
    Task CancelPairingAsync(CancellationToken cancellationToken);
    Task UnpairAsync(CancellationToken cancellationToken);
    void ForceReconnect();
    /// <summary>
    /// Both sends report their result as a bool rather than throwing a specific outcome type.
    /// </summary>
    bool CanSendText { get; }
    Task<bool> SendTextAsync(string text, CancellationToken cancellationToken);
    event Action<string>? PhoneReady;
    Task<bool> SendPremiumAsync(string token, CancellationToken cancellationToken);
}
