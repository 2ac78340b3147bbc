namespace MeldeRio.Windows.App.Island;

/// <summary>Who tapped, as the Treat wall draws them (a squeak, a star, a
/// stamp in Badges). The record is exactly what one sender result carries.</summary>
internal sealed record StickerSender(string Uid, string Name, string Avatar, string Status);
