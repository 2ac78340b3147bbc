namespace MeldeRio.Windows.App.Friends;

using System;
using System.Threading.Tasks;

using Core.Share;

/// <summary>Photo and video stories of the user and their friends, with comments, as the island uses them.</summary>
internal interface IPhotoStatuses
{
    /// <summary>The user has commented at least once, so the first-comment notice is no longer shown.</summary>
    bool CommentedOnce { get; }

    /// <summary>Asks for the comments on a person's story; they arrive as a <see cref="FriendsMessage"/>.</summary>
    Task AskCommentsAsync(string uid);

    /// <summary>Comments on the owner's story; the echo or refusal carries <paramref name="nonce"/>.</summary>
    Task CommentAsync(string owner, string text, string nonce);

    /// <summary>Deletes one of the user's comments on the owner's story.</summary>
    Task UncommentAsync(string owner, long commentId);

    /// <summary>Reconnects after the friends connection was lost.</summary>
    Task RetryAsync();

    /// <summary>A new code the phone scans to post a story.</summary>
    Task<PhotoCode> NewCodeAsync();

    /// <summary>A person's current photo, or null when there is none.</summary>
    Task<byte[]?> OpenAsync(string uid);

    /// <summary>Downloads a person's video story to <paramref name="file"/>; false when there is none.</summary>
    Task<bool> SaveVideoAsync(string uid, string file);

    /// <summary>The thumbnail of a person's story, or null when there is none.</summary>
    Task<MediaThumb?> ThumbAsync(string uid);

    /// <summary>Posts a photo story.</summary>
    Task PostAsync(byte[] photo, byte[]? thumb, IProgress<double> progress, bool replace);

    /// <summary>Posts a video story from a file.</summary>
    Task PostVideoAsync(string path, byte[]? thumb, IProgress<double> progress, bool replace);

    /// <summary>Withdraws the story just posted while its undo window is open; false when too late.</summary>
    Task<bool> UndoHeldAsync();
}
