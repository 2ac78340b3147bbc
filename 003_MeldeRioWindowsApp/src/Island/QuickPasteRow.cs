using System.Windows;
using MeldeRio.Windows.App.Clipboard;

namespace MeldeRio.Windows.App.Island;

/// <summary>One paste-pane row: the entry itself plus its preview string.</summary>
sealed record QuickPasteRow(ClipboardEntry Entry, string Preview)
{
    /// <summary>Shows the pin mark only for pinned entries.</summary>
    public Visibility PinVisibility => Entry.Pinned ? Visibility.Visible : Visibility.Collapsed;
}
