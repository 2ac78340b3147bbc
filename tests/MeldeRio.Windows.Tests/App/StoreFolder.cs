using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.Tests.App;

/// <summary>A fresh folder for a store's files, deleted afterwards, and a log that drops everything.</summary>
public sealed class StoreFolder : IDisposable, ICompanionLog
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melderio-tests-" + Guid.NewGuid().ToString("N"));

    public StoreFolder() => Directory.CreateDirectory(Path);

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);

    public void Info(string eventCode) { }

    public void Warn(string eventCode, Exception? exception = null) { }

    public void Error(string eventCode, Exception? exception = null) { }
}
