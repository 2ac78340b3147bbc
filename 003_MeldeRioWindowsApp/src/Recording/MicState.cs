namespace MeldeRio.Windows.App.Recording;

/// <summary>Whether the microphone can be recorded: usable, missing, or refused by Windows' privacy settings.</summary>
internal enum MicState
{
    Ok,
    NoDevice,
    Blocked,
}
