/*
 * Receives hook messages; permission requests are awaited and can yield a null reply.
 */
namespace MeldeRio.Windows.Core.Island;

public interface IIslandEventSink
{
    void OnEvent(HookMessage message);
    Task<PermissionReply?> OnPermissionRequest(HookMessage message, CancellationToken cancellationToken);
}
