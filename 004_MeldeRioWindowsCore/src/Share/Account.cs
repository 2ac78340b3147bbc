using System;
using System.Collections.Generic;
using System.Net;

namespace MeldeRio.Windows.Core.Share;

/// <summary>The signed-in account's state, in the wire shape (JSON, camelCase).</summary>
/// <param name="Email">The account's email address.</param>
/// <param name="SignedIn">Whether the app holds a device token and shows the account UI.</param>
/// <param name="Premium">Whether the account has premium.</param>
/// <param name="PeriodEnd">When the premium period ends, or <c>null</c> if unknown.</param>
/// <param name="DeviceToken">The long-lived credential.</param>
/// <param name="DeviceTokenExpiresAt">When <see cref="DeviceToken"/> stops working.</param>
/// <param name="Name">Display name, or <c>null</c> if unset.</param>
/// <param name="Avatar">Avatar URL, or <c>null</c> if unset.</param>
/// <param name="FriendCode">The account's friend code, or <c>null</c> if unset.</param>
/// <param name="ShowInvite">Whether the friends UI offers to email a sign-in link.</param>
/// <param name="Uid">The account's uid, or <c>null</c> if unknown.</param>
public sealed record AccountStatus(
    string? Email,
    bool SignedIn,
    bool Premium,
    DateTimeOffset? PeriodEnd,
    string? DeviceToken,
    DateTimeOffset? DeviceTokenExpiresAt,
    string? Name = null,
    string? Avatar = null,
    string? FriendCode = null,
    bool ShowInvite = true,
    string? Uid = null);

/// <summary>Read-only snapshot of one account's tool-use limit status.</summary>
/// <param name="Premium">Whether unlimited use is available now.</param>
/// <param name="ResetsAt">UTC instant the quota window rolls over.</param>
/// <param name="UsedUp">
/// Identifiers of limited tools already spent this window.
/// </param>
public sealed record ToolUses(
    bool Premium,
    DateTimeOffset ResetsAt,
    IReadOnlyCollection<string> UsedUp);

/// <summary>A short-lived, one-time sign-in link.</summary>
/// <param name="Url">The link, ready to hand to the OS browser.</param>
/// <param name="ExpiresAt">The moment the code stops working.</param>
public sealed record PhotoCode(Uri Url, DateTimeOffset ExpiresAt);

/// <summary>A friend invite the server has minted; valid until <paramref name="ExpiresAt"/>.</summary>
/// <param name="Code">The code the invitee enters, manually or via the link.</param>
/// <param name="Url">A link onto the site that carries the code; people share this.</param>
/// <param name="ExpiresAt">When the code stops working.</param>
public sealed record FriendInvite(string Code, Uri Url, DateTimeOffset ExpiresAt);

/// <summary>The invite, friends and photo-sign-in endpoints rejected a request.</summary>
/// <param name="error">The error's machine-readable name.</param>
/// <param name="who">Which account the friend request was sent to, or <c>null</c> for calls that don't name one.</param>
/// <param name="statusCode">
/// The HTTP status code, or <c>null</c> when the call never got a response.
/// </param>
public sealed class FriendsException(
    string error,
    string? who = null,
    HttpStatusCode? statusCode = null) : Exception(error)
{
    /// <summary>
    /// Also passed to the base Exception as its Message, so Message and Error always hold the same
    /// text.
    /// </summary>
    public string Error { get; } = error;
    /// <summary>
    /// Null whenever the caller names no account; this type never checks that a name is given for
    /// friend requests.
    /// </summary>
    public string? Who { get; } = who;
    /// <summary>
    /// Null means no HTTP response arrived at all, so callers can tell a dropped connection from a
    /// server rejection by checking for null before reading the code.
    /// </summary>
    public HttpStatusCode? StatusCode { get; } = statusCode;
}
