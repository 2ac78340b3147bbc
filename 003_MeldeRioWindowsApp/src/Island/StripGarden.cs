namespace MeldeRio.Windows.App.Island;

/// <summary>The garden button on the top-bar strip.</summary>
internal enum StripGarden
{
    /// <summary>No garden: no button.</summary>
    Hidden,

    /// <summary>The garden is on.</summary>
    On,

    /// <summary>The garden was never set up; a click opens it.</summary>
    New,

    /// <summary>The garden is switched off; a click turns it on.</summary>
    Off,
}
