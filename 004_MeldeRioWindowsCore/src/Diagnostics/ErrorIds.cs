namespace MeldeRio.Windows.Core.Diagnostics;

/// <summary>
/// Event codes of the LAN pairing store and the LAN WebSocket transport.
/// </summary>
internal static class ErrorIds
{
    public const string LanPairingLoadFailed = "lan.pairing_load_failed";
    public const string LanPortInUse = "lan.port_in_use";
    public const string LanSocket = "lan.socket";
    public const string HostConnectionFailed = "lan.host_connection_failed";
}
