using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;

namespace MeldeRio.Windows.App.Friends;

/// <summary>
/// What a picked video is, read from its MP4/QuickTime boxes, and the Windows media work on it:
/// the first frame for a preview and a smaller copy for a story.
/// </summary>
internal static class VideoFile
{
	/// <summary>The longest clip a story takes.</summary>
	public const double MaxSeconds = 60;

	/// <summary>What a compressed copy must fit in.</summary>
	public const long TargetBytes = 50L * 1024 * 1024;

	/// <summary>The moov box is read whole; a larger one is no clip a phone or camera makes.</summary>
	private const long MaxMoov = 64L * 1024 * 1024;

	/// <summary>Brands of still-image HEIF/AVIF files, which also open with an ftyp box.</summary>
	private static readonly string[] PictureBrands = ["heic", "heix", "heim", "heis", "hevc", "hevx", "mif1", "msf1", "avif", "avis"];

	/// <summary>An ISO media file (MP4, MOV, M4V) that is not a still picture.</summary>
	public static bool LooksLikeVideo(ReadOnlySpan<byte> head) =>
		head.Length >= 12 && head[4..8].SequenceEqual("ftyp"u8)
		&& Array.IndexOf(PictureBrands, Encoding.ASCII.GetString(head[8..12])) < 0;

	public static VideoCheck Check(VideoInfo? video, long length) =>
		video is null || length <= 0 || length > Core.Share.ShareClient.MaxVideoBytes ? VideoCheck.Bad
		: video.Seconds > MaxSeconds ? VideoCheck.TooLong
		: VideoCheck.Ok;

	/// <summary>
	/// The clip's first video track: length, codec (h264 or hevc), size and turn. Null when the
	/// stream is no ISO media file, has no video track, or the codec is neither.
	/// </summary>
	public static VideoInfo? Probe(Stream stream)
	{
		byte[]? ftyp = null, moov = null;
		var end = stream.CanSeek ? stream.Length : long.MaxValue;
		var head = new byte[16];
		while (moov is null)
		{
			if (ReadFull(stream, head, 8) < 8) break;
			long size = BinaryPrimitives.ReadUInt32BigEndian(head);
			var type = Encoding.ASCII.GetString(head, 4, 4);
			var header = 8;
			if (size == 1)
			{
				if (ReadFull(stream, head.AsSpan(8), 8) < 8) break;
				size = (long)BinaryPrimitives.ReadUInt64BigEndian(head.AsSpan(8));
				header = 16;
			}
			else if (size == 0 && stream.CanSeek) size = end - stream.Position + header;
			var body = size - header;
			if (body < 0) break;
			if (type is "ftyp" or "moov")
			{
				if (body > MaxMoov) return null;
				var bytes = new byte[body];
				if (ReadFull(stream, bytes, bytes.Length) < bytes.Length) break;
				if (type == "ftyp") ftyp = bytes; else moov = bytes;
			}
			else if (!Skip(stream, body)) break;
		}
		if (ftyp is not { Length: >= 4 } || moov is null) return null;
		var quickTime = Encoding.ASCII.GetString(ftyp, 0, 4) == "qt  ";

		double? movieSeconds = null;
		if (Child(moov, "mvhd") is { } mvhd) movieSeconds = Duration(mvhd);
		foreach (var trak in Children(moov, "trak"))
		{
			if (Child(trak, "mdia") is not { } mdia || Child(mdia, "hdlr") is not { Length: >= 12 } hdlr
				|| Encoding.ASCII.GetString(hdlr, 8, 4) != "vide") continue;
			var codec = Child(mdia, "minf") is { } minf && Child(minf, "stbl") is { } stbl && Child(stbl, "stsd") is { Length: >= 16 } stsd
				? Encoding.ASCII.GetString(stsd, 12, 4) switch
				{
					"avc1" or "avc3" => "h264",
					"hvc1" or "hev1" => "hevc",
					_ => null,
				}
				: null;
			if (codec is null) return null;
			var seconds = Child(mdia, "mdhd") is { } mdhd ? Duration(mdhd) : null;
			var (width, height, rotation) = Child(trak, "tkhd") is { } tkhd ? Frame(tkhd) : (0, 0, 0);
			return new VideoInfo(quickTime, seconds ?? movieSeconds ?? 0, codec, width, height, rotation);
		}
		return null;
	}

	/// <summary>The first frame, <paramref name="width"/> pixels wide; null when Windows cannot open the clip.</summary>
	public static async Task<BitmapSource?> FirstFrameAsync(string path, int width)
	{
		try
		{
			var clip = await MediaClip.CreateFromFileAsync(await StorageFile.GetFileFromPathAsync(Path.GetFullPath(path)));
			var composition = new MediaComposition();
			composition.Clips.Add(clip);
			using var frame = await composition.GetThumbnailAsync(TimeSpan.Zero, width, 0, VideoFramePrecision.NearestFrame);
			using var stream = frame.AsStreamForRead();
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = stream;
			image.EndInit();
			image.Freeze();
			return image;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or COMException or NotSupportedException or ArgumentException)
		{
			return null;
		}
	}

	/// <summary>
	/// Transcodes to an H.264 MP4 whose bit rate fits the clip into <see cref="TargetBytes"/>. False
	/// when Windows cannot transcode it.
	/// </summary>
	public static async Task<bool> CompressAsync(string source, string target, VideoInfo video, IProgress<double> progress, CancellationToken token)
	{
		try
		{
			var input = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(source));
			var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(Path.GetFullPath(target))!);
			var output = await folder.CreateFileAsync(Path.GetFileName(target), CreationCollisionOption.ReplaceExisting);
			var profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.HD720p);
			// A tenth is kept back for the audio track and the container.
			var seconds = Math.Max(1, video.Seconds);
			var bits = (uint)Math.Clamp(TargetBytes * 8 * 0.9 / seconds - profile.Audio.Bitrate, 250_000, profile.Video.Bitrate);
			profile.Video.Bitrate = bits;
			var prepared = await new MediaTranscoder().PrepareFileTranscodeAsync(input, output, profile);
			if (!prepared.CanTranscode) return false;
			var run = prepared.TranscodeAsync();
			run.Progress = (_, percent) => progress.Report(percent / 100);
			await run.AsTask(token);
			return true;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or COMException or ArgumentException)
		{
			return false;
		}
	}

	private static double? Duration(byte[] box)
	{
		// Version 1 boxes carry 64-bit times: timescale at 20, duration at 24; version 0 at 12 and 16.
		if (box.Length < 20) return null;
		var v1 = box[0] == 1;
		if (v1 && box.Length < 32) return null;
		var scale = BinaryPrimitives.ReadUInt32BigEndian(box.AsSpan(v1 ? 20 : 12));
		var duration = v1 ? BinaryPrimitives.ReadUInt64BigEndian(box.AsSpan(24)) : BinaryPrimitives.ReadUInt32BigEndian(box.AsSpan(16));
		return scale == 0 ? null : (double)duration / scale;
	}

	/// <summary>Size (16.16 fixed) and the quarter turn the display matrix asks for.</summary>
	private static (int Width, int Height, int Rotation) Frame(byte[] tkhd)
	{
		var matrix = tkhd[0] == 1 ? 52 : 40;
		if (tkhd.Length < matrix + 44) return (0, 0, 0);
		var a = BinaryPrimitives.ReadInt32BigEndian(tkhd.AsSpan(matrix));
		var b = BinaryPrimitives.ReadInt32BigEndian(tkhd.AsSpan(matrix + 4));
		var turn = (int)Math.Round(Math.Atan2(b, a) * 180 / Math.PI);
		return ((int)(BinaryPrimitives.ReadUInt32BigEndian(tkhd.AsSpan(matrix + 36)) >> 16),
			(int)(BinaryPrimitives.ReadUInt32BigEndian(tkhd.AsSpan(matrix + 40)) >> 16),
			(turn + 360) % 360);
	}

	private static byte[]? Child(byte[] parent, string type) => Children(parent, type).FirstOrDefault();

	private static List<byte[]> Children(byte[] parent, string type) =>
		Boxes(parent, type).Select(b => parent.AsSpan(b.At, b.Length).ToArray()).ToList();

	/// <summary>Where each box of <paramref name="type"/> directly inside <paramref name="parent"/> has its body.</summary>
	private static IEnumerable<(int At, int Length)> Boxes(byte[] parent, string type)
	{
		var at = 0;
		while (at + 8 <= parent.Length)
		{
			long size = BinaryPrimitives.ReadUInt32BigEndian(parent.AsSpan(at));
			var header = 8;
			if (size == 1 && at + 16 <= parent.Length) { size = (long)BinaryPrimitives.ReadUInt64BigEndian(parent.AsSpan(at + 8)); header = 16; }
			else if (size == 0) size = parent.Length - at;
			if (size < header || at + size > parent.Length) yield break;
			if (Encoding.ASCII.GetString(parent, at + 4, 4) == type) yield return (at + header, (int)size - header);
			at += (int)size;
		}
	}

	private static int ReadFull(Stream stream, Span<byte> buffer, int count)
	{
		var read = 0;
		while (read < count)
		{
			var n = stream.Read(buffer[read..count]);
			if (n == 0) break;
			read += n;
		}
		return read;
	}

	private static int ReadFull(Stream stream, byte[] buffer, int count) => ReadFull(stream, buffer.AsSpan(), count);

	private static bool Skip(Stream stream, long count)
	{
		if (stream.CanSeek)
		{
			if (stream.Position + count > stream.Length) return false;
			stream.Seek(count, SeekOrigin.Current);
			return true;
		}
		var buffer = new byte[81920];
		while (count > 0)
		{
			var n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
			if (n == 0) return false;
			count -= n;
		}
		return true;
	}
}
