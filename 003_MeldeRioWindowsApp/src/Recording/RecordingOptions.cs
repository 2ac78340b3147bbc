using System.Windows;

namespace MeldeRio.Windows.App.Recording;

/// <summary>一段录制的全部参数。</summary>
/// <param name="Area">要录制的区域,虚拟桌面坐标(画面像素)。</param>
/// <param name="FramesPerSecond">目标帧率。</param>
/// <param name="IncludeCursor">把系统光标画进每一帧。</param>
/// <param name="OutputFolder">成品落到这个文件夹。</param>
/// <param name="Audio">要录进成品的声音;可为空。</param>
/// <param name="HighlightCursor">高亮光标。</param>
internal sealed record RecordingOptions(
    Int32Rect Area,
    int FramesPerSecond,
    bool IncludeCursor,
    string OutputFolder,
    RecordingAudio? Audio = null,
    bool HighlightCursor = false)
{
    /// <summary>
    /// 宽高各自减到偶数,编码器要求偶数分辨率。
    /// </summary>
    public static Int32Rect Even(Int32Rect area) => new(area.X, area.Y, area.Width & ~1, area.Height & ~1);
}
