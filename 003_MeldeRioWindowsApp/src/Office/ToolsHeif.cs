using System;
using System.Linq;
using Windows.Graphics.Imaging;

namespace MeldeRio.Windows.App.Office;

// Whether one of the installed imaging decoders lists the HEIF extension.
static class ToolsHeif
{
    internal static bool Readable
    {
        get
        {
            try
            {
                // Any one codec listing the extension is enough, whatever its other extensions.
                return BitmapDecoder.GetDecoderInformationEnumerator()
                    .Any(codec => codec.FileExtensions.Any(e => e.Equals(pelbera.byw.dc(), StringComparison.OrdinalIgnoreCase)));
            }
            // When the decoder list cannot be read, the drop is not refused.
            catch (System.Runtime.InteropServices.COMException) { return true; }
        }
    }
}
