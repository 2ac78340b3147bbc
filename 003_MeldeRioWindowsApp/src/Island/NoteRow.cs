using System.Windows;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>A sticky note as the view shows it, with its rendered <see cref="Body"/>.</summary>
internal sealed record NoteRow( Note Note, string Title, string Body, string Meta, bool Enabled = true )
{
	/// <summary>When <see langword="true"/> this slot is the locked one and shows that notes are a premium
	/// feature.</summary>
	public bool Locked { get; init; }

	/// <summary>Shown while the note is real; collapsed for the empty slot, so the two never stack in a card.</summary>
	public Visibility CardVisibility => Note is null ? Visibility.Collapsed : Visibility.Visible;

	/// <summary>Shown for the empty slot; an empty slot is the one that opens a new note.</summary>
	public Visibility NewVisibility => Note is null && !Locked ? Visibility.Visible : Visibility.Collapsed;

	/// <summary>Shown for the locked slot.</summary>
	public Visibility LockedVisibility => Locked ? Visibility.Visible : Visibility.Collapsed;

	/// <summary>The caption of the action a note row offers — the premium invite.</summary>
	public string Action => Strings.Bm_GetPremium;

	/// <summary>What a screen reader names the note's button — for the locked slot, that notes are full and the
	/// premium invite; otherwise the note's title.</summary>
	public string AutomationName => Locked ? Strings.Note_Full + "\x2014" + Strings.Bm_GetPremium : Title;
}
