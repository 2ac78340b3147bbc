namespace MeldeRio.Windows.App.Screenshot;

/// <summary>The picker's row asking the user to sign in, with the button's label.</summary>
internal sealed record PickerSignIn(string Text, string Action);
