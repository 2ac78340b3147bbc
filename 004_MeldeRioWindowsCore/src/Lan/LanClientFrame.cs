/*
 * Defines the frames a phone can send over the LAN link. Each is an immutable record derived from
 * one abstract base, so receivers can pattern-match on the concrete type that LanFrameParser
 * returns.
 */
namespace MeldeRio.Windows.Core.Lan;

public abstract record LanClientFrame;

public sealed record PairClaimFrame(
    string PairId,
    string ClaimSecret,
    string SenderDeviceId,
    byte[] SenderPublicKey,
    byte[] SenderKeyProof,
    string SenderDisplayName
) : LanClientFrame;

public sealed record HelloFrame(
    string PairId,
    string SenderDeviceId,
    byte[] ClientNonce
) : LanClientFrame;

public sealed record AuthFrame(byte[] ClientMac) : LanClientFrame;

public sealed record MessageFrameFromPhone(MeldeRio.Windows.Core.Protocol.ClipboardEnvelope Envelope)
    : LanClientFrame;

public sealed record AckFromPhone(string MessageId, bool Applied, string? Reason)
    : LanClientFrame;

public sealed record PingFrame : LanClientFrame;

public sealed record ByeFrame : LanClientFrame;

public sealed record UnpairedFrame : LanClientFrame;

/// <summary>
/// Carries the raw type string, or null when the frame had none, so unrecognised frames reach the
/// caller instead of failing the parse.
/// </summary>
public sealed record UnknownLanFrame(string? Type) : LanClientFrame;
