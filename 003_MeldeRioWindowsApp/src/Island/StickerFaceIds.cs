namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The sticker faces a friend can send (<see cref="PetFaces.StickerFaces"/>, plus <c>hug</c>),
/// each named after its face id; <see cref="StickerStage"/> plays a move for each.
/// </summary>
internal static class StickerFaceIds
{
    public const string FaceLove = "love";
    public const string FaceCheering = "cheering";
    public const string FacePeek = "peek";
    public const string FaceSleepy = "sleepy";
    public const string FaceJump = "jump";
    public const string FaceWink = "wink";
    public const string FaceHug = "hug";
    public const string FaceWave = "wave";
    public const string FaceSit = "sit";
}
