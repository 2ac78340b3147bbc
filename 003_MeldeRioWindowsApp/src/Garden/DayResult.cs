namespace MeldeRio.Windows.App.Garden;

/// <summary>How a closed day read against its goal.</summary>
internal enum DayResult
{
    Bad,
    Fair,
    Good,
}
