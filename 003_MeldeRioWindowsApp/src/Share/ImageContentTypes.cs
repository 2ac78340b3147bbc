namespace MeldeRio.Windows.App.Share;

/// <summary>The picture types the share server takes, as the content types an upload names.</summary>
internal static class ImageContentTypes
{
    public const string Png = "image/png";
    public const string Jpeg = "image/jpeg";
    public const string Gif = "image/gif";
    public const string Webp = "image/webp";
    public const string Avif = "image/avif";
}
