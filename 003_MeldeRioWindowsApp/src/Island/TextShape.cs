namespace MeldeRio.Windows.App.Island;

/// <summary>How a received text is shown: as lines, as one link, or as a verification code.</summary>
internal enum TextShape
{
    Lines,
    Link,
    Code,
}
