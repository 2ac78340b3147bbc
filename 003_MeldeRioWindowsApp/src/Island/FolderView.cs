using System;
using System.Collections.Generic;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>The folder rail — everything it shows, already resolved.</summary>
internal sealed record FolderView(
    string AllLabel,
    System.Windows.Media.Geometry AllGlyph,
    string AllCount,
    IReadOnlyList<FolderEntry> Folders,
    string Selected,
    bool AllSelected)
{
    /// <summary>The chip count under "All".</summary>
    public string? Cap { get; init; }

    /// <summary>True once the cap is reached.</summary>
    public bool CapFull { get; init; }

    /// <summary>True when the "All" count is at the cap.</summary>
    public bool AllCountFull { get; init; }

    /// <summary>The line above the add-board form; may be null.</summary>
    public string? Upsell { get; init; }

    /// <summary>The tip shown once the cap is reached; may be null.</summary>
    public string? FullTip { get; init; }

    /// <summary>The stats expander's state; null hides the expander.</summary>
    public (string Tail, string HowDoesThis, double Progress, bool  IsEmpty)? Meter { get; init; }
}
