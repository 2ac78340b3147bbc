/*
 * Turns a bundle of text, images and file paths into clipboard markup: an HTML fragment, that
 * fragment wrapped in the CF_HTML header, and an RTF document. HtmlFragment and Rtf both pass
 * images through Embedded, which enforces the total size cap, and through Shown, which sets the
 * display size. Both turn file paths into links or text through FileUri. CfHtml accepts any
 * fragment string and computes its offsets in UTF-8 bytes.
 */
using System.Text;

namespace MeldeRio.Windows.App.Clipboard;

internal static class BundleFormats
{
    /// <summary>
    /// The cap counts raw PNG bytes. The output grows beyond it, by about a third as base64 in HTML
    /// and doubled as hex in RTF.
    /// </summary>
    public const long MaxEmbeddedBytes = 32L * 1024 * 1024;

    private const int MaxShownWidth = 640;
    private const int TwipsPerPixel = 15;

    public static string HtmlFragment(BundleContent content)
    {
        var sb = new StringBuilder();
        if (content.HasText)
        {
            sb.Append("<p>").Append(EscapeHtml(content.Text)).Append("</p>");
        }
        foreach (var image in Embedded(content))
        {
            var (w, h) = Shown(image);
            sb.Append("<p><img src=\"data:image/png;base64,")
              .Append(Convert.ToBase64String(image.Png))
              .Append(System.Globalization.CultureInfo.InvariantCulture, $"\" width=\"{w}\" height=\"{h}\"></p>");
        }
        foreach (var file in content.Files)
        {
            // The trailing separator is trimmed so a folder path such as "C:\docs\" still yields
            // the name "docs" rather than an empty string.
            sb.Append("<p><a href=\"").Append(System.Net.WebUtility.HtmlEncode(FileUri(file)))
              .Append("\">").Append(System.Net.WebUtility.HtmlEncode(System.IO.Path.GetFileName(file.TrimEnd('\\', '/'))))
              .Append("</a></p>");
        }
        return sb.ToString();
    }

    public static string CfHtml(string fragment)
    {
        const string Header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
        const string Open = "<html><body><!--StartFragment-->";
        const string Close = "<!--EndFragment--></body></html>";

        // Formatting the header with zeros gives the same length as the final header, because D10
        // pads every value to ten digits. Here that is 105 bytes. Open is 32 bytes, so
        // startFragment becomes 137.
        int startHtml = Encoding.UTF8.GetByteCount(string.Format(System.Globalization.CultureInfo.InvariantCulture, Header, 0, 0, 0, 0));
        int startFragment = startHtml + Encoding.UTF8.GetByteCount(Open);
        int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
        int endHtml = endFragment + Encoding.UTF8.GetByteCount(Close);

        return string.Format(System.Globalization.CultureInfo.InvariantCulture, Header, startHtml, endHtml, startFragment, endFragment)
               + Open + fragment + Close;
    }

    public static string Rtf(BundleContent content)
    {
        var rtf = new StringBuilder(@"{\rtf1\ansi ");
        if (content.HasText)
        {
            AppendRtfText(rtf, content.Text);
            rtf.Append(@"\par");
        }
        foreach (var image in Embedded(content))
        {
            var (w, h) = Shown(image);
            // RTF goal sizes are in twips, and 15 twips per pixel matches 96 dpi. A 640-pixel
            // display width becomes \picwgoal9600, while \picw keeps the true pixel width.
            rtf.Append(System.Globalization.CultureInfo.InvariantCulture,
                $@"{{\pict\pngblip\picw{image.PixelWidth}\pich{image.PixelHeight}\picwgoal{w * TwipsPerPixel}\pichgoal{h * TwipsPerPixel} ");
            rtf.Append(Convert.ToHexString(image.Png));
            rtf.Append(@"}\par");
        }
        foreach (var file in content.Files)
        {
            rtf.Append(@"\par ");
            AppendRtfText(rtf, FileUri(file));
            rtf.Append(@" — ");
            AppendRtfText(rtf, System.IO.Path.GetFileName(file.TrimEnd('\\', '/')));
            rtf.Append(@"\par");
        }
        return rtf.Append('}').ToString();
    }

    /// <summary>The images that fit the cap, in order; the first image that would
    /// exceed it ends the list.</summary>
    private static IEnumerable<ClipImage> Embedded(BundleContent content)
    {
        long total = 0;
        foreach (var image in content.Images)
        {
            total += image.Png.Length;
            // The check runs after adding, so the image that crosses the cap is excluded. Every
            // later image is dropped too, even a small one: with images of 20, 15 and 1 MB, only
            // the first is embedded.
            if (total > MaxEmbeddedBytes) break;
            yield return image;
        }
    }

    /// <summary>Displayed size, scaled down to at most MaxShownWidth pixels wide.</summary>
    private static (int Width, int Height) Shown(ClipImage image)
    {
        // Clamping to 1 keeps the width divisor from being zero.
        int w = Math.Max(1, image.PixelWidth), h = Math.Max(1, image.PixelHeight);
        if (w <= MaxShownWidth) return (w, h);
        // For example, 1280×720 becomes 640×360. The outer Math.Max keeps a very wide, thin image
        // from rounding to zero height.
        return (MaxShownWidth, Math.Max(1, (int)Math.Round(h * (MaxShownWidth / (double)w))));
    }

    /// <summary>
    /// Encoding runs before the newline replacement so the inserted &lt;br&gt; tags are not escaped
    /// themselves.
    /// </summary>
    private static string EscapeHtml(string text) =>
        System.Net.WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br>");

    private static string FileUri(string path)
    {
        // An absolute path becomes a file: URI. A string the Uri constructor rejects is returned
        // unchanged.
        try { return new Uri(path).AbsoluteUri; }
        catch (UriFormatException) { return path; }
    }

    private static void AppendRtfText(StringBuilder rtf, string text)
    {
        string value = text.Replace("\r\n", "\n").Replace('\r', '\n');
        foreach (char c in value)
        {
            switch (c)
            {
                case '\\': rtf.Append(@"\\"); break;
                case '{': rtf.Append(@"\{"); break;
                case '}': rtf.Append(@"\}"); break;
                case '\n': rtf.Append(@"\par "); break;
                case '\t': rtf.Append(@"\tab "); break;
                default:
                    // Control characters other than newline and tab are dropped.
                    if (c < ' ') break;
                    if (c <= '~') rtf.Append(c);
                    else rtf.Append(System.Globalization.CultureInfo.InvariantCulture, $@"\u{(short)c}?");
                    break;
            }
        }
    }
}
