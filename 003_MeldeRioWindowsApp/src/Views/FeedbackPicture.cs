using System.Windows.Media;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// A picture attached to a feedback message: its file name, a small preview, and the address it
/// got once uploaded. Failed marks an upload that did not go through.
/// </summary>
internal sealed class FeedbackPicture(string path, string name, ImageSource? thumb)
{
    public string Path { get; } = path;
    public string Name { get; } = name;
    public ImageSource? Thumb { get; } = thumb;
    public Uri? Url { get; set; }
    public bool Failed { get; set; }
}
