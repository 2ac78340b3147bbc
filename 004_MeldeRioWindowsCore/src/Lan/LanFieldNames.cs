namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// JSON field names of the LAN frames and the LAN QR payload (camelCase, as <see cref="LanFrameParser"/>
/// reads the phone's frames; the version field is "v" as in the relay QR payload).
/// </summary>
internal static class LanFieldNames
{
    public const string Type = "type";
    public const string Version = "v";
    public const string Mode = "mode";
    public const string PairId = "pairId";
    public const string ReceiverDeviceId = "receiverDeviceId";
    public const string Hosts = "hosts";
    public const string HostName = "hostName";
    public const string Port = "port";
    public const string ClaimSecret = "claimSecret";
    public const string PairingKey = "pairingKey";
    public const string ReceiverPublicKey = "receiverPublicKey";
    public const string DisplayName = "displayName";
    public const string ExpiresAt = "expiresAt";
    public const string ReceiverDisplayName = "receiverDisplayName";
    public const string AcceptedMac = "acceptedMac";
    public const string Reason = "reason";
    public const string ServerNonce = "serverNonce";
    public const string ServerMac = "serverMac";
    public const string ErrorCode = "code";
    public const string Token = "token";
    public const string Envelope = "envelope";
}
