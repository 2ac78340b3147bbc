namespace MeldeRio.Windows.App.Island
{
    using System.Windows;

    /// <summary>
    ///     One comment of the Comments flyout, prepared by
    ///     <see cref="IslandWindow.MakeCommentRow" />: display text, faded
    ///     colours and failure notice prepared, the binding stays dumb.
    /// </summary>
    /// <param name="Key">Key of the animation track, the id or the tmp uid.</param>
    /// <param name="Id">Server id, null while the comment is still being sent.</param>
    /// <param name="Uid">Local, ULID based id, determines the avatar colour.</param>
    /// <param name="Name">Display name of the author, empty while unregistered.</param>
    /// <param name="Initial">First letter of the name, "?" for unregistered users.</param>
    /// <param name="Avatar">The author's avatar file, empty when there is none.</param>
    /// <param name="When">Local time of the comment, without seconds.</param>
    /// <param name="Text">The comment's text, already trimmed of the pasted preview.</param>
    /// <param name="TextSize">Text size, in physical pixels.</param>
    /// <param name="TextLine">Text line height, in physical pixels.</param>
    /// <param name="Opacity">Initial text opacity, 0 for a comment about to flip in.</param>
    /// <param name="FailedShown">Visibility of the failure notice.</param>
    /// <param name="FailedText">Failure notice, including the resend hint.</param>
    /// <param name="RetryText">Keyboard caption of the resend button.</param>
    /// <param name="DiscardText">Keyboard caption of the discard button.</param>
    /// <param name="DeleteShown">Visibility of the delete button.</param>
    /// <param name="DeleteTip">Tooltip of the delete button, naming the user.</param>
    /// <param name="DeleteLabel">Keyboard caption of the delete button.</param>
    /// <param name="Spoken">
    ///     One-line, speakable rendering of author, date and text, also read
    ///     on the delete and retry buttons.
    /// </param>
    public sealed record CommentRow(
        string Key,
        long? Id,
        string Uid,
        string Name,
        string Initial,
        string Avatar,
        string When,
        string Text,
        double TextSize,
        double TextLine,
        double Opacity,
        Visibility FailedShown,
        string FailedText,
        string RetryText,
        string DiscardText,
        Visibility DeleteShown,
        string DeleteTip,
        string DeleteLabel,
        string Spoken);
}
