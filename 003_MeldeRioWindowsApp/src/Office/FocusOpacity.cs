using System.Globalization;
using System.Windows.Data;

namespace MeldeRio.Windows.App.Office;

/// <summary>The opacity of the files card's focus bar: shown (1) for a set value, hidden (0) otherwise.</summary>
internal sealed class FocusOpacity : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		=> value is null or false || value as string == string.Empty ? 0.0 : 1.0;

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		=> Binding.DoNothing;
}
