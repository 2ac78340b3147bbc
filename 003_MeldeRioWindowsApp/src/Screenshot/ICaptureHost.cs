using System.Windows;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>What the capture overlay hands its finished picture to: the copy, save, pin, link and send exits.</summary>
internal interface ICaptureHost
{
    /// <summary>Puts the picture on the clipboard; false when the clipboard refused it.</summary>
    bool Copy(BitmapSource image);

    /// <summary>Raised with the pixel size of a picture that reached the clipboard.</summary>
    event Action<int, int>? Copied;

    /// <summary>Whether a link can be made, i.e. there is a share client.</summary>
    bool CanShare { get; }

    /// <summary>Uploads the picture and puts its link on the clipboard.</summary>
    void ShareLink(BitmapSource image);

    /// <summary>Who the picture can be sent to.</summary>
    IReadOnlyList<CaptureRecipient> Recipients();

    bool SignedIn { get; }

    void SignIn();

    void Send(BitmapSource image, IReadOnlyList<CaptureRecipient> to);

    SaveOutcome Save(BitmapSource image, Window? owner);

    /// <summary>Pins the picture on the desktop at <paramref name="topLeft"/> (DIP), at <paramref name="size"/> or its natural size.</summary>
    void Pin(BitmapSource image, Point topLeft, Size? size = null);
}
