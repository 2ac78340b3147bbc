/*
 * Pairs an image's bytes with the content type that describes them, as one immutable record.
 */
namespace MeldeRio.Windows.App.Share;

internal sealed record PreparedImage(byte[] Bytes, string ContentType);
