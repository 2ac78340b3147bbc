namespace MeldeRio.Windows.App.Notes;

/// <summary>What a note editor needs from the window that hosts it when it copies to the clipboard.</summary>
internal interface INoteHost
{
    /// <summary>The next clipboard change is the editor's own write, so the clipboard monitor skips it.</summary>
    void BeforeClipboardWrite();

    /// <summary>The write is done; a successful copy counts as an activity.</summary>
    void ClipboardWriteCompleted(bool success);
}
