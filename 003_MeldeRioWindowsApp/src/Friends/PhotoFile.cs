/*
 * Checks uploaded bytes for still photo formats by their signature bytes, decodes them into
 * frozen, upright WPF bitmaps, and re-encodes them under byte limits as thumbnails, avatars or
 * shrunk JPEGs. Decode reads the JPEG orientation tag through Orientation and applies it with
 * Upright, so later steps work on an upright picture. OpenAvatar combines IsPhoto, IsMoving and
 * Decode to report why a file was refused. Avatar, Thumb and Shrink each try a series of encoder
 * settings and keep the first result that fits.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Friends;

internal static class PhotoFile
{
	public enum AvatarTrouble
	{
		None,
		Unreadable,
		Moving,
		NeedsHeif
	}

	public const int MaxBytes = 10 * 1024 * 1024;

	public const int ThumbWidth = 168;

	public const int AvatarSide = 256;

	public const int AvatarMaxBytes = 64 * 1024;

	public static bool IsPhoto(ReadOnlySpan<byte> bytes)
	{
		/// <summary>JFIF, Exif, SPIFF and EXIF all open FF D8 FF.</summary>
		if (bytes.Length >= 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF) return true;

		// A PNG is a still unless an acTL chunk comes before the first IDAT; chunks are walked
		// from offset 8 by their big-endian length plus 12 bytes for length, type and CRC.
		if (bytes.Length >= 8 && bytes[0] == 0x89 && HasAsciiAt(bytes, 1, "PNG"))
		{
			int k = 8;
			while (k + 8 <= bytes.Length)
			{
				uint size = (uint)(bytes[k] << 24 | bytes[k + 1] << 16 | bytes[k + 2] << 8 | bytes[k + 3]);
				if (HasAsciiAt(bytes, k + 4, "acTL")) return false;
				// The size test ends the walk before k + 12 + size could overflow int.
				if (HasAsciiAt(bytes, k + 4, "IDAT") || size > int.MaxValue - k - 12) break; /// past the first image: a still
				k += 12 + (int)size;
			}
			return true;
		}

		// Only an extended VP8X WebP carries the animation flag, bit 0x02 of the byte at offset
		// 20; plain VP8 or VP8L files count as stills.
		if (HasAsciiAt(bytes, 0, "RIFF") && HasAsciiAt(bytes, 8, "WEBP"))
			return !HasAsciiAt(bytes, 12, "VP8X") || bytes.Length <= 20 || (bytes[20] & 0x02) == 0;

		// HEIF-family files have the ftyp box type at offset 4 and their brand at offset 8.
		return HasAsciiAt(bytes, 4, "ftyp") && (HasAsciiAt(bytes, 8, "heic") || HasAsciiAt(bytes, 8, "heix") || HasAsciiAt(bytes, 8, "mif1") || HasAsciiAt(bytes, 8, "heif") || HasAsciiAt(bytes, 8, "msf1"));
	}

	public static BitmapSource? Decode(byte[] photo, int? width = null)
	{
		int orientation = Orientation(photo);
		try
		{
			var image = new BitmapImage();
			image.BeginInit();
			// OnLoad reads the whole stream during EndInit, so the MemoryStream is not needed
			// afterwards.
			image.CacheOption = BitmapCacheOption.OnLoad;
			// Orientations 5 to 8 turn the image a quarter, so the requested width is applied to
			// the stored height to end up as the shown width.
			if (width is int _w && orientation >= 5 && orientation <= 8) image.DecodePixelHeight = _w;
			else if (width is int w) image.DecodePixelWidth = w;
			image.StreamSource = new MemoryStream(photo, false);
			image.EndInit();
			var upright = PhotoFile.Upright(image, orientation);
			upright.Freeze();
			return upright;
		}
		catch (Exception ex) when (ex is NotSupportedException or FileFormatException or InvalidOperationException or ArgumentException or IOException)
		{
			return null;
		}
	}

	public static byte[]? Thumb(BitmapSource? picture)
	{
		if (picture == null) return null;
		// Scales by the shorter side and never enlarges: for 1000×600, 168/600 = 0.28, so the
		// short side becomes 168.
		double scale = ThumbWidth / (double)Math.Min(picture.PixelWidth, picture.PixelHeight);
		var scaled = scale < 1 ? new TransformedBitmap(picture, new ScaleTransform(scale, scale)) : picture;
		// Returns the first encoding of at most 32 KiB, or null if neither quality fits.
		foreach (int quality in new[] { 70, 45 })
		{
			var encoder = new JpegBitmapEncoder { QualityLevel = quality };
			encoder.Frames.Add(BitmapFrame.Create(scaled));
			using var stream = new MemoryStream();
			encoder.Save(stream);
			if (stream.Length <= 32 * 1024) return stream.ToArray();
		}
		return null;
	}

	public static void OpenHeifStore()
	{
		try { Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?ProductId=9PMMSR1CGPWG") { UseShellExecute = true }); }
		catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) { }
	}

	public static (System.Windows.Media.Imaging.BitmapSource? Picture, AvatarTrouble Trouble) OpenAvatar(byte[] file)
	{
		// IsMoving tells animated or container formats apart from plain unreadable bytes.
		if (!IsPhoto(file)) return (null, IsMoving(file) ? AvatarTrouble.Moving : AvatarTrouble.Unreadable);
		var face = Decode(file);
		if (face == null)
		{
			// A file that passed IsPhoto and has an ftyp box at offset 4 is HEIF-family, so a
			// failed decode is reported as NeedsHeif.
			return (null, file.AsSpan(4).StartsWith("ftyp"u8) ? AvatarTrouble.NeedsHeif : AvatarTrouble.Unreadable);
		}
		return (face, AvatarTrouble.None);
	}

	private static bool IsMoving(ReadOnlySpan<byte> file)
	{
		// OpenAvatar calls this only after IsPhoto has refused the bytes, so a PNG or WebP that
		// matches here is an animated one.
		return file.StartsWith("GIF8"u8) || file.Length >= 1 && file[0] == 0x89 && file[1..].StartsWith("PNG"u8) || file.StartsWith("RIFF"u8) && file.Length > 12 && file[8..].StartsWith("WEBP"u8) || file.Length > 12 && file[4..].StartsWith("ftyp"u8);
	}

	public static bool MayBeClear(ReadOnlySpan<byte> file)
	{
		return file.Length >= 1 && file[0] == 0x89 && file[1..].StartsWith("PNG"u8) || file.StartsWith("RIFF"u8) && file.Length > 12 && file[8..].StartsWith("WEBP"u8);
	}

	public static bool HasAlpha(BitmapSource picture)
	{
		// Formats with an alpha channel count at once; otherwise a palette with any translucent
		// entry counts.
		if (picture.Format == PixelFormats.Bgra32 || picture.Format == PixelFormats.Pbgra32 || picture.Format == PixelFormats.Rgba64 || picture.Format == PixelFormats.Prgba64
			|| picture.Format == PixelFormats.Rgba128Float || picture.Format == PixelFormats.Prgba128Float) return true;
		var palette = picture.Palette;
		return palette != null && palette.Colors.Any(c => c.A < 255);
	}

	public static byte[]? Avatar(BitmapSource upright, AvatarCrop crop, bool clear)
	{
		// Decode and encode failures become null instead of exceptions.
		try { return Encode(upright, crop, clear); }
		catch (Exception ex) when (ex is NotSupportedException or FileFormatException or InvalidOperationException or ArgumentException or IOException)
		{ return null; }
	}

	static byte[]? Encode(BitmapSource upright, AvatarCrop crop, bool clear)
	{
		// Turn counts clockwise quarter turns modulo 4; Source gets the unrotated size, but the
		// square is cut from the rotated bitmap.
		var rotated = crop.Turn % 4 == 0 ? upright : new TransformedBitmap(upright, new RotateTransform(crop.Turn % 4 * 90));
		var (x, y, side) = crop.Source(upright.PixelWidth, upright.PixelHeight);
		BitmapSource face = new CroppedBitmap(rotated, new Int32Rect(x, y, side, side));
		// Only shrinks: a side of 1024 scales by 0.25 to 256 pixels.
		if (side > AvatarSide) face = new TransformedBitmap(face, new ScaleTransform(AvatarSide / (double)side, AvatarSide / (double)side));
		// With clear, PNG is tried first to keep transparency, then JPEG at 88, 75 and 60; the
		// first result of at most 64 KiB wins, else null.
		var encoders = clear ? new BitmapEncoder[] { new PngBitmapEncoder() } : Array.Empty<BitmapEncoder>();
		encoders = encoders.Concat(new BitmapEncoder[] { new JpegBitmapEncoder { QualityLevel = 88 }, new JpegBitmapEncoder { QualityLevel = 75 }, new JpegBitmapEncoder { QualityLevel = 60 } }).ToArray();
		foreach (var encoder in encoders)
		{
			encoder.Frames.Add(BitmapFrame.Create(face));
			using var stream = new MemoryStream();
			encoder.Save(stream);
			if (stream.Length <= AvatarMaxBytes) return stream.ToArray();
		}
		return null;
	}

	private static int Orientation(byte[] photo)
	{
		// Only JPEG signatures are read for a tag; everything else gets 1, meaning no transform.
		if (photo == null || photo.Length < 3 || photo[0] != 0xFF || photo[1] != 0xD8 || photo[2] != 0xFF) return 1;
		// DelayCreation lets the metadata be read without decoding pixels.
		try { return Orientation(BitmapFrame.Create(new MemoryStream(photo, false), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None)); }
		catch (Exception ex) when (ex is NotSupportedException or FileFormatException or InvalidOperationException or ArgumentException or IOException) { return 1; }
	}

	internal static int Orientation(BitmapFrame frame)
	{
		// The tag must be a ushort; a missing tag or another type gives 1.
		try { return frame.Metadata is BitmapMetadata m && m.ContainsQuery("System.Photo.Orientation") && m.GetQuery("System.Photo.Orientation") is ushort rotate ? rotate : 1; }
		catch (Exception ex) when (ex is NotSupportedException or InvalidOperationException or ArgumentException or COMException) { return 1; }
	}

	internal static BitmapSource Upright(BitmapSource image, int orientation)
	{
		// Maps EXIF orientations 2 to 8 to a horizontal mirror and a clockwise turn; 1 and unknown
		// values need neither.
		bool flip;
		int turn;
		(flip, turn) = orientation switch
		{
			2 => (true, 0),
			3 => (false, 180),
			4 => (true, 180),
			5 => (true, 270),
			6 => (false, 90),
			7 => (true, 90),
			8 => (false, 270),
			_ => (false, 0)
		};
		if (!flip && turn == 0) return image;
		var group = new TransformGroup();
		// The mirror is added before the turn, so it is applied first.
		if (flip) group.Children.Add(new ScaleTransform(-1, 1));
		if (turn != 0) group.Children.Add(new RotateTransform(turn));
		return new TransformedBitmap(image, group);
	}

	public static byte[]? Shrink(byte[] photo)
	{
		// Files within 10 MiB come back unchanged, whatever their format.
		if (photo.Length <= MaxBytes) return photo;
		var image = Decode(photo);
		if (image == null) return null;
		double scale = 1;
		int quality = 92;
		// Quality drops 92, 84, 76 in the first two failures, then each failure scales by 0.85,
		// down to 0.85⁹ by the twelfth try; null if none fits.
		for (int step = 0; step < 12; step++)
		{
			BitmapSource source = scale < 1 ? new TransformedBitmap(image, new ScaleTransform(scale, scale)) : image;
			var encoder = new JpegBitmapEncoder { QualityLevel = quality };
			encoder.Frames.Add(BitmapFrame.Create(source));
			using var stream = new MemoryStream();
			encoder.Save(stream);
			if (stream.Length <= MaxBytes) return stream.ToArray();
			if (quality > 76) quality -= 8; else scale *= 0.85;
		}
		return null;
	}

	internal static bool HasAsciiAt(ReadOnlySpan<byte> bytes, int offset, string text)
	{
		// Each byte is compared with the char code, so only ASCII text can match.
		if (bytes.Length < offset + text.Length) return false;
		for (int i = 0; i < text.Length; i++)
		{
			if (bytes[offset + i] != text[i]) return false;
		}
		return true;
	}
}
