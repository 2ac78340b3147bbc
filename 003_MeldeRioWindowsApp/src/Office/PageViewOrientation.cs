using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace MeldeRio.Windows.App.Office;

/// <summary>How the picture tiles flow: an Orientation as it is, anything else across (Horizontal).</summary>
internal sealed class PageViewOrientation : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		=> value is Orientation orientation ? orientation : Orientation.Horizontal;

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		=> Binding.DoNothing;
}
