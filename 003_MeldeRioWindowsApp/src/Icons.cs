/*
 * Holds the icon name constants and looks up each icon's geometry in Icons.xaml under its name
 * with a "Nav" prefix.
 */
using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App
{
    internal static class Icons
    {
        public const string Check = "Check";
        public const string Copy = "Copy";
        public const string Listen = "Listen";
        public const string Remove = "Remove";
        public const string Snap = "Snap";
        public const string Play = "Play";
        public const string Pause = "Pause";

        /// <summary>Names of the text icons.</summary>
        public static class Name
        {
            public const string TextAlignLeft = "TextAlignLeft";
        }

        /// <summary>
        /// For example, Get("Play") reads the key "NavPlay". It returns a frozen copy, which WPF
        /// lets callers share across threads.
        /// </summary>
        public static Geometry Get(string name) =>
            (Geometry)((Geometry)Dictionary["Nav" + name]).GetAsFrozen();

        /// <summary>
        /// Loaded once, when the class is first initialized, from the relative Icons.xaml resource.
        /// </summary>
        static readonly ResourceDictionary Dictionary = new ResourceDictionary
            { Source = new System.Uri("Icons.xaml", System.UriKind.Relative) };
    }
}
