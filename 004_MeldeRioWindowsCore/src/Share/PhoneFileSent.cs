namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// "A file (or a batch) was sent."
/// </summary>
/// <param name="Code">The code of what was sent.</param>
/// <param name="Seen">Whether the receiving end already had it in their inbox.</param>
public sealed record PhoneFileSent(string Code, bool Seen) : FriendsMessage;
