namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Codes the server refuses a story comment with (<see cref="CommentRefused.Code"/>).
/// </summary>
public static class ErrorCodes
{
    public const string StoryGone = "story_gone";
    public const string CommentLimit = "comment_limit";
}
