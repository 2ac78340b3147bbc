/*
 * Describes a global hotkey as Win32 modifier flags plus a virtual-key code. FromKey builds one
 * from a WPF key event, IsValid adds the modifier rule, and Label renders the combination for
 * display.
 */
using System.Windows.Input;

namespace MeldeRio.Windows.App.Screenshot;

internal readonly record struct HotkeySpec(uint Modifiers, uint VirtualKey)
{
    public const uint ModAlt = 0x0001;
    public const uint ModControl = 0x0002;
    public const uint ModShift = 0x0004;
    public const uint ModNoRepeat = 0x4000;
    public const uint VkPrintScreen = 0x2C;

    public static HotkeySpec Default => new(0, VkPrintScreen);

    public static HotkeySpec RecordingDefault => new(ModControl | ModAlt, 0x52); // Ctrl+Alt+R
    /// <summary>
    /// A key with no modifier passes only if it is standalone: (0, 0x41) fails, while (0, 0x70) and
    /// Default pass.
    /// </summary>
    public bool IsValid => IsRealKey(VirtualKey) && (Modifiers != 0 || IsStandalone(VirtualKey));
    public string Label => string.Join(" + ", Parts());

    public static HotkeySpec? FromKey(Key key, ModifierKeys modifiers)
    {
        var vk = (uint)KeyInterop.VirtualKeyFromKey(key);
        var mods = (modifiers.HasFlag(ModifierKeys.Control) ? ModControl : 0) |
                   (modifiers.HasFlag(ModifierKeys.Alt) ? ModAlt : 0) |
                   (modifiers.HasFlag(ModifierKeys.Shift) ? ModShift : 0);
        var spec = new HotkeySpec(mods, vk);
        // Ordinary keys with no modifier are still returned here, so callers need IsValid to
        // reject them.
        return IsRealKey(vk) ? spec : null;
    }

    private static bool IsRealKey(uint vk) =>
        vk is not (0 or 0x10 or 0x11 or 0x12 or 0x1B or 0x5B or 0x5C or
            0xA0 or 0xA1 or 0xA2 or 0xA3 or 0xA4 or 0xA5);

    // Keys safe to claim without a modifier: PrintScreen and any F-key.
    private static bool IsStandalone(uint vk) => vk == VkPrintScreen || vk is >= 0x70 and <= 0x87;

    private static string KeyName(uint vk) => vk switch
    {
        >= 0x70 and <= 0x87 => $"F{vk - 0x6F}",
        >= 'A' and <= 'Z' or >= '0' and <= '9' => ((char)vk).ToString(),
        VkPrintScreen => "PrtSc",
        _ => KeyInterop.KeyFromVirtualKey((int)vk).ToString()
    };

    private IEnumerable<string> Parts()
    {
        // Modifiers always come out in Ctrl, Alt, Shift order, so RecordingDefault reads "Ctrl +
        // Alt + R".
        if ((Modifiers & ModControl) != 0) yield return "Ctrl";
        if ((Modifiers & ModAlt) != 0) yield return "Alt";
        if ((Modifiers & ModShift) != 0) yield return "Shift";
        yield return KeyName(VirtualKey);
    }
}
