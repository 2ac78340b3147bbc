namespace MeldeRio.Windows.App.Office;

/// <summary>The shortcut text added after a button's accessible name and tooltip.</summary>
internal static class KeyboardText
{
	/// <summary>
	/// The shortcut of a command: a letter (with or without Shift) goes with Ctrl, a named key such
	/// as Delete stands alone.
	/// </summary>
	internal static string First(string keys)
		=> "  " + (keys.Length == 1 || keys.StartsWith("Shift+", StringComparison.Ordinal) ? "Ctrl+" + keys : keys);
}
