/*
 * Builds a ToolsHost control from caller-supplied callbacks and a data folder, then attaches PDF
 * sharing and the premium-request callback through property initializers.
 */
using System;
using System.Windows.Controls;

namespace MeldeRio.Windows.App.Office
{
    internal static class ToolsHostFactory
    {
        /// <summary>
        /// The JIT never inlines this method, so it always keeps its own stack frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static UserControl Create(
            Action<string, string> notify,
            Action<string> telemetry,
            string dataFolder,
            PdfSharing sharing,
            Action showPremium)
        {
            // The second constructor argument is always passed as null here.
            return new ToolsHost(notify, null, telemetry, dataFolder)
            {
                PdfSharing = sharing,
                PremiumRequested = showPremium
            };
        }
    }
}
