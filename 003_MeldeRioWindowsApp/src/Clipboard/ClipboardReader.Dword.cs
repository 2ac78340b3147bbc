namespace MeldeRio.Windows.App.Clipboard;

internal static partial class ClipboardReader
{
    /// <summary>
    /// The little-endian DWORD a format such as CanIncludeInClipboardHistory holds. It arrives as a
    /// stream or a byte array; anything unreadable reads as 1, so the content is kept.
    /// </summary>
    private static int ReadDword(object? data)
    {
        byte[]? bytes = data switch
        {
            byte[] array => array,
            MemoryStream stream => stream.ToArray(),
            _ => null,
        };
        return bytes is { Length: >= 4 } ? System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(bytes) : 1;
    }
}
