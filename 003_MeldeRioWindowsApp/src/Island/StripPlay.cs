namespace MeldeRio.Windows.App.Island;

/// <summary>How the music stands for the top-bar strip animation.</summary>
internal enum StripPlay
{
    /// <summary>No strip is showing, so nothing has been told yet.</summary>
    Idle,
    Stopped,
    Paused,
    Playing,
}
