/*
 * Handles text dragged onto the island, from detection to sending. IsTextDrag finds Unicode text
 * in the drag data. EnterTextDrag records which routes (cloud, LAN, friends) are open and resets
 * the hover fields the drop card reads. DropText picks a single route from those fields when the
 * text lands. FillTextHeader and FillTextZones repaint the card from the shared _dragText,
 * _draggingText and target flags, and both go through TextTooLong, so the length warning exists
 * only while a text drag hovers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Lan;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

// Text in: detection, the drop card's text view, and the send. One kind of card
// beside file and link, with its own refusal of text over the length limit.
sealed partial class IslandWindow
{
    /// <summary>
    /// A null held text counts as not too long, and outside a hovering text drag this is always
    /// false.
    /// </summary>
    bool TextTooLong => _uploadHover && _draggingText
        && _dragText is { } word && word.Length > ShareClient.MaxTextChars;
    /// <summary>
    /// Returns false with null text when no text format is offered. autoConvert lets other text
    /// formats count as Unicode text. On true, text can still be null if GetData yields something
    /// that is not a string.
    /// </summary>
    static bool IsTextDrag(System.Windows.IDataObject data, out string? text)
    {
        text = null;
        try
        {
            if (!data.GetDataPresent(System.Windows.DataFormats.UnicodeText, autoConvert: true))
                return false;
            text = data.GetData(System.Windows.DataFormats.UnicodeText, autoConvert: true) as string;
            return true;
        }
        catch (Exception error) when (error is System.Runtime.InteropServices.COMException
            or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
        {
            return true;  // present, unreadable: text, not a file
        }
    }
    // A text drag enters: the routes it may take, then the card.
    void EnterTextDrag(string text, DragEventArgs e)
    {
        // The cloud and friends routes both need a share client, and friends also needs
        // FriendsReady. With no route open, the event is returned untouched and no card is shown.
        bool cloud = _share != null, lan = LanAvailable, friends = _share != null && FriendsReady;
        if (!cloud && !lan && !friends) return;
        // During an upload the drop is refused with None, but the event is still handled and the
        // card still appears.
        e.Effects = _uploadProgress == null ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
        // Repeated drag-over events after the first return here, so the state below is set up once
        // per entry.
        if (_uploadHover) return;
        _uploadHover = _draggingText = true;
        _dragText = text;
        (_dragCloud, _dragLan, _dragBookmark, _dragFriend) = (cloud, lan, false, friends);
        _toolsDrag = null;
        _toolsTarget = false;
        _toolsHot = -1;
        _dragPersonal = cloud;
        _personalHot = PersonalCard.None;
        ProbeStory([]);
        (_bmTarget, _lanStrip, _friendTarget, _personalTarget) = (false, false, false, false);
        (_videoPremiumOnly, _cloudOverLimit, _lanOverLimit) = (false, false, false);
        // Without the cloud, LAN is the target.
        _lanTarget = !cloud;
        // A finished send's file is forgotten only when no upload is running, so an upload in
        // flight keeps its file.
        if (_uploadProgress == null) _sendFile = null;
        _collapseTimer.Stop();
        Render();
    }
    void DropText(System.Windows.IDataObject data)
    {
        // Cleared before any Render below, so the redrawn card no longer shows the text view.
        _draggingText = false;
        // The held flag can be late, so the payload decides what is sent.
        string text = IsTextDrag(data, out string? read) && read is { } value ? value : (_dragText ?? "");
        _dragText = null;
        // Whitespace-only text, or a drop during an upload, sends nothing; the card is redrawn and
        // collapses unless it is held open.
        if (string.IsNullOrWhiteSpace(text) || _uploadProgress != null) { Render(); CollapseUnlessHeld(); return; }
        if (text.Length > ShareClient.MaxTextChars)
        {
            // A too-long drop shows a warning naming the limit for 2.4 seconds, and _sentWarnUntil
            // takes that same end time.
            _sent = (Strings.Format(Strings.Text_TooLongDropped, Count(ShareClient.MaxTextChars)), string.Empty,
                DateTimeOffset.UtcNow + TimeSpan.FromSeconds(2.4));
            _sentWarnUntil = _sent.Value.Until;
            Render(); CollapseUnlessHeld();
            return;
        }
        // Over the personal card it is filed there instead.
        if (DropTextOnPersonal(text)) return;
        // Over the friends card it goes to a friend straight away.
        if (_dragFriend && _friendTarget) { _friendTarget = false; StartFriendText(text); return; }
        // Over the LAN strip it goes to the hovered peer.
        if (_dragLan && _lanTarget) { var lanHit = _lanStrip ? _bmHot?.Peer : null; _lanStrip = false; StartLanText(text, lanHit); return; }
        // The cloud takes it as a shared card, straight away.
        if (_dragCloud) ShareTextAsync(text);
        else { Render(); CollapseUnlessHeld(); }  // neither route
    }
    void FillTextHeader()
    {
        // When the held text is a sole link, the header switches to a link view that shows its
        // host.
        var link = _draggingText && _dragText is { } word ? SoleLink(word) : null;
        DropLinkIcon.Visibility = DropLinkHost.Visibility = Visible(link != null);
        TextTooLongBanner.Visibility = Visible(TextTooLong);
        // The warning styling is set before the early return, so it is also reset when the current
        // drag is not text.
        DropSize.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
            TextTooLong ? Styles.DangerInk : Styles.InkSecondary);
        DropSize.FontWeight = TextTooLong ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal;
        if (!_draggingText) return;
        string? text = _dragText;
        if (text == null) { DropHeader.Text = Strings.Text_DropHeaderUnknown; DropSize.Text = ""; }
        else if (link != null)
        {
            // Formatting with an empty argument and trimming drops the slot's trailing space,
            // because the host appears in DropLinkHost beside the header.
            DropHeader.Text = Strings.Format(Strings.Text_DropHeaderLink, "").TrimEnd();  // the host beside it
            DropLinkHost.Text = link.Host;
            DropSize.Text = Strings.Text_Link;
        }
        else { DropHeader.Text = Strings.Format(Strings.Text_DropHeader, Excerpt(text, 34)); DropSize.Text = Strings.Format(Strings.Text_Characters, Count(text.Length)); }
        TextTooLongText.Text = Strings.Format(Strings.Text_TooLong, Count(ShareClient.MaxTextChars));
    }
    void FillTextZones()
    {
        bool tooLong = TextTooLong;
        // Cloud lights only when neither LAN nor friends wins. For example, with cloud and LAN
        // both open and _lanTarget true, LAN is highlighted and cloud is not.
        foreach (var (zone, fill, frame, highlighted) in new[]
        {
            (CloudZone, CloudFill, CloudFrame, _dragCloud && (!_dragLan || !_lanTarget) && !_friendTarget),
            (LanZone, LanFill, LanFrame, _dragLan && _lanTarget && !_friendTarget),
            (FriendZone, FriendFill, FriendFrame, _friendTarget),
            (PersonalZone, PersonalFill, PersonalFrame, _personalTarget),
        })
        {
            // When the text is too long, every zone except the highlighted one fades to 0.42.
            zone.Opacity = tooLong && !highlighted ? 0.42 : 1;
            if (tooLong)
            {
                frame.StrokeDashArray = highlighted ? null : new DoubleCollection { 4, 3 };
                frame.SetResourceReference(Shape.StrokeProperty,
                    highlighted ? Styles.DangerInk : Styles.DisabledInk);
                fill.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty,
                    highlighted ? Styles.DisabledFill : Styles.WashMenu);
                var scale = (ScaleTransform)zone.RenderTransform;
                // Passing null removes any running scale animation so the zone rests at its base
                // scale, and Tag is cleared with it.
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                zone.Tag = null;
            }
        }
        // Not too long: the frames are dashed again.
        if (!tooLong)
        {
            foreach (var frame in new[] { CloudFrame, LanFrame, FriendFrame })
                frame.StrokeDashArray = new DoubleCollection { 4, 3 };
            // The personal frame gets its dashes back only when signed in.
            foreach (var frame in PersonalSignedIn ? new[] { PersonalFrame } : [])
                frame.StrokeDashArray = new DoubleCollection { 4, 3 };
        }
    }
}
