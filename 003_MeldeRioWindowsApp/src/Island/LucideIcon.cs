namespace MeldeRio.Windows.App.Island;

/// <summary>Stroke path data of icons drawn in code, on a 24 by 24 grid.</summary>
internal static class LucideIcon
{
    public const string Paperclip = "M21.44 11.05l-9.19 9.19a6 6 0 0 1-8.49-8.49l8.57-8.57A4 4 0 1 1 18 8.84l-8.59 8.57a2 2 0 0 1-2.83-2.83l8.49-8.48";
}
