/*
 * Three pace levels for the garden share: ok, thirsty, or goal reached.
 */
namespace MeldeRio.Windows.Core.Share;

public enum GardenPace
{
    Ok,
    Thirsty,
    Goal,
}
