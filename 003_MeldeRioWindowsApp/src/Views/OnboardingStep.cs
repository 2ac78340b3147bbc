using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Views;

/// <summary>What the welcome window shows at start. <see cref="WhatsNew"/> carries the releases
/// since the last version seen, newest first, and that version.</summary>
internal abstract record OnboardingStep
{
    private OnboardingStep() { }

    public sealed record WhatsNew(IReadOnlyList<WhatsNewRelease> Releases, string? From) : OnboardingStep;
}
