namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// Domain labels that open the LAN authenticator MACs of <see cref="LanCrypto"/>.
/// </summary>
internal static class LanMacLabels
{
    public const string LanAccepted = "AcceptedMac";
    public const string LanServerHello = "ServerHello";
    public const string LanClientReady = "ClientReady";
}
