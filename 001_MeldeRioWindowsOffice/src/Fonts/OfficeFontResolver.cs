/*
 * Supplies font bytes to PdfSharp. The annotation family maps to a font embedded in this assembly.
 * Other families are looked up by name in the Windows font registry and read from the system fonts
 * folder. EnsureInstalled registers one resolver globally, and ResolveTypeface returns a face name
 * that PdfSharp later passes back to GetFont.
 */
using System.IO;
using Microsoft.Win32;
using PdfSharp.Fonts;

namespace MeldeRio.Windows.Office.Fonts;

sealed class OfficeFontResolver : IFontResolver
{
    private static readonly string FontDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
    private static readonly object Gate = new();
    internal const string AnnotationFamily = "Be Vietnam Pro";
    private const string AnnotationFace = "BeVietnamPro-SemiBold.ttf";

    internal static void EnsureInstalled()
    {
        lock (Gate)
        {
            // ??= under the lock keeps any resolver already assigned, including one set by other
            // code.
            GlobalFontSettings.FontResolver ??= new OfficeFontResolver();
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        if (familyName.Equals(AnnotationFamily, StringComparison.OrdinalIgnoreCase))
        {
            return new FontResolverInfo(AnnotationFace);
        }

        // Installed fonts are looked up in the registry, which exists only on Windows.
        if (!OperatingSystem.IsWindows()) return null;
        // Bold and italic become name suffixes; for example, bold italic Arial is looked up as
        // "Arial Bold Italic".
        var style = (isBold ? " Bold" : string.Empty) + (isItalic ? " Italic" : string.Empty);
        using var registry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
        // A plain request tries the bare family name, then "Regular". Each alias is tried as a
        // TrueType and then an OpenType registry value.
        foreach (var alias in style.Length == 0
            ? new[] { familyName, familyName + " Regular" }
            : new[] { familyName + style })
        {
            foreach (var kind in new[] { "TrueType", "OpenType" })
            {
                if (registry?.GetValue(alias + " (" + kind + ")") is not string file) continue;
                var path = Path.GetFullPath(Path.Combine(FontDirectory, file));
                // The registry value is resolved and accepted only if the file lies directly in
                // the fonts folder. Only its file name is returned, which GetFont then requires.
                if (string.Equals(Path.GetDirectoryName(path), Path.TrimEndingDirectorySeparator(FontDirectory), StringComparison.OrdinalIgnoreCase) &&
                    File.Exists(path))
                {
                    return new FontResolverInfo(Path.GetFileName(path));
                }
            }
        }
        return null;
    }

    public byte[] GetFont(string faceName)
    {
        if (faceName == AnnotationFace)
        {
            using var stream = typeof(OfficeFontResolver).Assembly.GetManifestResourceStream(
                "MeldeRio.Windows.Office.Fonts.BeVietnamPro-SemiBold.ttf")
                ?? throw new InvalidOperationException("The embedded annotation font is missing.");
            using var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }

        // Only a bare file name is accepted, so a face name cannot point outside the fonts folder.
        if (Path.GetFileName(faceName) != faceName)
        {
            throw new ArgumentException("Expected a Windows font file name.", nameof(faceName));
        }
        return File.ReadAllBytes(Path.Combine(FontDirectory, faceName));
    }
}
