using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Clipboard;

namespace MeldeRio.Windows.App.Island;

/// <summary>The island as seen by the cards that show a received file (<see cref="ReceivedPreview"/>).</summary>
internal interface IReceivedHost
{
    /// <summary>Uploads a received file and returns its cloud link, or the failure text.</summary>
    Task<(CloudLink? Link, string? Failure)> MakeLinkAsync(string path, IProgress<double>? progress);

    /// <summary>The next clipboard change is our own write, so the clipboard monitor skips it.</summary>
    void BeforeClipboardWrite();

    /// <summary>A premium feature was asked for on the free plan.</summary>
    void RequestPremium();

    /// <summary>Opens the picture editor; <paramref name="edited"/> gets the edited picture.</summary>
    void EditPicture(BitmapSource picture, Action<BitmapSource> edited);
}
