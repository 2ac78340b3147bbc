using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Garden;

/// <summary>
/// The garden's pixel art, cut from sprite sheets: one sheet per species holds the growth and bloom
/// frames. Frames are decoded once and cached; nothing is recoloured beyond the desaturated looks.
/// </summary>
internal static class GardenSprites
{
	private enum Look { Plain, Future, Locked }

	private const string StumpSheet = "-stump";
	private const string TreeSheet = "-tree";
	private const string WiltSheet = "-wilt";

	public const double SpriteW = 52, SpriteH = 104;

	public const string Xmas = GardenPolicy.Xmas, Rose = GardenPolicy.Rose, Peach = GardenPolicy.Peach;

	/// <summary>The species shown before any tree has ended.</summary>
	public const string FirstSpecies = GardenPolicy.BasicSpecies;

	private static readonly Dictionary<string, BitmapSource> Sources = new();
	private static readonly Dictionary<(string, Look, int, int), ImageSource> Cache = new();

	public static ImageSource Plot(Plot plot, string species) => plot.State switch
	{
		PlotState.Empty => EmptyPlot(),
		PlotState.Stump => Frame(species + StumpSheet, Look.Plain, 0, 1),
		PlotState.Bloomed => Frame(species + TreeSheet, Look.Plain, 5, 6),
		_ when plot.Wilt > 0 && plot.Stage is >= 1 and <= 4 =>
			Frame($"{species}{WiltSheet}{Math.Min(plot.Wilt, 2)}", Look.Plain, plot.Stage - 1, 4),
		_ => Frame(species + TreeSheet, Look.Plain, Math.Clamp(plot.Stage, 0, 5), 6)
	};

	/// <summary>The bloomed tree, whole.</summary>
	public static ImageSource Bloom(string species) => Frame(species + TreeSheet, Look.Plain, 5, 6);

	/// <summary>The bloomed tree desaturated, so it reads as there but out of reach.</summary>
	public static ImageSource BloomLocked(string species) => Frame(species + TreeSheet, Look.Locked, 5, 6);

	/// <summary>The stump, cropped out of its sheet for use as an icon.</summary>
	public static ImageSource StumpIcon(string species)
	{
		// The suffix gives the cropped icon its own cache key, apart from the whole stump frame
		// that is stored under the plain sheet name.
		const string Key = "lvl6-canopy";
		if (!Cache.TryGetValue((species + Key, Look.Plain, 0, 1), out ImageSource? cropped))
		{
			var whole = (BitmapSource)Frame(species + StumpSheet, Look.Plain, 0, 1);
			// This rectangle is fixed in pixels, so the stump sheets must all have the same
			// layout.
			var bitmap = new CroppedBitmap(whole, new System.Windows.Int32Rect(37, 264, 107, 100));
			bitmap.Freeze();
			Cache[(species + Key, Look.Plain, 0, 1)] = cropped = bitmap;
		}
		return cropped;
	}

	/// <summary>The empty plot.</summary>
	public static ImageSource EmptyPlot() => Frame("plot", Look.Plain, 0, 1);

	/// <summary>The same empty plot, desaturated, for plots ahead of today.</summary>
	public static ImageSource FuturePlot() => Frame("plot", Look.Future, 0, 1);

	/// <summary>The ground behind every pot — the premium tile or the plain one.</summary>
	public static ImageSource Ground(string ground) => Frame(ground == GardenPolicy.Sunset ? "ground-sunset" : "ground", Look.Plain, 0, 1);

	/// <summary>The thirsty plant.</summary>
	public static ImageSource Thirst() => Frame("plot-thirsty", Look.Plain, 0, 1);

	/// <summary>The plot being watered.</summary>
	public static ImageSource Watering() => Frame("plot-watering", Look.Plain, 0, 1);

	/// <summary>The plot with sparkles.</summary>
	public static ImageSource Sparkle() => Frame("plot-sparkle", Look.Plain, 0, 1);

	/// <summary>The pot sized to the stage: small up to stage 1, large from stage 5, medium between,
	/// and its thirsty look when asked.</summary>
	public static ImageSource Pot(int stage, bool thirsty = false) => Frame(thirsty ? "pot-thirsty" : "pot", Look.Plain,
		stage <= 1 ? 0 : stage >= 5 ? 2 : 1, 3);

	/// <summary>The empty clay pot.</summary>
	public static ImageSource PotEmpty() => Frame("pot-empty", Look.Plain, 0, 1);

	private static ImageSource Frame(string sheet, Look look, int frame, int frames)
	{
		if (Cache.TryGetValue((sheet, look, frame, frames), out ImageSource? cached)) return cached;
		BitmapSource source = Source(sheet);
		BitmapSource spot = source;
		if (frames > 1)
		{
			// The frames sit side by side at equal widths; a sheet 312 px wide with 6 frames gives
			// 52 px each, and any remainder pixels on the right are never shown.
			int width = source.PixelWidth / frames;
			spot = new CroppedBitmap(source, new System.Windows.Int32Rect(frame * width, 0, width, source.PixelHeight));
			spot.Freeze();
		}
		// Factors below 1 pull the colour toward grey; the locked look, at 0.65, is greyer than
		// the future look at 0.75.
		ImageSource image = look switch { Look.Future => Desaturate(spot, 0.75), Look.Locked => Desaturate(spot, 0.65), _ => spot };
		Cache[(sheet, look, frame, frames)] = image;
		return image;
	}

	private static BitmapSource Source(string sheet)
	{
		// Sheet names without an extension are taken to be PNG files.
		string name = sheet.Contains('.') ? sheet : sheet + ".png";
		return Sources.TryGetValue(name, out BitmapSource? source) ? source : Sources[name] = Load(name);
	}

	/// <summary>Moves each pixel toward its own grey by <paramref name="saturate"/>; alpha is untouched.</summary>
	private static BitmapSource Desaturate(BitmapSource source, double saturate)
	{
		// Converting to Bgra32 fixes the byte order as blue, green, red, alpha, which the loop
		// below relies on.
		FormatConvertedBitmap bits = new(source, PixelFormats.Bgra32, null, 0);
		int stride = bits.PixelWidth * 4;
		byte[] pixels = new byte[stride * bits.PixelHeight];
		bits.CopyPixels(pixels, stride, 0);
		for (int at = 0; at < pixels.Length; at += 4)
		{
			double b = pixels[at], g = pixels[at + 1], r = pixels[at + 2];
			// These are luminance weights for linear RGB, applied here directly to the stored
			// bytes.
			double gray = 0.2126 * r + 0.7152 * g + 0.0722 * b;
			byte Shade(double c) => (byte)Math.Clamp(Math.Round(gray + saturate * (c - gray)), 0, 255);
			pixels[at] = Shade(b);
			pixels[at + 1] = Shade(g);
			pixels[at + 2] = Shade(r);
		}
		BitmapSource shaded = BitmapSource.Create(bits.PixelWidth, bits.PixelHeight,
			source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
		shaded.Freeze();
		return shaded;
	}

	private static BitmapSource Load(string name)
	{
		var bitmap = new BitmapImage();
		bitmap.BeginInit();
		bitmap.UriSource = new Uri(DesktopAssets.ArtBase + name);
		// OnLoad reads the whole file during EndInit, so the frozen bitmap keeps no handle on the
		// source.
		bitmap.CacheOption = BitmapCacheOption.OnLoad;
		bitmap.EndInit();
		bitmap.Freeze();
		return bitmap;
	}
}
