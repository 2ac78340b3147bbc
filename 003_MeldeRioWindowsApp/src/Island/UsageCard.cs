using System.Windows;

namespace MeldeRio.Windows.App.Island;

/// <summary>How much of one account's allowance is used.</summary>
internal sealed record UsageCard( string Agent, string Name, string Note, IReadOnlyList<UsageGauge> Gauges )
{
	/// <summary>Shown under <see cref="Name"/> while the account has a note.</summary>
	public Visibility NoteVisibility => Note.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

	/// <summary>The account's name, then its note when it has one.</summary>
	public override string ToString() => Note.Length > 0 ? Name + "\x2014" + Note : Name;
}
