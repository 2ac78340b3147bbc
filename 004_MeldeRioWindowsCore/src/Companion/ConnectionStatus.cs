/*
 * Names the link states a companion can report, including a revoked state beside reconnecting.
 */
namespace MeldeRio.Windows.Core.Companion;

public enum ConnectionStatus
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    Revoked,
}
