namespace MeldeRio.Windows.App.Island;

/// 一个可选皮肤:自己的小人图集(sleepy / neutral / happy…)+ 绾带图 + 这张图里「杯口」在哪。
internal sealed record PetSkin(
    string Id,
    string Name,
    string BandPath,
    double CupLeftX,
    double CupRightX,
    double CupTop);
