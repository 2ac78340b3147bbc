using System;

namespace MeldeRio.Windows.App.Garden;

/// <summary>
/// One change to the garden, recorded so it can be synced and replayed.
/// </summary>
internal sealed class GardenOp
{
	/// <summary>The op names WaterGarden records and the relay reads.</summary>
	public const string Close = "drink", Undo = "undrink", Time = "active", Configure = "settings",
		NewDay = "start", Start = "new", Pick = "plant";

	/// <summary>
	/// Each operation gets its own id, so replaying the same operation can be recognised as a
	/// duplicate.
	/// </summary>
	public string Id { get; set; } = Cup.NewId();
	public string Op { get; set; } = "Record";
	public DateOnly? Day { get; set; }
	public Cup? Cup { get; set; }
	public string? CupId { get; set; }
	public int Seconds { get; set; }
	public DateTimeOffset? First { get; set; }
	public GardenSettings? Settings { get; set; }
	public int GoalMl { get; set; }
	public int CupMl { get; set; }
	public string? Species { get; set; }
}
