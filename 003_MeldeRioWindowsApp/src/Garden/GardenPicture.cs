/*
 * Builds a shareable garden card as WPF elements entirely in code and renders it off-screen into a
 * frozen bitmap. The card has a header with avatar, title and line, a garden field with an
 * optional sign, and a footer with date and brand. Draw assembles the tree and runs layout itself,
 * because the tree never joins a window, then renders it at 192 DPI. OnWhite and Png take such a
 * bitmap to flatten it onto white and to encode it, while FileName builds the name to save it
 * under.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;

namespace MeldeRio.Windows.App.Garden;

/// <summary>The shareable picture of a garden moment: the sprout card rendered off-screen into a
/// RenderTargetBitmap, so it can go out as an image.</summary>
internal static class GardenPicture
{
    /// <summary>
    /// At 192 DPI the 440 by 360 logical card covers 440 × 192 / 96 = 880 by 360 × 192 / 96 = 720
    /// pixels.
    /// </summary>
    public const int PixelWidth = 880, PixelHeight = 720;

    /// <summary>The card's own logical geometry. Rendering at 192 DPI spreads those logical points
    /// over twice as many physical pixels, so every corner and every gap keeps its proportions.</summary>
    private const double CardW = 440, CardH = 360, HeaderH = 62, FooterH = 44;
    /// <summary>
    /// This is twice WPF's 96 units per inch, so each logical unit becomes two pixels.
    /// </summary>
    private const double Dpi = 192;
    /// <summary>
    /// The brushes are frozen so the shared static instances are immutable and can be reused by
    /// every card element.
    /// </summary>
    private static readonly Brush Ink = Frozen(0x0B1C31), Muted = Frozen(0x5B6B80);

    public sealed record Card(
        string Title, string Line, string Avatar, string AvatarName, string Seed, string? Sign,
        IReadOnlyList<Plot> Plots, string Date, int Current = -1,
        string Ground = "meadow", bool Premium = false);

    public static BitmapSource Draw(Card card)
    {
        // The field is built and drawn fully up front because it is rendered once, straight away,
        // and never shown on screen.
        var field = new GardenField(20, false);
        field.SetGround(card.Ground, fade: false);
        // The predicate passes the card's Premium flag to GardenPolicy.Shown for each species the
        // field asks about.
        field.Draw(card.Plots, card.Current, s => GardenPolicy.Shown(s, card.Premium));
        field.Animate(0, false, new FieldEffects(false));

        // The width 440 − 40 = 400 matches the 20-unit side margins of the header and footer rows.
        // The height 254 is what is left of 360 after the 62 header and 44 footer rows.
        var ground = new Grid { Width = CardW - 40, Height = 254 };
        ground.Children.Add(field);
        // The sign is added after the field, so it draws on top of it. A null Sign leaves the
        // ground with only the field.
        if (card.Sign is { } sign) ground.Children.Add(Sign(sign, card));

        static RowDefinition Row(double px) => new() { Height = new GridLength(px) };
        // The three fixed rows add up to 62 + 254 + 44 = 360, exactly CardH.
        var inner = new Grid();
        inner.RowDefinitions.Add(Row(HeaderH));
        inner.RowDefinitions.Add(Row(254));
        inner.RowDefinitions.Add(Row(FooterH));
        var header = Header(card);
        var footer = Footer(card);
        // The header needs no call because it stays in the default row 0.
        Grid.SetRow(ground, 1);
        Grid.SetRow(footer, 2);
        inner.Children.Add(header);
        inner.Children.Add(ground);
        inner.Children.Add(footer);

        var border = new Border
        {
            Width = CardW, Height = CardH, CornerRadius = new CornerRadius(24), Background = Brushes.White, Child = inner
        };
        // Ideal mode lays text out from its scalable outlines instead of snapping glyphs to the
        // screen's pixel grid, which suits a 2× render.
        TextOptions.SetTextFormattingMode(border, TextFormattingMode.Ideal);
        // Nothing lays out a detached tree, so Measure, Arrange and UpdateLayout have to run here.
        // Without them the elements would have no size and the bitmap would come out blank.
        border.Measure(new Size(CardW, CardH));
        border.Arrange(new Rect(0, 0, CardW, CardH));
        border.UpdateLayout();

        // The background stays transparent outside the border's rounded corners, which is what
        // OnWhite fills in.
        var bitmap = new RenderTargetBitmap(PixelWidth, PixelHeight, Dpi, Dpi, PixelFormats.Pbgra32);
        bitmap.Render(border);
        // Freezing makes the bitmap immutable, so it can be handed on and read from other threads.
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>The picture encoded as PNG bytes.</summary>
    public static byte[] Png(BitmapSource picture)
    {
        var png = new PngBitmapEncoder();
        png.Frames.Add(BitmapFrame.Create(picture));
        using var stream = new MemoryStream();
        png.Save(stream);
        return stream.ToArray();
    }

    /// <summary>The picture composited over plain white, so no transparent pixel is left for a
    /// share target to colour in.</summary>
    public static BitmapSource OnWhite(BitmapSource picture)
    {
        var visual = new DrawingVisual();
        using (var ctx = visual.RenderOpen())
        {
            // The pixel size is turned back into logical units at the card's DPI, for example 880
            // × 96 / 192 = 440. The image therefore fills a target of the same pixel size.
            var bounds = new Rect(0, 0, picture.PixelWidth * 96 / Dpi, picture.PixelHeight * 96 / Dpi);
            ctx.DrawRectangle(Brushes.White, null, bounds);
            ctx.DrawImage(picture, bounds);
        }
        var composed = new RenderTargetBitmap(picture.PixelWidth, picture.PixelHeight, Dpi, Dpi, PixelFormats.Pbgra32);
        composed.Render(visual);
        composed.Freeze();
        return composed;
    }

    /// <summary>The picture's name: the friend's name first, so the saved file is findable, then what
    /// it is and when: "MeldeRio garden May 18, 2026.png".</summary>
    public static string FileName(string friend, DateTime day)
    {
        var bad = Path.GetInvalidFileNameChars();
        // Characters the file system rejects are removed, then spaces and trailing dots are
        // trimmed. For example, "Ana:" becomes "Ana", and null or "..." becomes empty.
        var name = new string((friend ?? string.Empty).Where(c => !bad.Contains(c)).ToArray()).Trim().TrimEnd('.');
        // An empty name falls back to Strings.Garden_Title. The month abbreviation follows the
        // current culture.
        return $"{(name.Length > 0 ? name : Strings.Garden_Title)} garden {day:MMM d, yyyy}.png";
    }

    private static DockPanel Header(Card card)
    {
        var avatar = new AvatarView { Size = 30, Avatar = card.Avatar, NameText = card.AvatarName, Seed = card.Seed, Margin = new Thickness(0, 0, 10, 0) };
        // Docking the avatar to the left leaves the rest of the row to the text. Because that
        // width is bounded, the ellipsis trimming can take effect.
        DockPanel.SetDock(avatar, Dock.Left);
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = card.Title, FontSize = 16, LineHeight = 20, FontWeight = FontWeights.ExtraBold, Foreground = Ink, TextTrimming = TextTrimming.CharacterEllipsis });
        text.Children.Add(new TextBlock { Text = card.Line, FontSize = 12, LineHeight = 15, Foreground = Muted, Margin = new Thickness(0, 1, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis });
        var row = new DockPanel { Margin = new Thickness(20, 8, 20, 4) };
        row.Children.Add(avatar);
        row.Children.Add(text);
        return row;
    }

    private static DockPanel Footer(Card card)
    {
        var date = new TextBlock { Text = card.Date, FontSize = 12, Foreground = Muted, VerticalAlignment = VerticalAlignment.Center };
        // The date is docked right and added first, so the brand fills the space to its left.
        DockPanel.SetDock(date, Dock.Right);
        // The pack URI is built from this assembly's own name, so Logo.png is loaded from this
        // assembly's resources.
        var logo = new Image { Width = 16, Height = 15, Margin = new Thickness(0, 0, 6, 0), Source = new BitmapImage(new Uri($"pack://application:,,,/{typeof(GardenPicture).Assembly.GetName().Name};component/Assets/Logo.png")) };
        var brand = new StackPanel { Orientation = Orientation.Horizontal };
        brand.Children.Add(logo);
        brand.Children.Add(new TextBlock { Text = Strings.Snap_Brand, FontSize = 12, Foreground = Muted, VerticalAlignment = VerticalAlignment.Center });
        var row = new DockPanel { Margin = new Thickness(20, 2, 20, 6) };
        row.Children.Add(date);
        row.Children.Add(brand);
        return row;
    }

    /// <summary>The posted tag, drawn as a little sign on two legs at the bottom left of the ground.</summary>
    private static Grid Sign(string text, Card card)
    {
        var gold = Frozen(0x7A4A22);
        var post = new StackPanel { Orientation = Orientation.Horizontal };
        post.Children.Add(new AvatarView { Size = 13, Avatar = card.Avatar, NameText = card.AvatarName, Seed = card.Seed, VerticalAlignment = VerticalAlignment.Center });
        post.Children.Add(new TextBlock { Text = text, FontSize = 10.5, FontWeight = FontWeights.ExtraBold, Foreground = Frozen(0x3D230F), Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });

        // The 9-unit bottom margin leaves room for the 7-unit legs. Their −7 bottom margins hang
        // them just below the 17-high board, 10 units in from each end.
        var root = new Grid { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(12, 0, 0, 9) };
        root.Children.Add(new Border { Width = 3, Height = 7, Background = gold, CornerRadius = new CornerRadius(0, 0, 1, 1), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(10, 0, 0, -7) });
        root.Children.Add(new Border { Width = 3, Height = 7, Background = gold, CornerRadius = new CornerRadius(0, 0, 1, 1), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 10, -7) });
        root.Children.Add(new Border
        {
            Height = 17,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(3, 0, 8, 0),
            BorderBrush = gold,
            BorderThickness = new Thickness(1.5),
            Background = new LinearGradientBrush(Color.FromRgb(0xE0, 0xA8, 0x66), Color.FromRgb(0xC9, 0x8A, 0x4B), 90),
            Effect = new DropShadowEffect { BlurRadius = 4, ShadowDepth = 2, Direction = 270, Opacity = 0.3, Color = Color.FromRgb(0x28, 0x19, 0x0A) },
            Child = post
        });
        return root;
    }

    private static SolidColorBrush Frozen(uint rgb)
    {
        // Each shift brings one colour byte to the bottom, and the cast keeps only that byte. For
        // example, 0x123456 gives R 0x12, G 0x34 and B 0x56.
        var brush = new SolidColorBrush(Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
        brush.Freeze();
        return brush;
    }

}
