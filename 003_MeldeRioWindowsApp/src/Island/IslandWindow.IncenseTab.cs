using System;
using System.Globalization;
using System.Windows.Threading;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

// The incense room tab: whether it is offered, its clock, and keeping the
// stage and its timer in step with whether it is shown.
sealed partial class IslandWindow
{
    // Turns the room tab on or off; redraws unless the window is hidden.
    public bool IncenseEnabled { set { _incEnabled = value; if (_mode != IslandMode.Hidden) Render(); } }
    // The origin of this user's share link; the tab is not offered without it.
    public Uri ShareOrigin { set => _shareOrigin = value; }

    // Whether the tab can exist right now. The demo flag always shows it.
    private bool IncenseAvailable => _incDemo || _incEnabled && _share != null && _shareOrigin != null && _friends is { SignedIn: true };

    // The room's clock, corrected for how far this machine runs apart from the
    // server.
    private DateTimeOffset IncNow => DateTimeOffset.UtcNow + _incSkew;

    // Turns the stage and its timer on or off with the tab being shown, and
    // closes the room socket on the tab's way out.
    private void SyncIncense(bool showing)
    {
        // The culture name is compared on each call, so a language change while the tab is shown
        // rebuilds it like a fresh showing.
        var language = CultureInfo.CurrentUICulture.Name;                           // a language change refreshes the tab too
        var wasShowing = _incShowing;
        _incShowing = showing;
        if (showing && (!wasShowing || language != _incLanguage))
        {
            _incLanguage = language;
            IncenseTab.Content = Strings.Incense_Tab;                                // restored on every coming-back
            // The room list reloads when it is missing, last failed, or older than
            // IncenseListFresh; a fresh list is reused.
            if (_incScreen == IncenseScreen.List && (_incRooms == null || _incListFailed || DateTimeOffset.UtcNow - _incListAt >= IncenseListFresh))
                LoadIncenseRoomsAsync();                                             // the way back in reloads a list out of date
            // A user who left inside a room comes back into it, rebuilt and reconnected.
            if (_incScreen == IncenseScreen.Room) { BuildRoom(); ConnectRoom(); }
            else RenderIncense();
        }
        // The socket closes only on the change from shown to hidden, not on every hidden call.
        if (!showing && wasShowing) CloseRoomSocket();

        _rmStage?.SetDark(IslandDark());
        if (_rmStage is { } stage) stage.Running = showing;
        if (showing)
        {
            // The ten-second clock is created once and then only started or stopped, so showing
            // the tab again never adds a second timer.
            _rmClock ??= new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.Normal, (_, _) => OnIncenseClock(), Dispatcher);
            _rmClock.Start();
        }
        else _rmClock?.Stop();
    }
}
