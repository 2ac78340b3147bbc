namespace MeldeRio.Windows.App.Island;

/// <summary>Theme resource keys built from a family and a name: <c>Accent.Key("Teal")</c> is the teal accent.</summary>
internal static class CoreUi
{
    /// <summary>Accent brushes, keyed by their own name.</summary>
    public static class Accent
    {
        public static string Key(string name) => name;
    }

    /// <summary>Text brushes: <c>Text</c> followed by the name (<c>TextPrimary</c>).</summary>
    public static class Text
    {
        public static string Key(string name) => "Text" + name;
    }

    /// <summary>Surface brushes: <c>Surface</c> followed by the name (<c>SurfaceOverlay</c>).</summary>
    public static class Surface
    {
        public static string Key(string name) => "Surface" + name;
    }
}
