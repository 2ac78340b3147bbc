namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// Messages of the exceptions the LAN WebSocket transport throws.
/// </summary>
internal static class LanErrorMessages
{
    public const string LanBinaryNotSupported = "Binary LAN messages are not supported.";
    public const string LanMessageTooLarge = "The LAN message is too large.";
    public const string LanNonUtf8Message = "The LAN message is not valid UTF-8.";
    public const string LanNoPort = "No LAN port could be opened.";
    public const string LanNoAddress = "This PC has no LAN address a phone could reach.";
}
