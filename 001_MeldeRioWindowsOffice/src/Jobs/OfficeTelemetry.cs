namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// Turns failures and engine kills into short event strings for whoever listens; nothing is sent
/// from here.
/// </summary>
public static class OfficeTelemetry
{
    public static event Action<string>? Emitted;

    public static void Failure(string tool, OfficeErrorKind kind) => Emit($"office.failure.{tool}.{kind}");

    /// <summary>An engine process that had to be killed.</summary>
    public static void Kill(string engine) => Emit($"office.kill.{engine}");

    private static void Emit(string name) => Emitted?.Invoke(name);
}
