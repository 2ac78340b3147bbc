namespace MeldeRio.Windows.Core.Share;

using System.Net;

// Wire errors surface as `ShareException` so the UI catches one family
// it already knows how to render.
public sealed class ShareException(
    string message,
    HttpStatusCode? statusCode = null,
    Exception? innerException = null)
    : Exception(message, innerException)
{
    /// <summary>
    /// Null when the caller passed no status, so a failure that never got an HTTP response can
    /// still be raised as this type. Check for null before reading it rather than assuming a
    /// response code exists. The message and any inner exception go straight to the base exception,
    /// so this property is the only extra state this type adds.
    /// </summary>
    public HttpStatusCode? StatusCode { get; } = statusCode;
}

// Receipt for a text paste or file upload. `Code` is the short code
// the peer can use to claim the item. `Url` is the direct claim link;
// `Text` carries the pasted text when there is one.
public sealed record SentFile(
    string Code,
    Uri Url,
    string Name,
    DateTimeOffset ExpiresAt,
    string? Text = null);

// One file the peer just claimed. `IsText` marks items that are text
// rather than a downloadable file.
public sealed record SharedFile(
    Uri Url,
    string Name,
    long Size,
    bool IsText = false,
    DateTimeOffset? ExpiresAt = null);

// One outstanding "drop box": a public URL the shell hands to the
// peer so they can upload to it. `Id` is the inbox id.
public sealed record Inbox(
    string Id,
    Uri Url,
    DateTimeOffset ExpiresAt);

// One upload run that landed in the inbox. Grouped by `Id` so several
// files sent together collapse into one row. `From` is the sender's
// name; `Files` lists the files of that run.
public sealed record InboxBatch(
    string Id,
    string From,
    DateTimeOffset ExpiresAt,
    IReadOnlyList<SharedFile> Files);

// Snapshot of the inbox's contents. `PendingFrom` names who the box is
// currently waiting on, empty when unknown.
public sealed record InboxState(
    DateTimeOffset ExpiresAt,
    int Pending,
    IReadOnlyList<InboxBatch> Batches,
    string PendingFrom = "");
