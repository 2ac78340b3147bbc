namespace MeldeRio.Windows.Core.Handoff;

/// <summary>
/// One immutable pairing snapshot.
/// </summary>
public sealed record PairingState(
    string RelayOrigin,
    string PairId,
    string ReceiverCredential,
    string SenderDeviceId,
    byte[] SenderPublicKey,
    string SenderDisplayName,
    byte[] ContentKey,
    DateTimeOffset PairedAt);
