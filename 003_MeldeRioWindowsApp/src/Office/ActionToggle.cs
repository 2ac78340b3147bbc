using System.Windows.Controls.Primitives;

namespace MeldeRio.Windows.App.Office;

/// <summary>A toggle button that runs an action when clicked.</summary>
internal sealed class ActionToggle : ToggleButton
{
	private readonly Action _action;

	internal ActionToggle(Action action) => _action = action;

	protected override void OnClick()
	{
		base.OnClick();
		_action();
	}
}
