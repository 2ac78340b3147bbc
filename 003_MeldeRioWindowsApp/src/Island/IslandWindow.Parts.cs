using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>The smaller pieces the other parts call: the status badge and update card, clipboard
/// rows and folder columns, uploads and sends, shared captures, and the Bluetooth batteries.</summary>
internal sealed partial class IslandWindow
{
    private static readonly Brush[] FolderPalette = BookmarksPalette();

    private static Brush[] BookmarksPalette() =>
        MeldeRio.Windows.App.Bookmarks.BookmarkBook.Colors.Select(c => (Brush)Frozen((Color)ColorConverter.ConvertFromString(c))).ToArray();

    // ── Status badge and update card ──

    /// <summary>The badge over the pill: unread stickers while the island rests; the update dot when an
    /// update waits.</summary>
    private void FillStatusBadge(IslandMode mode)
    {
        var resting = mode is IslandMode.Bar or IslandMode.Sessions or IslandMode.Music;
        StatusBadge.Children.Clear();
        if (resting && _unread.Count > 0)
        {
            var count = IncText(Count(_unread.Count), 10, FontWeights.Bold, Brushes.White);
            count.HorizontalAlignment = HorizontalAlignment.Center;
            StatusBadge.Children.Add(new Border
            {
                MinWidth = 16,
                Height = 16,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(4, 0, 4, 0),
                Background = OrangeInk,
                Child = count,
            });
        }
        StatusBadge.Visibility = Visible(StatusBadge.Children.Count > 0);
        UpdateDot.Visibility = Visible(resting && _updateVersion is not null && !_updateFailed);
        UpdateDot.Fill = GreenInk;
        PlaceStatusBadge();
    }

    /// <summary>Puts the badge at the pill's top right corner and the update dot inside its right end.</summary>
    private void PlaceStatusBadge()
    {
        var width = Shell.ActualWidth > 0 ? Shell.ActualWidth : Shell.Width;
        var stage = Stage.ActualWidth > 0 ? Stage.ActualWidth : width;
        if (double.IsNaN(width) || double.IsNaN(stage)) return;
        var left = (stage - width) / 2;
        StatusBadge.Margin = new Thickness(left + width - 12, Shell.Margin.Top - 4, 0, 0);
        UpdateDot.Margin = new Thickness(left, 0, 0, 0);
        PlaceUpdateDot();
    }

    /// <summary>The update card on the expanded island, while an update is ready.</summary>
    private void FillUpdate(IslandMode mode)
    {
        var shown = mode == IslandMode.Expanded && _updateVersion is not null;
        UpdateCard.Visibility = Visible(shown);
        if (!shown) return;
        UpdateTitle.Text = _updateFailed ? Strings.Upload_Failed
            : _updateProgress is { } percent and < 100 ? $"{Strings.Format(Strings.Island_Update_Ready, _updateVersion!)} {percent}%"
            : Strings.Format(Strings.Island_Update_Ready, _updateVersion!);
        UpdateNowButton.IsEnabled = _updateProgress is null or >= 100;
    }

    // ── Tools cards ──

    /// <summary>A locked tool's line says why it can't take the drop; an open one reads as usual.</summary>
    private static void SetWhy(TextBlock sub, bool locked)
    {
        if (locked) sub.SetResourceReference(TextBlock.ForegroundProperty, "IncTextTertiaryBrush");
        else sub.ClearValue(TextBlock.ForegroundProperty);
        sub.FontStyle = locked ? FontStyles.Italic : FontStyles.Normal;
    }

    /// <summary>A tool card's look: lit while the drag is over it, dimmed when locked.</summary>
    private static void CardState(Border card, Border shade, bool hot, bool locked, bool animate)
    {
        var opacity = locked ? 0.5 : 1;
        if (animate && Infrastructure.Motion.Enabled)
            card.BeginAnimation(UIElement.OpacityProperty, Infrastructure.Motion.To(opacity, 160));
        else
        {
            card.BeginAnimation(UIElement.OpacityProperty, null);
            card.Opacity = opacity;
        }
        shade.Opacity = hot ? 1 : 0.6;
        if (hot) card.SetResourceReference(Border.BorderBrushProperty, "IncAccentBrush");
        else card.BorderBrush = Brushes.Transparent;
        card.BorderThickness = new Thickness(hot ? 1.5 : 0);
    }

    // ── Clipboard ──

    /// <summary>One clipboard row: preview text, age and folder, glyph or thumbnail, pin and buttons.</summary>
    private ClipRow ToClipRow(ClipboardEntry entry, DateTimeOffset now, string? folderName, bool canShare)
    {
        var preview = entry.Kind switch
        {
            ClipboardKind.Image => Strings.Format(Strings.Clip_Image, entry.PixelWidth, entry.PixelHeight),
            ClipboardKind.Files => FilesPreview(entry.Files),
            ClipboardKind.Text => CollapseWhitespace(entry.Text ?? string.Empty),
            _ => BundlePreview(entry),
        };
        var meta = Ago(now - entry.CopiedAt);
        if (entry.Kind == ClipboardKind.Text && entry.Text is { } text) meta += " · " + Strings.Format(Strings.Clip_Chars, Count(text.Length));
        if (folderName is not null) meta += " · " + folderName;
        Geometry? glyph = entry.Kind switch
        {
            ClipboardKind.Files => FolderGlyph,
            ClipboardKind.Bundle => BundleGlyph,
            _ => null,
        };
        return new ClipRow(entry, preview, meta, glyph, entry.Thumbnail, entry.Pinned,
            Icons.Get(entry.Pinned ? "Pinned" : "Pin"),
            entry.Pinned ? Strings.Clip_Unpin : Strings.Clip_Pin,
            Strings.Clip_Delete,
            Strings.Clip_Copy,
            canShare && ShareTarget(entry) is not null,
            entry.Kind != ClipboardKind.Bundle || !string.IsNullOrEmpty(entry.Text));
    }

    /// <summary>The clipboard's and the notes' folder columns.</summary>
    private void WireFolderColumns()
    {
        WireClipboardFolders();
        WireNoteFolders();
    }

    /// <summary>The colour of the folder at this place in the list.</summary>
    private static Brush SharedFolderBrush(int index) => FolderPalette[index % FolderPalette.Length];

    // ── Uploads and sends ──

    /// <summary>Uploads one picture for a link (the picture rules of <see cref="ImageUploads"/>).</summary>
    private async Task<(CloudLink? Link, string? Error)> UploadImageCoreAsync(ShareClient share, string file, IProgress<double>? progress)
    {
        var result = (await ImageUploads.RunAsync([file],
            (bytes, type) => share.UploadAsync(bytes, type, CancellationToken.None, progress), _ => { }))[0];
        if (result.Url is not { } url) return (null, new UploadRow(result).Detail);
        ActivityCompleted?.Invoke(ActivityName.IslandCloud);
        return (ToCloudLink(url), null);
    }

    private static Task<LanSendResult> SendLanFile(LanFileService lan, LanPeer peer, string path, IProgress<double> progress) =>
        lan.SendAsync(peer, [path], progress, CancellationToken.None);

    /// <summary>The hub's "send to phone": a file or a text goes up to the cloud and its code to the phone.</summary>
    private async Task<bool> SendToPhoneFromHubAsync(string? path, string? text, IProgress<double>? progress)
    {
        if (_share is not { } share || !PhoneReady) return false;
        var (sent, _) = path is not null
            ? await SendCoreAsync(share, path, progress ?? new Progress<double>(), null)
            : await SendTextCoreAsync(share, text ?? string.Empty);
        if (sent is null) return false;
        PhoneFileSendRequested?.Invoke(sent.Code);
        return true;
    }

    /// <summary>The sent pill's own width while it reports a story or a tools notice.</summary>
    private double? SentWide => _sent is { } sent && sent.Until == _sentWideUntil ? _sentWidth : null;

    /// <summary>A capture the controller hands over: sent to the cloud from the island. False when it can't
    /// be (no account, an upload running), so the caller deletes it.</summary>
    public bool ShareFile(string path)
    {
        if (_share is null || _uploadProgress is not null || !File.Exists(path)) return false;
        _ = ShareCaptureAsync(path);
        return true;
    }

    private async Task ShareCaptureAsync(string path)
    {
        try
        {
            await SendFileAsync(path);
        }
        finally
        {
            // The capture folder is removed even when the send throws.
            DeleteCaptureFolder(path);
        }
    }

    // ── Bluetooth batteries ──

    public void SetBatteries(IReadOnlyList<BluetoothBattery> list)
    {
        _batteries = list;
        UpdateBar();
    }

    /// <summary>A low battery: a toast with its level, one at a time.</summary>
    public void ShowLowBattery(BluetoothBattery battery)
    {
        if (_batteryToast is not null && ToastShowing)
        {
            _lowBatteries.Enqueue(battery);
            return;
        }
        var title = battery.Name;
        var detail = $"{battery.Percent}%";
        // The gauge takes the icon's place, so the kind only picks the toast pill.
        ShowToast(ToastKind.Copied, title, detail, OrangeInk, TimeSpan.FromSeconds(4));
        _batteryToast = battery;
        ToastGauge.Visibility = Visibility.Visible;
        ToastGauge.Content = new Border
        {
            Width = 22,
            Height = 10,
            CornerRadius = new CornerRadius(2),
            BorderThickness = new Thickness(1),
            BorderBrush = Brushes.White,
            Child = new Border
            {
                Width = 20 * Math.Clamp(battery.Percent, 0, 100) / 100.0,
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = OrangeInk,
            },
        };
        ToastDisc.Visibility = ToastGlyph.Visibility = Visibility.Collapsed;
        AutomationProperties.SetName(ToastView, Strings.Format(Strings.Battery_LowAria, battery.Name, battery.Percent));
        // A battery that turns low while this toast shows waits in the queue until it has gone.
        Dispatcher.BeginInvoke(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(4.5));
            if (_lowBatteries.TryDequeue(out var next)) ShowLowBattery(next);
        });
    }
}
