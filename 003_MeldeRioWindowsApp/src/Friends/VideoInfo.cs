/*
 * Probed video details; Label names container and codec, with any non-h264 codec shown as HEVC.
 */
namespace MeldeRio.Windows.App.Friends;

internal sealed record VideoInfo(bool QuickTime, double Seconds, string Codec, int Width, int Height, int Rotation)
{
	public string Label => (QuickTime ? "QuickTime" : "GIF") + " · " + (Codec == "h264" ? "H.264" : "HEVC");
}
