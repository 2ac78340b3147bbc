/*
 * Decides the fate of one received frame: it is discarded, acknowledged as a duplicate, failed, or
 * applied to the clipboard. Header and timing checks run before any decryption. The shared
 * DedupeState is read for the duplicate and supersede checks and is changed only after a
 * successful clipboard write, then persisted through the store. Each discard goes through Discard,
 * which logs an event code and builds an ack carrying the reason.
 */
using System.Security.Cryptography;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Handoff;

/// <summary>
/// Executes the guard order: envelope and pairing checks, expiry, duplicate and
/// supersede checks, AES-GCM decryption, strict schema, clipboard write, then dedupe update.
/// </summary>
public sealed class MessageProcessor(IClipboardWriter clipboard, DedupeState dedupe,
    IDedupeStateStore dedupeStore, TimeProvider time, ICompanionLog log)
{
    /// <summary>Processes one frame with the pairing snapshot selected before decryption.</summary>
    public async Task<HandoffResult> ProcessAsync(MessageFrame frame, PairingState pairing, CancellationToken cancellationToken)
    {
        var envelope = frame.Envelope;
        var messageId = envelope.MessageId;

        // The header must match the selected pairing before any cryptographic work is done. A
        // wrong version, pair or sender is discarded as Invalid.
        if (envelope.Version != 1
            || envelope.PairId != pairing.PairId
            || envelope.SenderDeviceId != pairing.SenderDeviceId)
        {
            return Discard(messageId, DiscardReason.Invalid, CompanionLogEvents.HandoffInvalid);
        }

        var lifetime = envelope.ExpiresAtMs - envelope.CreatedAtMs;
        // The lifetime the sender declares must be positive and no longer than EventTtl. For
        // example, created 1000 and expires 1000 gives 0 and is rejected.
        if (lifetime <= 0 || lifetime > (long)ProtocolConstants.EventTtl.TotalMilliseconds)
        {
            return Discard(messageId, DiscardReason.Invalid, CompanionLogEvents.HandoffInvalidLifetime);
        }

        // This check uses only the frame's server-side times, so a frame held too long before
        // delivery is expired whatever the local clock says.
        if (frame.ServerNowMs - frame.ReceivedAtMs > (long)ProtocolConstants.EventTtl.TotalMilliseconds)
        {
            return Discard(messageId, DiscardReason.Expired, CompanionLogEvents.HandoffExpiredReceipt);
        }

        var nowMs = time.GetUtcNow().ToUnixTimeMilliseconds();
        var skewMs = (long)ProtocolConstants.ClockSkewTolerance.TotalMilliseconds;
        // Expiry is lenient by the skew tolerance: a frame counts as expired only once local now
        // passes ExpiresAtMs plus the skew.
        if (envelope.ExpiresAtMs + skewMs < nowMs)
        {
            return Discard(messageId, DiscardReason.Expired, CompanionLogEvents.HandoffExpired);
        }

        if (envelope.CreatedAtMs > nowMs + skewMs)
        {
            return Discard(messageId, DiscardReason.Invalid, CompanionLogEvents.HandoffCreatedFutureUnsupported);
        }

        // A repeat is acknowledged as Applied without writing the clipboard again.
        if (dedupe.Contains(messageId))
        {
            log.Info(CompanionLogEvents.HandoffDuplicate);
            return new HandoffResult(
                HandoffOutcome.Duplicate,
                AckFrame.Applied(messageId));
        }

        // A message created before the last applied one would overwrite newer clipboard content,
        // so it is discarded. An equal timestamp still passes.
        if (envelope.CreatedAtMs < dedupe.LastAppliedCreatedAtMs)
        {
            return Discard(messageId, DiscardReason.Superseded, CompanionLogEvents.HandoffSuperseded);
        }

        // The buffer is declared outside the try so the finally block can zero it on success and
        // on every failure path.
        byte[]? plaintext = null;
        string text;
        try
        {
            // Cryptographic failures and plaintext-format failures log different event codes, but
            // both discard the frame as Invalid.
            plaintext = MessageCrypto.Decrypt(pairing.ContentKey, envelope);
            text = ClipboardPlaintext.Parse(plaintext);
        }
        catch (CryptographicException)
        {
            return Discard(messageId, DiscardReason.Invalid, CompanionLogEvents.HandoffCryptoFailed);
        }
        catch (ProtocolException)
        {
            return Discard(messageId, DiscardReason.Invalid, CompanionLogEvents.HandoffPlaintextInvalid);
        }
        finally
        {
            if (plaintext is not null)
            {
                CryptographicOperations.ZeroMemory(plaintext);
            }
        }

        try
        {
            await clipboard.WriteTextAsync(text, cancellationToken).ConfigureAwait(false);
        }
        catch (ClipboardWriteException ex)
        {
            // Clipboard failure is Failed; dedupe state is left untouched.
            log.Warn(CompanionLogEvents.HandoffClipboardFailed, ex);
            // No ack is returned. Because dedupe state is unchanged, a redelivered copy of this
            // message is processed again instead of being treated as a duplicate.
            return new HandoffResult(HandoffOutcome.Failed);
        }

        // Recording only after the write succeeds means a message becomes a duplicate only once it
        // is applied. This also moves the supersede watermark to this CreatedAtMs.
        dedupe.RecordApplied(messageId, envelope.CreatedAtMs, time.GetUtcNow());
        try
        {
            // Only IO and access errors are caught. The in-memory state is already updated, so
            // later frames in this process are still deduplicated even if saving fails.
            dedupeStore.Save(dedupe.ToSnapshot());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Persistence is best effort.
            log.Warn(CompanionLogEvents.HandoffDedupePersist, ex);
        }
        log.Info(CompanionLogEvents.HandoffApplied);
        return new HandoffResult(HandoffOutcome.Applied, AckFrame.Applied(messageId));
    }

    /// <summary>Records a best-effort diagnostic for a discarded frame and builds its ack.</summary>
    private HandoffResult Discard(string messageId, DiscardReason reason, string eventCode)
    {
        log.Info(eventCode);
        // The reason is stored both in the ack sent back and in the result.
        return new HandoffResult(HandoffOutcome.Discarded, AckFrame.Discarded(messageId, reason), reason);
    }
}
