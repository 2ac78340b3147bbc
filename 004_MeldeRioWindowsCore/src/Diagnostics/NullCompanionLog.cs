namespace MeldeRio.Windows.Core.Diagnostics;

/// <summary>Discards every diagnostic.</summary>
public sealed class NullCompanionLog : ICompanionLog
{
    /// <summary>Shared singleton because the type carries no state.</summary>
    public static readonly NullCompanionLog Instance = new();

    /// <inheritdoc/>
    public void Info(string eventCode)
    {
    }

    /// <inheritdoc/>
    public void Warn(string eventCode, Exception? exception = null)
    {
    }

    /// <inheritdoc/>
    public void Error(string eventCode, Exception? exception = null)
    {
    }
}
