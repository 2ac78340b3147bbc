namespace MeldeRio.Windows.Core.Protocol;

/// <summary>
/// Stable error codes sent in LAN <c>error</c> frames and used as <see cref="ProtocolException"/> messages.
/// </summary>
public static class ProtocolError
{
    public const string InvalidPairingPayload = "invalid_pairing_payload";
}
