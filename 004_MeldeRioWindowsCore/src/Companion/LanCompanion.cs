using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Protocol;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Core.Companion;

/// <summary>
/// The phone companion over the local network: this machine listens, the phone pairs by scanning
/// the LAN pairing code and later reconnects through hello, challenge and auth.
/// One phone is linked at a time; a newer link replaces it.
/// </summary>
public sealed class LanCompanion : ICompanion
{
    /// <summary>Reasons sent in pair_rejected.</summary>
    private const string RejectedExpired = "expired";
    /// <summary>
    /// These reason strings are sent to the phone as they stand.
    /// </summary>
    private const string RejectedVerification = "verification_failed";

    private readonly LanOptions _options;
    private readonly IDeviceKeyStore _deviceKeys;
    private readonly ILanPairingStore _pairings;
    private readonly IDedupeStateStore _dedupeStore;
    private readonly ILanAddressProvider _addresses;
    private readonly ILanAdvertiser _advertiser;
    private readonly ICompanionLog _log;
    private readonly TimeProvider _time;
    private readonly DedupeState _dedupe;
    private readonly MessageProcessor _processor;
    private readonly object _gate = new();

    private LanWebSocketServer? _server;
    private LanQrPayload? _pending;
    /// <summary>
    /// Wrong claim secrets seen for the current pending code. Reset whenever a new code is shown.
    /// </summary>
    private int _wrongClaims;
    private LanPairingState? _pairing;
    private ILanSocket? _phone;
    private CancellationTokenSource? _phoneStop;
    /// <summary>
    /// Connections still in the claim or handshake phase. Updated with Interlocked because
    /// connections run concurrently.
    /// </summary>
    private int _handshakes;
    private CompanionSnapshot _snapshot =
        new(CompanionMode.Unpaired, ConnectionStatus.Disconnected, null, null, null, false);

    public LanCompanion(LanOptions options, IDeviceKeyStore deviceKeys, ILanPairingStore pairings,
        IDedupeStateStore dedupeStore, IClipboardWriter clipboard, ILanAddressProvider addresses,
        ILanAdvertiser advertiser, ICompanionLog log, TimeProvider? time = null)
    {
        _options = options;
        _deviceKeys = deviceKeys;
        _pairings = pairings;
        _dedupeStore = dedupeStore;
        _addresses = addresses;
        _advertiser = advertiser;
        _log = log;
        _time = time ?? TimeProvider.System;
        _dedupe = DedupeState.FromSnapshot(dedupeStore.Load(), _time.GetUtcNow());
        _processor = new MessageProcessor(clipboard, _dedupe, dedupeStore, _time, log);
    }

    public CompanionSnapshot Snapshot { get { lock (_gate) return _snapshot; } }
    public event Action<CompanionSnapshot>? SnapshotChanged;
    public event Action<string>? HandoffApplied;
    public event Action? HandoffFailed;
    public event Action<PairingFailure>? PairingFailed;
    public event Action? PairRevoked;
    public event Action<string>? PhoneReady;

    public bool CanSendText { get { lock (_gate) return _phone is not null; } }

    /// <summary>Loads the stored pairing and, when there is one, listens for its phone.</summary>
    public async Task InitializeAsync(CancellationToken cancellationToken)
    {
        LanPairingState? pairing = _pairings.Load();
        if (pairing is null)
        {
            return;
        }

        lock (_gate)
        {
            _pairing = pairing;
            // The snapshot changes under the lock, but Changed runs outside it, so handlers never
            // run while _gate is held. The rest of the class follows the same order.
            _snapshot = _snapshot with { Mode = CompanionMode.Paired, PairedDeviceName = pairing.SenderDisplayName };
        }
        Changed();
        Listen();
        await AdvertiseAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Shows a fresh pairing code; a stored pairing stays usable until a phone completes the new one.
    /// </summary>
    public async Task StartPairingAsync(CancellationToken cancellationToken)
    {
        // At most MaxHosts addresses go into the code.
        List<string> hosts = _addresses.GetHosts().Take(LanProtocol.MaxHosts).ToList();
        if (hosts.Count == 0)
        {
            // A code without a host is refused by the phone.
            throw new LanUnavailableException(LanErrorMessages.LanNoAddress);
        }

        byte[] receiverPublicKey;
        // Only the public key leaves this block; the key object is disposed after export.
        using (ECDiffieHellman key = _deviceKeys.GetOrCreate())
        {
            receiverPublicKey = P256Keys.ExportPublicKeyX963(key);
        }

        // The listener must run before the code is built, because the code carries its port.
        int port = Listen();
        LanQrPayload code = new(NewId(), NewId(), hosts,
            _options.HostName, port, NewId(), PairingCrypto.GeneratePairingKey(), receiverPublicKey,
            _options.DeviceDisplayName, _time.GetUtcNow() + LanProtocol.PairingLifetime);
        lock (_gate)
        {
            _pending = code;
            _wrongClaims = 0;
            _snapshot = _snapshot with { Mode = CompanionMode.Pairing, PendingQr = code, LastPairingFailure = null };
        }
        Changed();
        await AdvertiseAsync(cancellationToken).ConfigureAwait(false);
        // Not awaited. If the code was cancelled, claimed or replaced before it expires,
        // EndPairing finds it no longer pending and does nothing.
        _ = ExpireAsync(code);
    }

    public async Task CancelPairingAsync(CancellationToken cancellationToken)
    {
        LanQrPayload? code;
        lock (_gate) code = _pending;
        if (code is not null)
        {
            await RetireAsync(code, null, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Tells a linked phone it was removed, then forgets the pairing.</summary>
    public async Task UnpairAsync(CancellationToken cancellationToken)
    {
        ILanSocket? phone;
        LanPairingState? pairing;
        lock (_gate)
        {
            phone = _phone;
            pairing = _pairing;
        }
        if (phone is not null)
        {
            // Sent before forgetting, while the session is still open, because ForgetAsync cancels
            // it. A failed send is ignored and the pairing is forgotten anyway.
            await TrySendAsync(phone, LanFrameWriter.Unpaired(), cancellationToken).ConfigureAwait(false);
        }
        if (pairing is not null)
        {
            // revoked is false because the unpair started here, so PairRevoked is not raised.
            await ForgetAsync(pairing, revoked: false).ConfigureAwait(false);
        }
    }

    /// <summary>Drops the current link; the phone comes back through the handshake.</summary>
    public void ForceReconnect()
    {
        lock (_gate)
        {
            if (_phoneStop is null)
            {
                return;
            }
            // Cancelling ends RunAsync, whose finally clears _phone. It leaves Reconnecting in
            // place because it only overwrites Connected.
            _phoneStop.Cancel();
            _snapshot = _snapshot with { Connection = ConnectionStatus.Reconnecting };
        }
        Changed();
    }

    public async Task<bool> SendTextAsync(string text, CancellationToken cancellationToken)
    {
        ILanSocket? phone;
        LanPairingState? pairing;
        lock (_gate)
        {
            phone = _phone;
            pairing = _pairing;
        }
        if (phone is null || pairing is null)
        {
            return false;
        }

        byte[] plaintext;
        try
        {
            plaintext = ClipboardPlaintext.Serialize(text);
        }
        catch (ProtocolException)
        {
            return false;
        }

        // This machine is the sender of its own messages, so the envelope carries its device id.
        long now = _time.GetUtcNow().ToUnixTimeMilliseconds();
        ClipboardEnvelope envelope;
        try
        {
            // The message expires EventTtl after now.
            envelope = MessageCrypto.Encrypt(pairing.ContentKey, pairing.PairId, NewId(), pairing.ReceiverDeviceId,
                now, now + (long)ProtocolConstants.EventTtl.TotalMilliseconds, plaintext);
        }
        finally
        {
            // The plaintext is zeroed whether encryption succeeds or throws.
            CryptographicOperations.ZeroMemory(plaintext);
        }
        return await TrySendAsync(phone, LanFrameWriter.Message(envelope), cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> SendPremiumAsync(string token, CancellationToken cancellationToken)
    {
        ILanSocket? phone;
        lock (_gate) phone = _phone;
        return phone is not null
            && await TrySendAsync(phone, LanFrameWriter.Premium(token), cancellationToken).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        lock (_gate)
        {
            _pending = null;
            // Clearing _pending makes a later ExpireAsync find nothing to retire.
            _phoneStop?.Cancel();
        }
        if (_server is not null)
        {
            await _server.DisposeAsync().ConfigureAwait(false);
        }
        // Runs after the server is gone so nothing advertises a closed port.
        await _advertiser.StopAsync().ConfigureAwait(false);
    }

    /// <summary>Starts the listener on first use and returns its port.</summary>
    private int Listen()
    {
        // PreferredPort is only a preference. Callers use the port the server reports.
        _server ??= LanWebSocketServer.Start(_options.BindAddress ?? IPAddress.Any, _options.PreferredPort,
            OnConnectionAsync, _log);
        return _server.Port;
    }

    /// <summary>Advertises the pending code, else the stored pairing, else nothing.</summary>
    private async Task AdvertiseAsync(CancellationToken cancellationToken)
    {
        string? pairId;
        // A pending code takes precedence over the stored pairing.
        lock (_gate) pairId = _pending?.PairId ?? _pairing?.PairId;
        // It always stops first, so an advertisement for an earlier pair id never lingers.
        await _advertiser.StopAsync().ConfigureAwait(false);
        if (pairId is not null && _server is not null)
        {
            await _advertiser.StartAsync(LanCrypto.BonjourInstanceName(pairId), _server.Port, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private async Task ExpireAsync(LanQrPayload code)
    {
        // The delay runs on the injected TimeProvider, so a test clock can drive expiry.
        await Task.Delay(code.ExpiresAt - _time.GetUtcNow(), _time).ConfigureAwait(false);
        await RetireAsync(code, PairingFailure.Expired, CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>Retires the code if it is still pending; false when it was already retired or claimed.</summary>
    private bool EndPairing(LanQrPayload code, PairingFailure? failure)
    {
        lock (_gate)
        {
            // A code that was replaced, claimed or already retired is left alone.
            if (_pending != code)
            {
                return false;
            }
            _pending = null;
            _snapshot = _snapshot with
            {
                Mode = _pairing is null ? CompanionMode.Unpaired : CompanionMode.Paired,
                PendingQr = null,
                LastPairingFailure = failure ?? _snapshot.LastPairingFailure,
            };
        }
        Changed();
        if (failure is { } reason)
        {
            PairingFailed?.Invoke(reason);
        }
        return true;
    }

    private async Task ForgetAsync(LanPairingState pairing, bool revoked)
    {
        lock (_gate)
        {
            // A pairing already replaced by a newer claim is not forgotten a second time.
            if (_pairing != pairing)
            {
                return;
            }
            _pairing = null;
            _phoneStop?.Cancel();
            _snapshot = _snapshot with
            {
                Mode = _pending is null ? CompanionMode.Unpaired : CompanionMode.Pairing,
                Connection = revoked ? ConnectionStatus.Revoked : ConnectionStatus.Disconnected,
                PairedDeviceName = null,
            };
        }
        // Store and dedupe cleanup happen outside the lock.
        _pairings.Delete();
        ForgetApplied();
        Changed();
        if (revoked)
        {
            PairRevoked?.Invoke();
        }
        await AdvertiseAsync(CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>Message ids applied under a pairing mean nothing to the next one.</summary>
    private void ForgetApplied()
    {
        _dedupe.Reset();
        _dedupeStore.Delete();
    }

    /// <summary>
    /// One phone connection: a pairing claim and/or the handshake, bounded in time and in how many
    /// may run at once, then the linked session.
    /// </summary>
    private async Task OnConnectionAsync(ILanSocket socket, CancellationToken stop)
    {
        LanPairingState? pairing;
        try
        {
            // The counter is incremented before the check and decremented in finally even when
            // over the limit, so it stays balanced. A refused connection is simply returned from,
            // which closes it.
            if (Interlocked.Increment(ref _handshakes) > LanProtocol.MaxPendingConnections)
            {
                return;
            }
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(stop);
            // One timeout covers the claim and the handshake together. The session that follows is
            // not bound by it.
            timeout.CancelAfter(LanProtocol.HandshakeTimeout);
            pairing = await HandshakeAsync(socket, timeout.Token).ConfigureAwait(false);
        }
        finally
        {
            Interlocked.Decrement(ref _handshakes);
        }
        if (pairing is not null)
        {
            await RunAsync(socket, pairing, stop).ConfigureAwait(false);
        }
    }

    /// <summary>Returns the pairing the phone proved it holds, or null to close the connection.</summary>
    private async Task<LanPairingState?> HandshakeAsync(ILanSocket socket, CancellationToken cancellationToken)
    {
        while (true)
        {
            switch (await ReceiveAsync(socket, cancellationToken).ConfigureAwait(false))
            {
                case PairClaimFrame claim:
                    // A phone that has just paired may go on to the handshake on the same connection.
                    if (!await ClaimAsync(socket, claim, cancellationToken).ConfigureAwait(false))
                    {
                        return null;
                    }
                    // Reads the next frame: a hello, or another claim.
                    break;
                case HelloFrame hello:
                    return await AuthenticateAsync(socket, hello, cancellationToken).ConfigureAwait(false);
                default:
                    return null;
            }
        }
    }

    private async Task<bool> ClaimAsync(ILanSocket socket, PairClaimFrame claim, CancellationToken cancellationToken)
    {
        LanQrPayload? code;
        lock (_gate) code = _pending;
        if (code is null)
        {
            return await RejectAsync(socket, RejectedExpired, cancellationToken).ConfigureAwait(false);
        }
        if (claim.PairId != code.PairId)
        {
            return await RejectAsync(socket, RejectedVerification, cancellationToken).ConfigureAwait(false);
        }
        // The secrets are compared as UTF-8 bytes.
        if (!LanCrypto.Equal(Encoding.UTF8.GetBytes(code.ClaimSecret), Encoding.UTF8.GetBytes(claim.ClaimSecret)))
        {
            bool retire;
            // Counted per code under the lock. On reaching MaxWrongClaimSecrets the code is
            // retired, and any later claim gets "expired" because nothing is pending.
            lock (_gate) retire = ++_wrongClaims >= LanProtocol.MaxWrongClaimSecrets;
            if (retire)
            {
                await RetireAsync(code, PairingFailure.VerificationFailed, cancellationToken).ConfigureAwait(false);
            }
            return await RejectAsync(socket, RejectedVerification, cancellationToken).ConfigureAwait(false);
        }
        // The expiry timer may not have fired yet. This catches a claim that arrives after
        // ExpiresAt.
        if (_time.GetUtcNow() > code.ExpiresAt)
        {
            await RetireAsync(code, PairingFailure.Expired, cancellationToken).ConfigureAwait(false);
            return await RejectAsync(socket, RejectedExpired, cancellationToken).ConfigureAwait(false);
        }
        byte[] transcript = PairingCrypto.BuildProofTranscript(code.PairId, claim.SenderDeviceId,
            code.ReceiverPublicKey, claim.SenderPublicKey);
        // Unlike a wrong secret, a wrong key proof retires the code at once.
        if (!PairingCrypto.VerifyKeyProof(code.PairingKey, transcript, claim.SenderKeyProof))
        {
            await RetireAsync(code, PairingFailure.VerificationFailed, cancellationToken).ConfigureAwait(false);
            return await RejectAsync(socket, RejectedVerification, cancellationToken).ConfigureAwait(false);
        }

        byte[] contentKey;
        using (ECDiffieHellman key = _deviceKeys.GetOrCreate())
        {
            contentKey = PairingCrypto.DeriveContentKey(key, claim.SenderPublicKey, code.PairId, code.PairingKey);
        }
        LanPairingState pairing = new(code.PairId, claim.SenderDeviceId, code.ReceiverDeviceId,
            claim.SenderDisplayName, contentKey, _time.GetUtcNow());
        // Checked again under the lock because _pending was read before the awaits and the key
        // derivation.
        lock (_gate)
        {
            // Cancelled, expired or claimed by another connection meanwhile.
            if (_pending != code)
            {
                code = null;
            }
            else
            {
                _pending = null;
                _pairing = pairing;
                // The session of the previously linked phone is ended; the new pairing replaces
                // it.
                _phoneStop?.Cancel();
                _snapshot = _snapshot with
                {
                    Mode = CompanionMode.Paired,
                    PendingQr = null,
                    PairedDeviceName = pairing.SenderDisplayName,
                    LastPairingFailure = null,
                };
            }
        }
        if (code is null)
        {
            return await RejectAsync(socket, RejectedExpired, cancellationToken).ConfigureAwait(false);
        }

        _pairings.Save(pairing);
        // Message ids applied under the old pairing are dropped before the new one is used.
        ForgetApplied();
        Changed();
        byte[] authKey = LanCrypto.DeriveAuthKey(contentKey);
        // The MAC is keyed from the derived content key, so the phone can check that both sides
        // derived the same key.
        await socket.SendAsync(LanFrameWriter.PairAccepted(_options.DeviceDisplayName,
            LanCrypto.AcceptedMac(authKey, pairing.PairId, pairing.SenderDeviceId)), cancellationToken).ConfigureAwait(false);
        return true;
    }

    private static async Task<bool> RejectAsync(ILanSocket socket, string reason, CancellationToken cancellationToken)
    {
        await socket.SendAsync(LanFrameWriter.PairRejected(reason), cancellationToken).ConfigureAwait(false);
        return false;
    }

    private async Task RetireAsync(LanQrPayload code, PairingFailure? failure, CancellationToken cancellationToken)
    {
        if (EndPairing(code, failure))
        {
            await AdvertiseAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task<LanPairingState?> AuthenticateAsync(ILanSocket socket, HelloFrame hello,
        CancellationToken cancellationToken)
    {
        LanPairingState? pairing;
        lock (_gate) pairing = _pairing;
        // The hello must match both the pair id and the sender device id of the stored pairing.
        if (pairing is null || hello.PairId != pairing.PairId || hello.SenderDeviceId != pairing.SenderDeviceId)
        {
            return null;
        }

        byte[] authKey = LanCrypto.DeriveAuthKey(pairing.ContentKey);
        byte[] serverNonce = LanCrypto.RandomNonce();
        await socket.SendAsync(LanFrameWriter.Challenge(serverNonce,
            LanCrypto.ServerMac(authKey, pairing.PairId, hello.ClientNonce, serverNonce)), cancellationToken).ConfigureAwait(false);
        // Any frame other than auth, or a wrong client MAC, closes the connection.
        if (await ReceiveAsync(socket, cancellationToken).ConfigureAwait(false) is not AuthFrame auth
            || !LanCrypto.Equal(LanCrypto.ClientMac(authKey, pairing.PairId, hello.ClientNonce, serverNonce), auth.ClientMac))
        {
            return null;
        }
        await socket.SendAsync(LanFrameWriter.Ready(), cancellationToken).ConfigureAwait(false);
        return pairing;
    }

    /// <summary>The linked phone's frames until it leaves, goes silent, or is replaced.</summary>
    private async Task RunAsync(ILanSocket socket, LanPairingState pairing, CancellationToken stop)
    {
        using CancellationTokenSource session = CancellationTokenSource.CreateLinkedTokenSource(stop);
        lock (_gate)
        {
            // Unpaired or paired anew during the handshake.
            if (_pairing != pairing)
            {
                return;
            }
            // A newer session for the same pairing replaces the current one.
            _phoneStop?.Cancel();
            _phone = socket;
            _phoneStop = session;
            _snapshot = _snapshot with { Connection = ConnectionStatus.Connected };
        }
        Changed();
        PhoneReady?.Invoke(pairing.SenderDisplayName);

        TimeSpan deadAfter = _options.DeadAfter ?? LanProtocol.DeadAfter;
        try
        {
            while (true)
            {
                using CancellationTokenSource silence = CancellationTokenSource.CreateLinkedTokenSource(session.Token);
                // The silence limit is re-armed for every frame, so any frame, a ping included,
                // keeps the link alive.
                silence.CancelAfter(deadAfter);
                switch (await ReceiveAsync(socket, silence.Token).ConfigureAwait(false))
                {
                    case MessageFrameFromPhone message:
                        await ApplyAsync(socket, message.Envelope, pairing, session.Token).ConfigureAwait(false);
                        break;
                    case PingFrame:
                        await socket.SendAsync(LanFrameWriter.Pong(), session.Token).ConfigureAwait(false);
                        break;
                    case UnpairedFrame:
                        await ForgetAsync(pairing, revoked: true).ConfigureAwait(false);
                        return;
                    // Null means the socket returned no frame. Frame types not listed are ignored
                    // and the loop goes on.
                    case null:
                    case ByeFrame:
                        return;
                }
            }
        }
        finally
        {
            lock (_gate)
            {
                // Only the current phone's session is cleared. A session that replaced this one is
                // left untouched.
                if (_phone == socket)
                {
                    _phone = null;
                    _phoneStop = null;
                    // Reconnecting or Revoked set elsewhere stays as it is.
                    if (_snapshot.Connection == ConnectionStatus.Connected)
                    {
                        _snapshot = _snapshot with { Connection = ConnectionStatus.Disconnected };
                    }
                }
            }
            Changed();
        }
    }

    /// <summary>
    /// A clipboard message from the phone, timed by this machine's clock (there is no relay). The
    /// processor's ack goes back to the phone; a failed write has none, so the phone retries.
    /// </summary>
    private async Task ApplyAsync(ILanSocket socket, ClipboardEnvelope envelope, LanPairingState pairing,
        CancellationToken cancellationToken)
    {
        long now = _time.GetUtcNow().ToUnixTimeMilliseconds();
        // Fields with no LAN counterpart are left empty.
        PairingState state = new(string.Empty, pairing.PairId, string.Empty, pairing.SenderDeviceId, [],
            pairing.SenderDisplayName, pairing.ContentKey, pairing.PairedAt);
        HandoffResult result = await _processor.ProcessAsync(new MessageFrame(now, now, envelope), state, cancellationToken)
            .ConfigureAwait(false);
        if (result.Ack is { } ack)
        {
            await socket.SendAsync(ack.ToJson(), cancellationToken).ConfigureAwait(false);
        }
        // Any other outcome changes no snapshot and raises no event.
        if (result.Outcome is not (HandoffOutcome.Applied or HandoffOutcome.Failed))
        {
            return;
        }

        bool failed = result.Outcome == HandoffOutcome.Failed;
        lock (_gate) _snapshot = _snapshot with { LastHandoffFailed = failed };
        Changed();
        if (failed)
        {
            HandoffFailed?.Invoke();
        }
        else
        {
            HandoffApplied?.Invoke(pairing.SenderDisplayName);
        }
    }

    private static async Task<LanClientFrame?> ReceiveAsync(ILanSocket socket, CancellationToken cancellationToken)
    {
        string? json = await socket.ReceiveAsync(cancellationToken).ConfigureAwait(false);
        return json is null ? null : LanFrameParser.Parse(json);
    }

    private static async Task<bool> TrySendAsync(ILanSocket socket, string frame, CancellationToken cancellationToken)
    {
        try
        {
            await socket.SendAsync(frame, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is WebSocketException or IOException or ObjectDisposedException)
        {
            return false;
        }
    }

    private void Changed() => SnapshotChanged?.Invoke(Snapshot);

    /// <summary>128 random bits as an identifier (base64url is within the identifier alphabet).</summary>
    private static string NewId() => Base64Url.Encode(RandomNumberGenerator.GetBytes(16));
}
