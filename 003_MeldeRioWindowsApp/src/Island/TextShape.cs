namespace MeldeRio.Windows.App.Island;

/// <summary>How a received text is shown: plain lines, a single web link, or a verification code.</summary>
internal enum TextShape
{
    Lines,
    Link,
    Code,
}
