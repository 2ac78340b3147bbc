namespace MeldeRio.Windows.App.Island;

/// <summary>What the island is showing, as decided by <see cref="IslandPresenter"/>; each mode maps to one view.</summary>
internal enum IslandMode
{
    Hidden,
    Bar,
    Sessions,
    Music,
    Expanded,
    Permission,
    Question,
    Note,
    Hub,
    Toast,
    Sticker,
    Water,
    RecordSetup,
    Countdown,
    Recording,
    Upload,
}
