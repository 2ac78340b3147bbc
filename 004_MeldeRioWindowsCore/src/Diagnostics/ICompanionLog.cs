/*
 * Logs event codes at three levels; only warnings and errors accept an optional exception.
 */
namespace MeldeRio.Windows.Core.Diagnostics;

public interface ICompanionLog
{
    void Info(string eventCode);
    void Warn(string eventCode, Exception? exception = null);
    void Error(string eventCode, Exception? exception = null);
}
