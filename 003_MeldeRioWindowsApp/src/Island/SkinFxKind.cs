namespace MeldeRio.Windows.App.Island;

/// <summary>The kinds of moving lights a skin lays over its picture.</summary>
internal enum SkinFxKind
{
    Mote,
    Glint,
    Cloud,
    Star,
    Glow,
}
