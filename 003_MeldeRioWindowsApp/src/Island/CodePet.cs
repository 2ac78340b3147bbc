namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The sticker faces a friend can send (<see cref="PetFaces.StickerFaces"/>, plus <c>hug</c>),
/// under the names of the moves <see cref="StickerStage"/> plays for them.
/// </summary>
internal static class CodePet
{
    public const string FaceLove = "love";
    public const string FaceHappy = "cheering";
    public const string FaceShy = "peek";
    public const string FaceSleepy = "sleepy";
    public const string FaceSurprised = "jump";
    public const string FaceKiss = "wink";
    public const string FaceApology = "hug";
    public const string FaceWave = "wave";
    public const string FaceThinking = "sit";
}
