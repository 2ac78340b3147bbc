namespace MeldeRio.Windows.App.Office;

/// <summary>What sharing needs from the rest of the app: the recipients, sign-in,
/// sending to recipients and sharing a link.</summary>
internal sealed record PdfSharing(
    Func<IReadOnlyList<MeldeRio.Windows.App.Screenshot.CaptureRecipient>> Recipients,
    Func<bool> SignedIn,
    Action SignIn,
    Action<string, IReadOnlyList<MeldeRio.Windows.App.Screenshot.CaptureRecipient>> Send,
    Action<string> ShareLink);
