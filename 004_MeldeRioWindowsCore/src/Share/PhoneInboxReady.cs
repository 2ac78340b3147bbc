namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Tells a device that it has received new items.
/// </summary>
/// <param name="Id">The user who received.</param>
/// <param name="Device">Which device received.</param>
/// <param name="From">The sender.</param>
/// <param name="Count">How many items arrived.</param>
public sealed record PhoneInboxReady(string Id, string Device, string From, int Count) : FriendsMessage;
