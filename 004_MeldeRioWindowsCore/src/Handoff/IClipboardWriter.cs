namespace MeldeRio.Windows.Core.Handoff;

// The single app-owned entry the handoff flow uses to place a clip onto the clipboard.
public interface IClipboardWriter
{
    Task WriteTextAsync(string text, CancellationToken cancellationToken);
}
