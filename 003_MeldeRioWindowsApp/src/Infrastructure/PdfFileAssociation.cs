using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// Offers MeldeRio in "Open with" for PDF files, per user under HKCU\Software\Classes: a ProgID
/// whose open command passes the file to the app, listed in .pdf's OpenWithProgids. The user's
/// default PDF app is left alone.
/// </summary>
internal sealed class PdfFileAssociation
{
    private const string ClassesKeyPath = @"Software\Classes";
    private const string DefaultProgId = "MeldeRio.Windows.pdf";
    private const string Extension = ".pdf";
    private const int ShcneAssocChanged = 0x08000000;

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags, nint item1, nint item2);

    private readonly RegistryKey _root;
    private readonly string _progId;
    private readonly string _executablePath;

    public PdfFileAssociation(RegistryKey root, string progId, string executablePath)
    {
        _root = root;
        _progId = progId;
        _executablePath = executablePath;
    }

    public static PdfFileAssociation ForCurrentUser() => new(
        Registry.CurrentUser,
        DefaultProgId,
        Environment.ProcessPath ?? throw new InvalidOperationException("Environment.ProcessPath is unavailable for the PDF association."));

    /// <summary>The path is quoted so a path with spaces stays one argument, and so is the file.</summary>
    private string Command => $"\"{_executablePath}\" \"%1\"";

    public void Register()
    {
        using (var progId = _root.CreateSubKey($@"{ClassesKeyPath}\{_progId}"))
        {
            progId.SetValue(string.Empty, "PDF");
            using var icon = progId.CreateSubKey("DefaultIcon");
            icon.SetValue(string.Empty, $"\"{_executablePath}\",0");
            using var command = progId.CreateSubKey(@"shell\open\command");
            // Rewritten only when it differs, so a start after an update moves it to the new path
            // without telling the shell each time.
            if (command.GetValue(string.Empty) as string == Command) return;
            command.SetValue(string.Empty, Command);
        }
        using (var openWith = _root.CreateSubKey($@"{ClassesKeyPath}\{Extension}\OpenWithProgids"))
        {
            openWith.SetValue(_progId, Array.Empty<byte>(), RegistryValueKind.None);
        }
        SHChangeNotify(ShcneAssocChanged, 0, 0, 0);
    }

    public void Unregister()
    {
        _root.DeleteSubKeyTree($@"{ClassesKeyPath}\{_progId}", throwOnMissingSubKey: false);
        using (var openWith = _root.OpenSubKey($@"{ClassesKeyPath}\{Extension}\OpenWithProgids", writable: true))
        {
            openWith?.DeleteValue(_progId, throwOnMissingValue: false);
        }
        SHChangeNotify(ShcneAssocChanged, 0, 0, 0);
    }
}
