namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// A friend's garden as the friend list shows it: the growth stage and today's pace.
/// </summary>
public sealed record FriendGarden(int Stage, GardenPace Today);
