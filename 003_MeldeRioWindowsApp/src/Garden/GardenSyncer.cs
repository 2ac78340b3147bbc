/*
 * Keeps one device's garden in step with the relay. Every garden change triggers Offer, which
 * sends the pending ops and a claim only when syncing is on and the relay is connected. Relay
 * state at a revision no older than the last adopted one is read through GardenWire and handed to
 * WaterGarden.Adopt. _sent, _sentDay and _rev describe the current connection, so a hello resets
 * all three and sends at once.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Garden;

/// <summary>
/// Speaks the garden protocol for one device. Knows the relay connection only through the two
/// members it is handed, and the garden only through WaterGarden.
/// </summary>
internal sealed class GardenSyncer
{
    private readonly WaterGarden _garden;
    private readonly Func<bool> _connected;
    private readonly Func<string, string, object?, object?, Task> _send;
    private readonly ICompanionLog _log;
    /// <summary>
    /// Ids of pending ops already sent on this connection. Ids the relay acknowledges are removed
    /// again.
    /// </summary>
    private readonly HashSet<string> _sent = [];
    private DateOnly? _sentDay;
    /// <summary>
    /// -1 lets the first state after a reset through, since every revision of -1 or more passes the
    /// filter in OnMessage.
    /// </summary>
    private long _rev = -1;

    /// <summary>The log event for a relay garden that does not read.</summary>
    private const string GardenSyncError = nameof(GardenSyncError);

    public GardenSyncer(
        WaterGarden garden,
        Func<bool> connected,
        Func<string, string, object?, object?, Task> send,
        ICompanionLog log)
    {
        _garden = garden;
        _connected = connected;
        _send = send;
        _log = log;

        garden.Changed += Offer;
    }

    public void SetSignedIn(bool signedIn)
    {
        _garden.Syncing = signedIn;
    }

    public void OnMessage(FriendsMessage message)
    {
        switch (message)
        {
            case FriendsHello:
                // A fresh connection: forget what was sent, so the next send carries every
                // pending op again.
                _sent.Clear();
                _sentDay = null;
                _rev = -1;
                Send();
                break;
            case GardenStateReceived r when r.Rev >= _rev:
                GardenData? remote = null;
                if (r.Garden is not null)
                {
                    using var doc = JsonDocument.Parse(r.Garden);
                    remote = GardenWire.TryRead(doc.RootElement);
                    if (remote is null)
                    {
                        _log.Warn(GardenSyncError);
                        // Leaves _rev and _sent untouched, so a readable state at the same
                        // revision is still accepted later.
                        break;
                    }
                }
                _rev = r.Rev;
                _sent.ExceptWith(r.Acked);
                _garden.Adopt(remote, r.Uid, [.. r.Acked], DateTime.Now);
                break;
        }
    }

    private void Offer()
    {
        if (!_garden.Syncing || !_connected()) return;
        var d = _garden.Data;
        // Skips sending only when every pending op has gone out, it went out in the current garden
        // day, and the garden is either tied or not yet set up.
        if (d.Pending.All(p => _sent.Contains(p.Id)) && _sentDay == Today() && (_garden.Tied || !d.SetUp))
            return;
        Send();
    }

    private void Send()
    {
        if (!_garden.Syncing || !_connected()) return;
        var claim = _garden.TakeClaim();
        var d = _garden.Data;
        var ops = new JsonArray(d.Pending.Select(p => (JsonNode)GardenWire.Op(p)).ToArray());
        _sent.UnionWith(d.Pending.Select(p => p.Id));
        _sentDay = Today();
        // The task is discarded, so ops are marked as sent before delivery; a failed send leaves
        // them in _sent until the next hello clears it.
        _ = _send(_sentDay.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), d.Device, claim, ops);
    }

    private DateOnly Today() => GardenPolicy.DayOf(DateTime.Now, _garden.Settings.DayStartHour);
}
