/*
 * Models one received file as a bindable row, deriving its label, coloured tile, progress text,
 * bar and tick visibility and opacity from a LanFile and the byte offset where that file starts in
 * the overall transfer. Report takes a running byte total, converts it into this row's share and
 * raises change notifications only for the progress-related properties, since name, extension and
 * tile never change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// 快传里的一行文件，同时是那一行的模型和 ViewModel。
/// 收到的字节通过 <see cref="Report"/> 汇报，每行只通知自己跟进度有关的属性。
/// </summary>
internal sealed class PhoneFileRow : INotifyPropertyChanged
{
    /// <summary>
    /// Case-insensitive, so ".JPG" and ".jpg" both pick the picture tile.
    /// </summary>
    private static readonly HashSet<string> Pictures =
        new(StringComparer.OrdinalIgnoreCase) { PhoneFileRowTexts.Png, PhoneFileRowTexts.Jpg, PhoneFileRowTexts.Gif, PhoneFileRowTexts.Bmp, PhoneFileRowTexts.Jpeg, PhoneFileRowTexts.Tif, PhoneFileRowTexts.Tiff, PhoneFileRowTexts.Webp };

    private static readonly Brush PictureTile = Gradient(0xF2A65A, 0xC9506B);
    private static readonly Brush VideoTile = Gradient(0x8E7CF0, 0x4F5BD5);
    private static readonly Brush PdfTile = Solid(0xE5484D);
    private static readonly Brush OtherTile = Solid(0x5B6B80);

    private readonly LanFile file;
    private readonly long offset;
    private bool _receiving;
    private long _received;

    public PhoneFileRow(LanFile file, long offset)
    {
        this.file = file;
        this.offset = offset;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name => file.Name;

    public string Ext
    {
        get
        {
            var ext = Path.GetExtension(file.Name);
            // The extension including its dot must be 2 to 5 characters: "a.docx" gives "DOCX",
            // while a name with no extension or with a longer one such as ".markdown" falls back
            // to the generic label.
            return ext is { Length: > 1 and <= 5 } ? ext[1..].ToUpperInvariant() : PhoneFileRowTexts.File;
        }
    }

    public Brush Tile
    {
        get
        {
            var ext = Path.GetExtension(file.Name);
            var suffix = ext;
            // Order matters: pictures first, then video (IsVideo is handed a made-up name built
            // from a fixed stem plus this extension), then PDF, else the neutral tile.
            return Pictures.Contains(ext) ? PictureTile
                : FileTransfer.IsVideo(PhoneFileRowTexts.NameStem + suffix) ? VideoTile
                : ext.Equals(PhoneFileRowTexts.Pdf, System.StringComparison.OrdinalIgnoreCase) ? PdfTile
                : OtherTile;
        }
    }

    /// <summary>
    /// Requiring _receiving keeps an empty file unticked until the first Report, after which 0
    /// &gt;= 0 makes it done at once.
    /// </summary>
    private bool Done => _received >= file.Size && _receiving;

    // 接收中显示百分比（尚未收到字节时显示等待文案），否则显示文件大小。
    public string Meta
    {
        get
        {
            if (_receiving && !Done)
                return _received <= 0 ? Strings.Phone_FileWaiting : $"{_received * 100 / Math.Max(file.Size, 1)}{PhoneFileRowTexts.Pct}";
            return Plan.Size(file.Size);
        }
    }

    // 进度条的填充比例。
    public double Progress => file.Size == 0 ? 1 : Math.Clamp((double)_received / file.Size, 0, 1);

    public Visibility BarVisibility => _receiving && !Done ? Visibility.Visible : Visibility.Collapsed;

    public Visibility TickVisibility => Done ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Dims rows still waiting for their first byte while the transfer runs; empty files are never
    /// dimmed.
    /// </summary>
    public double RowOpacity => _receiving && _received == 0 && file.Size > 0 ? .45 : 1;


    /// <summary>
    /// 累计收到 <paramref name="total"/> 个字节后调用；按本文件的起始偏移折算成本行已收的字节。
    /// 只通知跟进度有关的那几个属性。
    /// </summary>
    public void Report(long total)
    {
        _receiving = true;
        // With offset 1000 and size 500, a total of 1200 gives 200, 800 clamps to 0 and 2000
        // clamps to 500.
        _received = Math.Clamp(total - offset, 0, file.Size);
        foreach (var p in new[] { PhoneFileRowTexts.Progress, PhoneFileRowTexts.Meta, PhoneFileRowTexts.BarVisibility, PhoneFileRowTexts.TickVisibility, PhoneFileRowTexts.RowOpacity })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
    }

    private static Brush Gradient(int from, int to)
    {
        var brush = new LinearGradientBrush(Rgb(from), Rgb(to), 45);
        // Frozen brushes are immutable and can be shared by every row.
        brush.Freeze();
        return brush;
    }

    private static Brush Solid(int rgb)
    {
        var brush = new SolidColorBrush(Rgb(rgb));
        brush.Freeze();
        return brush;
    }

    private static System.Windows.Media.Color Rgb(int rgb) =>
        System.Windows.Media.Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
}
