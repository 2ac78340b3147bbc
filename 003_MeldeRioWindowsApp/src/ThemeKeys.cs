namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the settings window and the island, and the ids and marks that go with its tiles.</summary>
internal static class ThemeKeys
{
    public const string Accent = "Accent";
    public const string ButtonBackground = "ButtonBackground";
    public const string IslandAccent = "IslandAccent";
    public const string IslandDanger = "IslandDanger";
    public const string IslandFill = "IslandFill";
    public const string IslandFillSecondary = "IslandFillSecondary";
    public const string IslandSegment = "IslandSegment";
    public const string IslandText = "IslandText";
    public const string IslandTextSecondary = "IslandTextSecondary";
    public const string PillAttention = "PillAttention";
    public const string PillAttentionDoing = "PillAttentionDoing";
    public const string PillFacingMe = "PillFacingMe";
    public const string PillFacingMeText = "PillFacingMeText";
    public const string PillNotificationStatus = "PillNotificationStatus";
    public const string PillNotificationStatusError = "PillNotificationStatusError";
    public const string Primary = "Primary";
    public const string PrimaryForeground = "PrimaryForeground";
    public const string SurfaceBad = "SurfaceBad";
    public const string SurfaceGood = "SurfaceGood";
    public const string SurfaceWarn = "SurfaceWarn";
    public const string TextDanger = "TextDanger";
    public const string TextMuted = "TextMuted";
    public const string TextPrimary = "TextPrimary";
    public const string TextSecondary = "TextSecondary";
    public const string TextSuccess = "TextSuccess";
    public const string TextWarn = "TextWarn";
    public const string ThemeTile = "ThemeTile";

    /// <summary>The radio group of the island skin tiles.</summary>
    public const string IslandSkinGroup = "IslandSkinGroup";

    /// <summary>The radio group of the music theme tiles.</summary>
    public const string MusicThemeGroup = "MusicThemeGroup";

    /// <summary>The id of the no-skin tile: the value of IslandSkins.None.</summary>
    public const string SkinDefaultId = "none";

    /// <summary>The music theme a new install starts with, as AppSettings.MusicTheme does: the neon theme.</summary>
    public const string MusicDefaultTheme = Island.OptionsFile.DefaultMusicTheme;
    public const string GlyphStep1 = "1.  ";
    public const string GlyphStep2 = "2.  ";
    public const string GlyphStep3 = "3.  ";
}
