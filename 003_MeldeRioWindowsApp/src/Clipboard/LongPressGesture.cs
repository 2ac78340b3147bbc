namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// A long press opens the menu while the foreground app never learns the button
/// went down; <see cref="GestureStep.Replay"/> hands a press that was no hold back to it.
/// </summary>
internal sealed class LongPressGesture
{
    public static readonly TimeSpan MiddleHold = TimeSpan.FromMilliseconds(500);

    public static readonly TimeSpan LeftHold = TimeSpan.FromMilliseconds(500);

    public const int MoveTolerance = 6;

    public PressButton Button { get; private set; }

    private State _state;

    private int _x, _y;

    public static bool IsCandidate(PressButton button, bool ctrl) =>
        button is PressButton.Middle || ctrl;

    /// <summary>Starts a hold when eligible and idle. A repeat down while holding
    /// gives up the hold and replays the swallowed Down.</summary>
    public GestureStep Down(PressButton button, bool eligible, int x, int y)
    {
        // A second down while holding means the first was never a hold; the swallowed down is
        // handed back and this one passes through.
        if (_state is State.Holding)
        {
            _state = State.Idle;
            return new(false, Replay.Down);
        }
        // Fired also refuses a new hold until the matching up returns the state to Idle.
        if (_state is not State.Idle || !eligible)
        {
            return new(false);
        }
        _state = State.Holding;
        Button = button;
        (_x, _y) = (x, y);
        return new(true, Wait: button is PressButton.Middle ? MiddleHold : LeftHold);
    }

    public GestureStep Move(int x, int y)
    {
        // More than MoveTolerance pixels on either axis, measured from the down point, ends the
        // hold.
        if (_state is State.Holding
            && (Math.Abs(x - _x) > MoveTolerance || Math.Abs(y - _y) > MoveTolerance))
        {
            _state = State.Idle;
            return new(false, Replay.Down);   // a drag, not a click
        }
        return new(false);
    }

    public GestureStep Up(PressButton button)
    {
        // Ups of another button, or with nothing pending, pass through untouched.
        if (button != Button || _state is State.Idle)
        {
            return new(false);
        }
        // Released before the threshold: the up is swallowed with a replay so the app sees a whole
        // click. After the menu fired, the up is swallowed with no replay.
        var replay = _state is State.Holding ? Replay.Up : Replay.None;
        _state = State.Idle;
        return new(true, replay);
    }

    /// <summary>The hold threshold elapsed with the button still down — show the menu
    /// once. False when no hold is in progress.</summary>
    public bool Elapsed()
    {
        if (_state is not State.Holding)
        {
            return false;
        }
        _state = State.Fired;
        return true;
    }

    private enum State
    {
        Idle,
        Holding,
        Fired,
    }
}
