using System.Windows.Controls;

namespace MeldeRio.Windows.App.Views;

/// <summary>One island skin tile in the settings, with what is redrawn when the language or the plan changes.</summary>
/// <param name="Pill">The small island picture, dimmed while the skin is locked.</param>
/// <param name="Badge">The premium mark, for skins that need premium; null for the no-skin tile.</param>
internal sealed record SkinTile(string Id, Func<string> Name, Func<string> Sub, RadioButton Button, TextBlock NameText, TextBlock SubText, Border Pill, PremiumBadge? Badge);
