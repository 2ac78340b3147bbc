using MeldeRio.Windows.App.Clipboard;

namespace MeldeRio.Windows.Tests.App;

public class LongPressGestureTests
{
    [Fact]
    public void A_held_middle_press_opens_the_menu_and_the_app_never_sees_it()
    {
        var gesture = new LongPressGesture();

        var down = gesture.Down(PressButton.Middle, eligible: true, 100, 100);
        Assert.Equal(new GestureStep(true, Replay.None, LongPressGesture.MiddleHold), down);
        Assert.True(gesture.Elapsed());
        Assert.False(gesture.Elapsed());   // once per hold
        Assert.Equal(new GestureStep(true, Replay.None), gesture.Up(PressButton.Middle));
    }

    [Fact]
    public void A_press_that_was_no_hold_is_handed_back()
    {
        var gesture = new LongPressGesture();

        // Released early: the swallowed down comes back with its up, as a whole click.
        gesture.Down(PressButton.Middle, eligible: true, 0, 0);
        Assert.Equal(new GestureStep(true, Replay.Up), gesture.Up(PressButton.Middle));
        Assert.False(gesture.Elapsed());

        // Moved past the tolerance: a drag, so the down comes back and the up passes.
        gesture.Down(PressButton.Left, eligible: true, 0, 0);
        Assert.Equal(new GestureStep(false), gesture.Move(LongPressGesture.MoveTolerance, 0));
        Assert.Equal(new GestureStep(false, Replay.Down), gesture.Move(0, LongPressGesture.MoveTolerance + 1));
        Assert.Equal(new GestureStep(false), gesture.Up(PressButton.Left));

        // A second down while holding: the first comes back and this one passes.
        gesture.Down(PressButton.Middle, eligible: true, 0, 0);
        Assert.Equal(new GestureStep(false, Replay.Down), gesture.Down(PressButton.Left, eligible: true, 0, 0));
        Assert.False(gesture.Elapsed());
    }

    [Fact]
    public void Only_a_middle_press_or_a_ctrl_left_press_starts_a_hold()
    {
        Assert.True(LongPressGesture.IsCandidate(PressButton.Middle, ctrl: false));
        Assert.True(LongPressGesture.IsCandidate(PressButton.Left, ctrl: true));
        Assert.False(LongPressGesture.IsCandidate(PressButton.Left, ctrl: false));

        var gesture = new LongPressGesture();
        Assert.Equal(new GestureStep(false), gesture.Down(PressButton.Left, eligible: false, 0, 0));
        Assert.False(gesture.Elapsed());
        Assert.Equal(new GestureStep(false), gesture.Up(PressButton.Left));
    }
}
