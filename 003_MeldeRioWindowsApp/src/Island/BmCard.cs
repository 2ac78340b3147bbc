/*
 * Two view records feed the Bookmarks page. BmCard turns a card's kind, bookmark, preview and
 * missing flag into the visibilities, tooltips and opacity its template binds to. BmTarget
 * describes where a dragged bookmark can be dropped, and its width depends on whether it is a
 * network peer.
 */
using System.Windows;
using System.Windows.Media;

using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.App.Island;

// One card on the Bookmarks page: the add tile, a locked slot, or a bookmark
// with its tile or preview.
internal sealed record BmCard(BmCardKind Kind, Bookmark? Bookmark, string Name,
    string Meta, string AutomationName) {
    public string Ext { get; init; } = "";
    public Brush? TileInk { get; init; }
    public Brush? TileBg { get; init; }
    public bool Missing { get; init; }
    public ImageSource? Preview { get; init; }
    public bool IsVideo { get; init; }

    /// <summary>
    /// Tile and preview never show together: a card with a Preview shows it and hides the tile. The
    /// play mark appears only over a video preview.
    /// </summary>
    public bool HasPreview => Preview is not null;
    public Visibility PreviewVisibility => HasPreview ? Visibility.Visible : Visibility.Collapsed;
    public Visibility TileVisibility => HasPreview ? Visibility.Collapsed : Visibility.Visible;
    public Visibility PlayVisibility => HasPreview && IsVideo ? Visibility.Visible : Visibility.Collapsed;
    public string? Tip => Bookmark?.Path;
    public string Action => Strings.Bm_GetPremium;
    public string CopyTip => Strings.Bm_Copy;
    public string RemoveTip => Strings.Bm_Remove;
    public Visibility AddVisibility => Kind == BmCardKind.Add ? Visibility.Visible : Visibility.Collapsed;
    public Visibility LockedVisibility => Kind == BmCardKind.Locked ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ItemVisibility => Kind == BmCardKind.Item ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Both ExtVisibility and DirVisibility collapse when Bookmark is null, as on Add or Locked
    /// cards built without one.
    /// </summary>
    public Visibility ExtVisibility => Bookmark is { IsDirectory: false } ? Visibility.Visible : Visibility.Collapsed;
    public Visibility DirVisibility => Bookmark is { IsDirectory: true } ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// A missing bookmark stays listed at half opacity, with its copy button hidden.
    /// </summary>
    public Visibility CopyVisibility => Missing ? Visibility.Collapsed : Visibility.Visible;
    public double CardOpacity => Missing ? .5 : 1;

    /// <summary>
    /// ToString returns AutomationName instead of the record's generated listing of its members.
    /// </summary>
    public override string ToString() => AutomationName;
}

// Where a dragged bookmark can go: a folder, or a peer on the network.
internal sealed record BmTarget(BookmarkFolder Folder, string Name, string Count,
    Brush Color, Geometry Glyph, LanPeer? Peer = null) {
    /// <summary>
    /// Peer targets are 180 wide and folder targets 124.
    /// </summary>
    public double Width => Peer is null ? 124 : 180;

    public override string ToString() => Name;
}
