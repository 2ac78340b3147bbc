namespace MeldeRio.Windows.App.Island;

/// <summary>The pet's mood, chosen by <see cref="PetPolicy"/>.</summary>
internal enum PetMood
{
    Sleeping,
    Resting,
    Listening,
    Working,
    NeedsInput,
    NeedsApproval,
    Happy,
}
