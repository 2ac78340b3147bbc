namespace MeldeRio.Windows.App.Island;

/// <summary>What a toast pill is about; it picks the toast's icon.</summary>
internal enum ToastKind
{
    Copied,
    Bookmark,
    Screenshot,
    Recording,
    Sticker,
}
