namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// Values of the "type" field of the frames the desktop sends on a LAN connection (snake_case, as the
/// phone's frames <c>pair_claim</c>, <c>hello</c>, <c>auth</c> are spelled).
/// </summary>
internal static class LanFrameTypes
{
    public const string PairAccepted = "pair_accepted";
    public const string PairRejected = "pair_rejected";
    public const string Challenge = "challenge";
    public const string Ready = "ready";
    public const string Pong = "pong";
    public const string Unpaired = "unpaired";
    public const string Error = "error";
    public const string Premium = "premium";
    public const string Message = "message";
}
