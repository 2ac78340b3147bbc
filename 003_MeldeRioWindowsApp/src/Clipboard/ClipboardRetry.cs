using System.Windows;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// Writes to the clipboard with retries: other applications hold the clipboard
/// open while they read it, so a single write can fail.
/// </summary>
internal static class ClipboardRetry
{
    private const int Attempts = 4;

    public static bool TrySet(object data)
    {
        // Backs off 60, 120, 180 then 240 ms, so a write that keeps failing costs about 600 ms
        // before giving up.
        for (int attempt = 0; attempt < Attempts; attempt++)
        {
            try
            {
                // copy: true keeps the data on the clipboard after this process exits.
                System.Windows.Clipboard.SetDataObject(data, copy: true);
                return true;
            }
            catch (Exception e) when (e is System.Runtime.InteropServices.ExternalException
                                      or InvalidOperationException)
            {
                Thread.Sleep(60 * (attempt + 1));
            }
        }
        return false;
    }
}
