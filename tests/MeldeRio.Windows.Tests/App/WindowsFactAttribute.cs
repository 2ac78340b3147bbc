namespace MeldeRio.Windows.Tests.App;

/// <summary>A test that needs DPAPI, which only Windows has; it is skipped elsewhere.</summary>
public sealed class WindowsFactAttribute : FactAttribute
{
    public WindowsFactAttribute()
    {
        if (!OperatingSystem.IsWindows())
        {
            Skip = "DPAPI (the stores' encryption) exists on Windows only.";
        }
    }
}
