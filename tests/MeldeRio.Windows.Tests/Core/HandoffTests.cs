using System.Security.Cryptography;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;
using MeldeRio.Windows.Core.Protocol;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Tests.Core;

/// <summary>
/// Drives MessageProcessor with real encrypted envelopes and a dedupe store that writes to a fresh
/// temp directory, so every test starts with nothing seen.
/// </summary>
public class HandoffTests
{
    readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
    readonly Clipboard _clipboard = new();
    readonly PairingState _pairing;
    readonly MessageProcessor _processor;
    readonly string _state = Directory.CreateTempSubdirectory("handoff").FullName;

    public HandoffTests()
    {
        _pairing = new PairingState("https://relay.invalid/", "pair-1", "cred", "phone-1", [], "Phone", _key, DateTimeOffset.UtcNow);
        _processor = new MessageProcessor(_clipboard, new DedupeState(),
            new FileDedupeStateStore(new LocalFiles(_state), NullCompanionLog.Instance), TimeProvider.System, NullCompanionLog.Instance);
    }

    /// <summary>
    /// The envelope expires 60 seconds after created, so a created time ten minutes back yields an
    /// expired message. The frame's own timestamps are always now, so only the envelope times
    /// decide the outcome.
    /// </summary>
    MessageFrame Frame(string id, string text, DateTimeOffset created)
    {
        var envelope = MessageCrypto.Encrypt(_key, "pair-1", id, "phone-1", created.ToUnixTimeMilliseconds(),
            created.AddSeconds(60).ToUnixTimeMilliseconds(), ClipboardPlaintext.Serialize(text));
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return new MessageFrame(now, now, envelope);
    }

    [Fact]
    public async Task MessageProcessor_AppliesThenRejectsDuplicateSupersededAndExpired()
    {
        var now = DateTimeOffset.UtcNow;

        // Order matters. m1 applies first. Repeating m1 is a duplicate, yet it still acks Applied.
        // m0 was created 5 s before m1 and is superseded by it. m2 expired long ago. Only the
        // first clip reaches the clipboard.
        var applied = await _processor.ProcessAsync(Frame("m1", "first clip", now), _pairing, default);
        var duplicate = await _processor.ProcessAsync(Frame("m1", "first clip", now), _pairing, default);
        var superseded = await _processor.ProcessAsync(Frame("m0", "older clip", now.AddSeconds(-5)), _pairing, default);
        var expired = await _processor.ProcessAsync(Frame("m2", "late clip", now.AddMinutes(-10)), _pairing, default);

        Assert.Equal((HandoffOutcome.Applied, AckStatus.Applied), (applied.Outcome, applied.Ack!.Status));
        Assert.Equal((HandoffOutcome.Duplicate, AckStatus.Applied), (duplicate.Outcome, duplicate.Ack!.Status));
        Assert.Equal((HandoffOutcome.Discarded, DiscardReason.Superseded), (superseded.Outcome, superseded.Reason));
        Assert.Equal((HandoffOutcome.Discarded, DiscardReason.Expired), (expired.Outcome, expired.Reason));
        Assert.Equal(["first clip"], _clipboard.Written);
        // The dedupe state is persisted to disk, not only kept in memory.
        Assert.True(File.Exists(Path.Combine(_state, LocalFiles.DedupeFileName)));
    }

    [Fact]
    public async Task WrongKeyOrPairing_IsDiscardedAsInvalid()
    {
        var frame = Frame("m1", "clip", DateTimeOffset.UtcNow);

        // The envelope was sealed with _key under "pair-1", so a different key or a different pair
        // id must both fail as Invalid.
        var wrongKey = await _processor.ProcessAsync(frame, _pairing with { ContentKey = RandomNumberGenerator.GetBytes(32) }, default);
        var otherPair = await _processor.ProcessAsync(frame, _pairing with { PairId = "pair-2" }, default);

        Assert.Equal(DiscardReason.Invalid, wrongKey.Reason);
        Assert.Equal(DiscardReason.Invalid, otherPair.Reason);
        Assert.Empty(_clipboard.Written);
    }

    [Fact]
    public async Task FailedClipboardWrite_SendsNoAckAndStaysRetryable()
    {
        _clipboard.Fail = true;
        var failed = await _processor.ProcessAsync(Frame("m1", "clip", DateTimeOffset.UtcNow), _pairing, default);
        _clipboard.Fail = false;
        var retried = await _processor.ProcessAsync(Frame("m1", "clip", DateTimeOffset.UtcNow), _pairing, default);

        Assert.Equal((HandoffOutcome.Failed, null), (failed.Outcome, failed.Ack));
        Assert.Equal(HandoffOutcome.Applied, retried.Outcome);
    }

    [Fact]
    public void PairingCrypto_BothSidesDeriveTheSameKey_AndCheckTheProof()
    {
        using var desk = P256Keys.Generate();
        using var phone = P256Keys.Generate();
        var pairingKey = PairingCrypto.GeneratePairingKey();
        var deskPublic = P256Keys.ExportPublicKeyX963(desk);
        var phonePublic = P256Keys.ExportPublicKeyX963(phone);

        var onDesk = PairingCrypto.DeriveContentKey(desk, phonePublic, "pair-1", pairingKey);
        var onPhone = PairingCrypto.DeriveContentKey(phone, deskPublic, "pair-1", pairingKey);
        var otherPair = PairingCrypto.DeriveContentKey(phone, deskPublic, "pair-2", pairingKey);

        Assert.Equal(onDesk, onPhone);
        Assert.NotEqual(onDesk, otherPair);
        var transcript = PairingCrypto.BuildProofTranscript("pair-1", "phone-1", deskPublic, phonePublic);
        var proof = PairingCrypto.ComputeKeyProof(pairingKey, transcript);
        Assert.True(PairingCrypto.VerifyKeyProof(pairingKey, transcript, proof));
        Assert.False(PairingCrypto.VerifyKeyProof(PairingCrypto.GeneratePairingKey(), transcript, proof));
    }

    /// <summary>
    /// Records written text. Set Fail to make the next write throw the way a busy clipboard does.
    /// </summary>
    sealed class Clipboard : IClipboardWriter
    {
        public List<string> Written { get; } = [];
        public bool Fail { get; set; }

        public Task WriteTextAsync(string text, CancellationToken cancellationToken)
        {
            if (Fail) throw new ClipboardWriteException("busy");
            Written.Add(text);
            return Task.CompletedTask;
        }
    }
}
