namespace MeldeRio.Windows.App.Island
{
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using Clipboard;
    using Strings = MeldeRio.Windows.App.Resources.Strings;

    /// <summary>
    ///     One Home row, prepared by <see cref="IslandWindow.MakeRow" />:
    ///     <see cref="ClipboardEntry" />, preview and meta are plain values,
    ///     glyph, thumbnail and pin state are ready for the data binding.
    /// </summary>
    internal sealed record ClipRow(
        ClipboardEntry Entry,
        string Preview,
        string Meta,
        Geometry? Glyph,
        ImageSource? Thumbnail,
        bool Pinned,
        Geometry? PinGlyph,
        string? PinTip,
        string? DeleteTip,
        string? CopyTip,
        bool Shareable,
        bool Copyable,
        LinkProgress? Progress = null)
    {
        /// <summary>
        ///     Gets whether the share link is being requested right now.
        /// </summary>
        public bool Linking => Progress is not null;

        /// <summary>
        ///     Gets the Home tooltip of the row's share link action.
        /// </summary>
        public string LinkTip => Strings.Clip_CopyLink;

        /// <summary>
        ///     Gets the share link button, shown for shareable rows while no
        ///     link is being requested.
        /// </summary>
        public Visibility LinkVisibility => Shareable && !Linking
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        ///     Gets the spinner, shown while the link is being requested.
        /// </summary>
        public Visibility SpinnerVisibility => Linking
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        ///     Gets the one-click copy button for copyable rows.
        /// </summary>
        public Visibility CopyVisibility => Copyable
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        ///     Gets the thumbnail slot, shown for image rows only.
        /// </summary>
        public Visibility ThumbnailVisibility => Thumbnail is not null
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        ///     Gets the icon slot, hidden while a thumbnail takes its place.
        /// </summary>
        public Visibility GlyphVisibility => Thumbnail is not null
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        ///     Gets the extension of short, single-file rows, uppercase, or
        ///     null for every other row.
        /// </summary>
        public string? Extension
        {
            // Recomputed on every read and by both visibility properties; it stays consistent
            // because the record's entry never changes.
            get
            {
                // Only a single file in a Files entry gets a badge; text, images and multi-file
                // selections fall through to null and keep their icon.
                if (Entry is { Kind: ClipboardKind.Files, Files.Count: 1 } entry)
                {
                    var path = entry.Files[0];
                    // GetExtension includes the leading dot, so ".pdf" has length 4; a name
                    // without an extension yields an empty string and fails the length test.
                    var dot = Path.GetExtension(path);
                    // Length above 1 rejects a bare trailing dot, and at most 5 keeps the badge to
                    // four letters, so ".jpeg" passes and ".jsonl" shows the icon.
                    if (dot is { Length: > 1 and <= 5 })
                    {
                        // Dropping the dot and uppercasing with the invariant culture gives "PDF"
                        // from ".pdf" regardless of the user's locale.
                        return dot[1..].ToUpperInvariant();
                    }
                }

                // Null is what collapses the badge and brings the icon back, so both visibilities
                // hinge on this value.
                return null;
            }
        }

        /// <summary>
        ///     Gets the extension badge, shown instead of the icon.
        /// </summary>
        public Visibility ExtensionVisibility => Extension is not null
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        ///     Gets the icon, hidden while the badge takes its place.
        /// </summary>
        public Visibility IconVisibility => Extension is not null
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        ///     Gets whether the text row reads as code, so its preview is
        ///     set in the monospaced face.
        /// </summary>
        public bool IsCode =>
            Entry.Kind == ClipboardKind.Text
            && IslandWindow.LooksLikeCode(Entry.Text);

        /// <summary>
        ///     Gets the colour of the pin icon, accented while pinned.
        /// </summary>
        public Brush PinBrush => Pinned ? IslandWindow.SkyBrush : IslandWindow.MutedBrush;
    }
}
