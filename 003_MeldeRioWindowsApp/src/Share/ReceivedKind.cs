namespace MeldeRio.Windows.App.Share;

/// <summary>What a single received file is, for its preview.</summary>
internal enum ReceivedKind
{
    Other,
    Picture,
    Video,
}
