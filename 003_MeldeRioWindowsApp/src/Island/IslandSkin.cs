using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Island;

/// <summary>A picture backdrop for the island, with where to look at it in each shape and the lights laid over it.</summary>
/// <param name="Aspect">Width over height of the picture.</param>
/// <param name="PanelScrim">Opacity of the dark veil over the picture behind the expanded panel.</param>
/// <param name="PillScrim">Opacity of the veil behind the small pills.</param>
/// <param name="NoteScrim">Opacity of the veil behind the note card.</param>
/// <param name="PanelAnchor">The point of the picture, as fractions of its size, kept in the middle of the panel.</param>
/// <param name="PillAnchor">The point kept in the middle of a pill.</param>
/// <param name="NoteAnchor">The point kept in the middle of the note card.</param>
/// <param name="Neon">The two colours the music effects take from this skin.</param>
/// <param name="Sweep">Whether a light sweep crosses the picture from time to time.</param>
/// <param name="Glass">Opacity of the glass over the picture.</param>
/// <param name="PillZoom">How large the picture is drawn behind a pill, relative to the panel.</param>
/// <param name="Blur">Blur radius of the picture behind text.</param>
/// <param name="Set">The group the skin is listed in: 1 scenery, 2 characters, 3 after dark.</param>
internal sealed record IslandSkin(
    string Id,
    Func<string> Name,
    double Aspect,
    double PanelScrim,
    double PillScrim,
    double NoteScrim,
    Point PanelAnchor,
    Point PillAnchor,
    Point NoteAnchor,
    (Color A, Color B) Neon,
    Color Accent,
    bool Sweep,
    IReadOnlyList<SkinFx> Effects,
    double Glass = 0.25,
    double PillZoom = 1,
    double Blur = 24,
    int Set = 1)
{
    /// <summary>Where the skin's picture is among the app's resources.</summary>
    public string Picture => "pack://application:,,,/Images/Skins/" + Id + ".jpg";

    /// <summary>
    /// Decodes a skin picture at <paramref name="decodeWidth"/> pixels wide. A picture that is not
    /// among the resources gives a blank one, so a missing picture leaves the island plain.
    /// </summary>
    public static BitmapSource Load(string picture, int decodeWidth)
    {
        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(picture, UriKind.Absolute);
            image.DecodePixelWidth = decodeWidth;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
        catch (Exception e) when (e is IOException or NotSupportedException or UriFormatException)
        {
            var blank = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
            blank.Freeze();
            return blank;
        }
    }
}
