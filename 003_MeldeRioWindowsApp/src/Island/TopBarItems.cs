namespace MeldeRio.Windows.App.Island;

/// <summary>上方胶囊条各项的开关 + 状态。</summary>
internal sealed record TopBarItems(
    bool Clipboard, bool Screenshot, bool Record, bool Note, bool Hub,
    bool Recording, int Waiting, bool HubOpen,
    bool Water, int WaterMl, int GoalMl, int CupMl,
    string ScreenshotKeys, string RecordKeys, bool IslandLight,
    StripGarden Garden = StripGarden.Hidden,
    string? UpdateVersion = null, int? UpdateProgress = null, bool UpdateFailed = false,
    bool Phone = false,
    IReadOnlyList<BluetoothBattery>? Batteries = null);
