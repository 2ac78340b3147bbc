using System.Windows.Controls;
using MeldeRio.Windows.App.Island;

namespace MeldeRio.Windows.App.Views;

/// <summary>One music theme tile in the settings: its theme, its button, the small island drawn in it and its texts.</summary>
/// <param name="Dots">The colour dots, for themes that take the picked colours; otherwise null.</param>
internal sealed record ThemeTile(MusicTheme Theme, RadioButton Button, MusicFx Fx, Grid Island, TextBlock Name, TextBlock Sub, StackPanel? Dots);
