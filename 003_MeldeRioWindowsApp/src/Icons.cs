using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App
{
    internal static class Icons
    {
        /// <summary>
        /// Returns a frozen copy so the shared resource can be used across threads and is never
        /// changed by callers.
        /// </summary>
        public static Geometry Get(string name) =>
            (Geometry)((Geometry)Dictionary["Nav" + name]).GetAsFrozen();

        static readonly ResourceDictionary Dictionary = new ResourceDictionary
            { Source = new System.Uri("Icons.xaml", System.UriKind.Relative) };
    }
}
