/*
 * Wraps one SentFile as a bindable row for the recently-sent list, turning its fields into the
 * strings, brushes and visibilities that WPF binds to. State changes only through QrOpen, the two
 * Mark*Copied calls and Tick, and each raises PropertyChanged for the derived properties that read
 * the changed field. Tick has to be called repeatedly with the current time: it rebuilds the
 * remaining-time label, flips Expired once the expiry passes, closes the QR panel, and clears copy
 * feedback older than 1.4 seconds. Until the first Tick, Left is empty and Expired is false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Pairing;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>「最近发出的」里的一项。它只读地包着一条 <see cref="SentFile"/>，过一手取件码。</summary>
internal sealed class SentRow : INotifyPropertyChanged
{
    /// <summary>
    /// Frozen so one static brush can be shared by every row.
    /// </summary>
    private static readonly Brush Done = FrozenBrush(0x30, 0xD1, 0x58);

    private readonly SentFile file;
    private readonly bool isNew;
    /// <summary>
    /// When each copy button was last pressed; null means the normal gray look. Tick compares these
    /// against its own now.
    /// </summary>
    private DateTimeOffset? _linkCopied;
    private DateTimeOffset? _codeCopied;
    private bool _qrOpen;
    private ImageSource? _qr;

    public SentRow(SentFile file, bool isNew)
    {
        this.file = file;
        this.isNew = isNew;
        Left = string.Empty;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    // ---- 扫一扫 ------------------------------------------------------------
    //
    // 取件码是 4 位数字，电脑上只能抄，手机上要扫。二维码里是这条记录的下载链接。

    /// <summary>二维码露出来了没有。</summary>
    public bool QrOpen
    {
        get => _qrOpen;
        set
        {
            // Skips notifications when a binding writes back the same value.
            if (value == _qrOpen) return;
            _qrOpen = value;
            // QrImage is in the list so that the first opening makes the binding read the getter,
            // which renders the code.
            Changed(nameof(QrOpen), nameof(QrVisibility), nameof(QrInk), nameof(QrFill), nameof(QrImage));
        }
    }

    public Visibility QrVisibility => _qrOpen ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>展开才画，画过一次就留着。</summary>
    public ImageSource? QrImage => _qrOpen ? _qr ??= QrCodeRenderer.Render(Link, true) : _qr;

    /// <summary>链接的字。展开时用深色，收着时用灰色。</summary>
    public Brush QrInk => Theme(_qrOpen ? ThemeResourceKeys.TextDark : ThemeResourceKeys.TextGray);

    /// <summary>二维码的底。收着的时候透明。</summary>
    public Brush QrFill => _qrOpen ? Theme(ThemeResourceKeys.Paper) : Brushes.Transparent;

    public string QrTip => Strings.Hub_QrTip;
    public string QrTitle => Strings.Hub_QrTitle;
    /// <summary>
    /// Names the file even for text entries, which show a quote in Name instead.
    /// </summary>
    public string QrHint => Strings.Format(Strings.Hub_QrHint, file.Name);

    public SentFile File => file;

    /// <summary>
    /// Text entries show their body passed through Quoted with 30; file entries show the raw file
    /// name.
    /// </summary>
    public string Name => file.Text is { } t ? IslandWindow.Quoted(t, 30) : file.Name;

    /// <summary>标度牌上的后缀。没有后缀或后缀太长就给 FILE，太长的贴进去只会冲出来。</summary>
    public string Extension
    {
        get
        {
            if (file.Text is not null) return string.Empty;
            var ext = Path.GetExtension(file.Name);
            // "report.pdf" gives ".pdf", length 4, so "PDF". "a.backup" gives ".backup", length 7,
            // so "FILE". A name with no extension gives an empty string, which also gives "FILE".
            return ext is { Length: > 1 and <= 5 } ? ext.Substring(1).ToUpperInvariant() : "FILE";
        }
    }

    public Visibility TextVisibility => file.Text is not null ? Visibility.Visible : Visibility.Collapsed;

    public string Link => file.Url.AbsoluteUri;

    public bool IsNew => isNew;

    public string JustSent => Strings.File_JustSent;

    /// <summary>
    /// The just-sent badge goes away once the row expires, even for new rows.
    /// </summary>
    public Visibility NewVisibility => isNew && !Expired ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>到点了。到点之后下载这一步就走不通了，值得摆出来说一声。</summary>
    public bool Expired { get; private set; }

    /// <summary>
    /// After expiry the code slot carries the expired notice instead of the digits.
    /// </summary>
    public string Code => Expired ? Strings.File_Expired : HubPanel.Spaced(file.Code);

    public string Left { get; private set; }

    public double RowOpacity => Expired ? 0.45 : 1d;

    public Visibility CopyVisibility => Expired ? Visibility.Collapsed : Visibility.Visible;

    // ---- 两枚小钮 ------------------------------------------------------------
    //
    // 发出去要么是一个 4 位数字（对方自己敲），要么是一条链接（发过去点开就行）。
    // 这里摆明两个钮，一个复制取件码，一个复制链接。

    /// <summary>「点一下，这条链接进了剪贴板」。复制后 1.4 秒内显示已复制，由 <see cref="Tick"/> 收回。</summary>
    public string LinkLabel => _linkCopied is null ? Strings.File_CopyShort : Strings.File_Copied;
    public Brush LinkCopyInk => _linkCopied is null ? Theme(ThemeResourceKeys.TextGray) : Done;
    public Brush CodeCopyInk => _codeCopied is null ? Theme(ThemeResourceKeys.TextGray) : Done;

    public string CopyCodeTip => Strings.File_CopyCode;
    public string CopyLinkTip => Strings.Upload_CopyLink;

    public void MarkLinkCopied()
    {
        _linkCopied = DateTimeOffset.UtcNow;
        Changed(nameof(LinkCopyInk), nameof(LinkLabel));
    }

    public void MarkCodeCopied()
    {
        _codeCopied = DateTimeOffset.UtcNow;
        Changed(nameof(CodeCopyInk));
    }

    /// <summary>滴答的时候调一次。不是闹钟，是挂在表盘的那一下钩子上顺便过一眼的。</summary>
    public void Tick(DateTimeOffset now)
    {
        var left = file.ExpiresAt - now;
        // Zero remaining time already counts as gone.
        var gone = left <= TimeSpan.Zero;
        Left = gone ? Strings.File_ExpiredShort : HubPanel.ExpiresIn(left);

        if (file.Text is { } body)
        {
            // For text entries, the length part comes first, then " · ", then the time part.
            Left = Strings.Format(Strings.Text_PickLine, IslandWindow.Count(body.Length)) + " · " + Left;
        }

        // Notifies only when the state changes, so the expired set of properties is not raised on
        // every tick.
        if (gone != Expired)
        {
            Expired = gone;
            Changed(nameof(Expired), nameof(Code), nameof(RowOpacity), nameof(CopyVisibility), nameof(TextVisibility));
        }

        // 到了点就不再是能被扫到的东西了
        if (gone) QrOpen = false;

        // The comparison is strictly greater. With a copy at t, a tick at t+1.0s keeps the label
        // and a tick at t+1.5s clears it.
        if (_linkCopied is { } c && now - c > TimeSpan.FromMilliseconds(1400))
        {
            _linkCopied = null;
            Changed(nameof(LinkCopyInk), nameof(LinkLabel));
        }
        if (_codeCopied is { } k && now - k > TimeSpan.FromMilliseconds(1400))
        {
            _codeCopied = null;
            Changed(nameof(CodeCopyInk));
        }

        // Raised on every tick because the remaining-time text changes even when nothing else
        // does.
        Changed(nameof(Left));
    }

    private void Changed(params string[] names)
    {
        foreach (var n in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }

    private static Brush Theme(string key) => (Brush)Application.Current.FindResource(key);

    private static Brush FrozenBrush(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }
}
