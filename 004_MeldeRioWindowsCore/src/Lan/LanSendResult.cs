/*
 * Outcome of a LAN send, which keeps a decline separate from a failure.
 */
namespace MeldeRio.Windows.Core.Lan;

public enum LanSendResult
{
    Delivered,
    Declined,
    Failed,
}
