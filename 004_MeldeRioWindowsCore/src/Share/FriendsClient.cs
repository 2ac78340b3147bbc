using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Share;

/// The signaling socket a desk keeps open while the app is running.
///
/// Carries friend presence, stickers, nudges, story comments, file offers and
/// session sharing. It reconnects with back-off on its own, keeps the link
/// alive with its own ping frames, and opens it under the share client's
/// bearer token.
///
/// Decoding is tolerant: frames that do not parse are dropped rather than
/// taking out the link.
public sealed partial class FriendsClient : IAsyncDisposable {

  public FriendsClient(ShareClient share, Uri shareOrigin, TimeProvider time) {
    this._share = share; this._origin = shareOrigin; this._time = time;
    this._sendGate = new SemaphoreSlim(1, 1);
    this.Backoff = FirstRetry;
  }

  /// One server frame as a UI consumer needs it. Fires on the receive task.
  public event Action<FriendsMessage>? Received;

  /// True from hello to disconnect. Fires on the receive task.
  public event Action<bool>? ConnectionChanged;

  public bool Connected { get; private set; }

  /// The (appId, token) announced after each hello. Null until set.
  public (string AppId, string Token)? Device { get; set; }

  /// What the next retry will wait; back to the first retry after each hello.
  internal TimeSpan Backoff { get; private set; }

  private const int MaxFrame = 1 << 20;
  private static readonly TimeSpan PingEvery = TimeSpan.FromSeconds(45);
  private static readonly TimeSpan FirstRetry = TimeSpan.FromSeconds(1);
  private static readonly TimeSpan LastRetry = TimeSpan.FromMinutes(5);

  // The sticker face that marks a nudge rather than a picture sticker.
  public const string NudgeFace = "water";

  private ShareClient _share;
  private Uri _origin;
  private TimeProvider _time;
  private readonly SemaphoreSlim _sendGate;
  private CancellationTokenSource? _run;
  private Task? _loop;
  private ClientWebSocket? _socket;
  private bool _active;

  public void Start() {
    // Start is a no-op while a run exists, and StopAsync clears the run, so the client can be
    // started again after it has been stopped.
    if (this._run != null) return;
    var run = new CancellationTokenSource();
    this._run = run;
    this._loop = Task.Run(() => this.RunAsync(run.Token));
  }

  public async Task StopAsync() {
    // The run is captured and cleared before the first await, so a second caller finds it null and
    // returns at once without waiting for the first caller to finish.
    var run = this._run;                       // once, whoever gets here first
    if (run == null) return;
    this._run = null;
    await run.CancelAsync().ConfigureAwait(false);
    try { await (this._loop ?? Task.CompletedTask).ConfigureAwait(false); }
    catch (OperationCanceledException) { }
    run.Dispose();
  }

  public ValueTask DisposeAsync() => new(this.StopAsync());

  // --- sending ----------------------------------------------------------

  public Task SendStickerAsync(string to, string pet, string face) =>
    this.SendAsync(new { type = "sticker", to, pet, face });

  /// Sends the garden snapshot, flagged with `off`.
  public Task SendGardenAsync(GardenSnapshot garden, bool off = false) =>
    this.SendAsync(new { type = "garden", garden = GardenJson(garden), off });

  public Task VisitAsync(string uid) => this.SendAsync(new { type = "visit", uid });

  public Task NudgeAsync(string to, string pet) =>
    this.SendAsync(new { type = "nudge", to, pet });

  public static object? GardenJson(GardenSnapshot garden) =>
    garden == null ? (object?)null :
    new { plots = garden.Plots.Select(p => new { state = p.State, stage = p.Stage, wilt = p.Wilt, species = p.Species }),
          current = garden.Current, pace = PaceName(garden.Today), since = garden.Since.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture), ground = garden.Ground };

  // `claim` and `ops` are serialized as given.
  public Task SendGardenSyncAsync(string day, string device, object claim, object? ops) =>
    this.SendAsync(new { type = "gardensync", day, device, claim, ops });

  /// Sets this account's status line.
  public Task SetStatusAsync(string? text) =>
    this.SendAsync(new { type = "status", text });

  public Task AskCommentsAsync(string uid) => this.SendAsync(new { type = "askcomments", uid });

  public Task CommentAsync(string uid, string text, string nonce) =>
    this.SendAsync(new { type = "comment", uid, text, nonce });

  public Task UncommentAsync(string uid, long id) => this.SendAsync(new { type = "uncomment", uid, id });

  public Task SendFileAsync(string to, string code) => this.SendAsync(new { type = "file", to, code });

  public Task SendToPhoneAsync(string? code) => this.SendAsync(new { type = "toPhone", code });

  /// Flips session sharing. Remembered so a reconnect restates it.
  public Task SetActiveAsync(bool active) {
    this._active = active;
    // Session sharing travels as "on" or "off". SetShowActiveAsync below uses the same frame type
    // but sends a JSON boolean.
    return this.SendAsync(new { type = "active", active = active ? "on" : "off" });
  }

  /// Sends the show flag as a boolean in the same frame type as the sharing flag.
  public Task SetShowActiveAsync(bool show) =>
    this.SendAsync(new { type = "active", active = show });

  public Task AskActiveAsync() => this.SendAsync(new { type = "asksactive" });

  // --- transport --------------------------------------------------------

  /// Forever, with back-off, until stopped. A refused connection waits the
  /// longest retry.
  private async Task RunAsync(CancellationToken stop) {
    while (!stop.IsCancellationRequested) {
      var refused = false;
      try { refused = await this.ConnectOnceAsync(stop).ConfigureAwait(false); }
      catch (OperationCanceledException) when (stop.IsCancellationRequested) { break; }
      catch (Exception) { /* dropped; keep retrying */ }
      finally { this.SetConnected(false); }

      // A refused connection always waits LastRetry, but Backoff still doubles. Starting from one
      // second, the waits run 1, 2, 4 … 256 and then stay at 300 seconds, because Min caps the
      // doubling at LastRetry.
      var wait = refused ? LastRetry : this.Backoff;
      this.Backoff = TimeSpan.FromTicks(
          Math.Min(this.Backoff.Ticks * 2, LastRetry.Ticks));
      // Delays through the injected TimeProvider, so a fake clock can drive the retry timing in
      // tests.
      try { await Task.Delay(wait, this._time, stop).ConfigureAwait(false); }
      catch (OperationCanceledException) { break; }
    }
  }

  /// One socket from open to drop. `true` when the backend refused the
  /// connection (forbidden or too many requests) rather than failing it.
  private async Task<bool> ConnectOnceAsync(CancellationToken stop) {
    using var socket = new ClientWebSocket();
    // The status code is read on a failed upgrade; keep-alive is left to the
    // ping frames.
    socket.Options.CollectHttpResponseDetails = true;
    // Zero turns off the socket's own keep-alive, leaving PingAsync as the only keep-alive
    // traffic.
    socket.Options.KeepAliveInterval = TimeSpan.Zero;
    socket.Options.SetRequestHeader("Authorization", "Bearer " + await this._share.GetTokenAsync(stop).ConfigureAwait(false));

    // The relative "ws" replaces the origin's last path segment unless the origin ends with a
    // slash. The scheme follows the origin: https maps to wss, and anything else maps to ws.
    var url = new UriBuilder(new Uri(this._origin, "ws")) {
      Scheme = this._origin.Scheme == "https" ? "wss" : "ws",
    }.Uri;
    try { await socket.ConnectAsync(url, stop).ConfigureAwait(false); }
    catch (WebSocketException) {
      switch (socket.HttpStatusCode) {
        // A token the backend will not take is the wrong thing to keep: fetch
        // a fresh one rather than retrying forever on a dead bearer.
        case System.Net.HttpStatusCode.Unauthorized: this._share.ForgetToken(); throw;
        // Refused outright; retried only after the longest wait.
        case System.Net.HttpStatusCode.Forbidden: case System.Net.HttpStatusCode.TooManyRequests: return true;
        default: throw;
      }
    }
    // Published only after the upgrade succeeds. Until then SendTextAsync finds no socket and
    // drops the frame, so nothing sent while disconnected is queued.
    this._socket = socket;

    // Linked to stop so that either stopping the client or leaving this socket ends the ping loop.
    using var pings = CancellationTokenSource.CreateLinkedTokenSource(stop);
    var pinger = this.PingAsync(pings.Token);
    try {
      await this.ReceiveAsync(socket, stop).ConfigureAwait(false);
    }
    finally {
      // Cleared before the pinger is awaited, so no send can start on a socket that the using
      // declaration is about to dispose.
      this._socket = null;
      await pings.CancelAsync().ConfigureAwait(false);
      // The pinger catches its own cancellation, so awaiting it here does not throw on a normal
      // teardown.
      await pinger.ConfigureAwait(false);
    }
    return false;
  }

  /// Reads complete frames, assembling the fragments the transport splits a
  /// large snapshot into, and raises each one decoded.
  private async Task ReceiveAsync(ClientWebSocket socket, CancellationToken stop) {
    var buffer = new byte[16 * 1024];
    using var frame = new MemoryStream();
    while (socket.State == WebSocketState.Open) {
      var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop).ConfigureAwait(false);
      if (result.MessageType == WebSocketMessageType.Close) {
        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure,
            null, CancellationToken.None).ConfigureAwait(false);
        return;
      }
      frame.Write(buffer, 0, result.Count);
      // Checked after each fragment is appended, so a message is cut off at 1 MiB (1 << 20 bytes)
      // before it is complete; the throw ends this socket and the run loop reconnects.
      if (frame.Length > MaxFrame) throw new IOException("Frame too large.");
      if (!result.EndOfMessage) continue;

      // GetBuffer exposes the stream's whole backing array, so only the first Length bytes are
      // decoded; SetLength(0) below reuses that array for the next message.
      var raw = Encoding.UTF8.GetString(frame.GetBuffer(), 0, (int)frame.Length);
      frame.SetLength(0);
      var message = Parse(raw);
      if (message == null) continue;            // unknown or malformed: ignored
      // A hello opens each connection, so the back-off, the connected flag, the sharing flag and
      // the device are all restated for every socket, not only the first one.
      if (message is FriendsHello) {
        // A fresh hello: reset the back-off and restate the sharing flag and
        // the device.
        this.Backoff = FirstRetry;
        this.SetConnected(true);
        // Sent before Received fires, so the backend sees the remembered sharing flag before any
        // UI handler can send something of its own.
        await this.SendAsync(new { type = "active", active = this._active ? "on" : "off" }).ConfigureAwait(false);
        if (this.Device is { } device)
          await this.SendAsync(new { type = "helloDevice", appId = device.AppId, token = device.Token }).ConfigureAwait(false);
      }
      this.Received?.Invoke(message);
    }
  }

  /// Keeps a NAT between this desk and the backend from forgetting the flow.
  private async Task PingAsync(CancellationToken stop) {
    try {
      while (true) {
        await Task.Delay(PingEvery, this._time, stop).ConfigureAwait(false);
        await this.SendTextAsync("ping").ConfigureAwait(false);
      }
    }
    catch (OperationCanceledException) { /* torn down with the socket */ }
  }

  private Task SendAsync(object frame) => this.SendTextAsync(JsonSerializer.Serialize(frame));

  private async Task SendTextAsync(string text) {
    var socket = this._socket;
    // Frames are dropped silently when there is no open socket. Callers get a completed task
    // either way and cannot tell whether the frame was sent.
    if (socket == null || socket.State != WebSocketState.Open) return;
    // ClientWebSocket allows only one send in flight at a time. Pings, hello replies and caller
    // sends all pass through this gate one by one.
    await this._sendGate.WaitAsync().ConfigureAwait(false);
    try {
      await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)),
          WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
    }
    // The receive loop is already tearing the socket down; whatever survives
    // of the frame is none of this caller's business.
    catch (Exception e) when (e is WebSocketException or ObjectDisposedException or InvalidOperationException) { return; }
    finally {
      this._sendGate.Release();
    }
  }

  private void SetConnected(bool connected) {
    if (this.Connected == connected) return;
    this.Connected = connected;
    this.ConnectionChanged?.Invoke(connected);
  }

  // --- decoding ----------------------------------------------------------

  private static StoryOpened? Opened(JsonElement o) {
    var from = Str(o, "from");
    var at = Time(o, "at");
    return from != null && at is { } ok ? new StoryOpened(from, ok) : null;
  }

  private static StoryComment? Comment(JsonElement c) {
    if (Long(c, "id") is not { } id) return null;
    var from = Str(c, "from");
    var text = Str(c, "text");
    // An empty comment text is treated the same as a missing one, and the whole comment is
    // dropped.
    if (from == null || text == null || text.Length == 0 || Time(c, "at") is not { } at) return null;
    return new StoryComment(id, from, Str(c, "appId"), Str(c, "displayName"), text, at, Long(c, "photoAt") ?? 0);
  }

  /// A numeric field read as an int64; null when absent or not one.
  private static long? Long(JsonElement e, string name) =>
    e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) &&
    v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var n) ? n : null;

  internal static FriendInfo? Friend(JsonElement f) {
    var uid = Str(f, "from");
    return uid == null ? null : new FriendInfo(uid, Str(f, "appId"), Str(f, "displayName"),
      Str(f, "status"), Time(f, "lastActiveAt"), Bool(f, "phone"), Bool(f, "active"), Garden(f));
  }

  private static FriendGarden? Garden(JsonElement f) =>
    f.ValueKind == JsonValueKind.Object && f.TryGetProperty("garden", out var g) &&
    Int(g, "stage") is { } c && Pace(Str(g, "pace")) is { } p ? new FriendGarden(c, p) : null;

  /// The garden snapshot on `f`, or null when any of it does not hold.
  private static GardenSnapshot? Snapshot(JsonElement f) {
    if (!f.TryGetProperty("garden", out var g) ||
        Int(g, "current") is not { } current || Pace(Str(g, "pace")) is not { } pace ||
        !DateOnly.TryParseExact(Str(g, "since"), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var since)) return null;
    // Failing plots are mapped to null first so that the check below can reject the whole snapshot
    // rather than silently dropping single plots.
    var plots = Array(g, "plots").Select(p => {
      if (Str(p, "state") is not { } state || Int(p, "stage") is not { } stage ||
          Int(p, "wilt") is not { } wilt) return null;
      return new GardenPlotView(state, stage, wilt, Str(p, "species") ?? "");
    }).ToList();
    // All-or-nothing: one bad plot, an empty grid, or current beyond the last plot rejects the
    // whole snapshot. A negative current is not rejected here.
    return plots.Count > 0 && current < plots.Count && plots.All(p => p != null)
      ? new GardenSnapshot(plots.Cast<GardenPlotView>().ToList(), current, pace, since,
          Str(g, "ground") ?? "")
      : null;
  }

  private static GardenPace? Pace(string? name) =>
    name == "ok" ? GardenPace.Ok : name == "thirsty" ? GardenPace.Thirsty :
    name == "goal" ? GardenPace.Goal : null;

  /// <summary>
  /// Any value that is neither Thirsty nor Goal is sent as "ok".
  /// </summary>
  private static string PaceName(GardenPace pace) => pace switch {
    GardenPace.Thirsty => "thirsty", GardenPace.Goal => "goal", _ => "ok",
  };

  private static int? Int(JsonElement e, string name) =>
    e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) &&
    v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var n) ? n : null;

  /// <summary>
  /// Only a JSON true counts as true. A missing field, false, or a non-boolean value all read as
  /// false.
  /// </summary>
  private static bool Bool(JsonElement e, string name) =>
    e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) &&
    v.ValueKind == JsonValueKind.True;

  private static FriendSticker? Sticker(JsonElement s) =>
    Str(s, "pet") is { } pet && Str(s, "face") is { } face
      ? new FriendSticker(pet, face, Time(s, "at") ?? DateTimeOffset.UtcNow)
      : null;

  private static FriendFileOffer? File(JsonElement f) {
    var code = Str(f, "code");
    var from = Str(f, "from");
    if (code == null || from == null || Time(f, "at") is not { } at) return null;
    return new FriendFileOffer(from, code, Str(f, "appId") ?? "file",
        f.TryGetProperty("size", out var sz) && sz.ValueKind == JsonValueKind.Number &&
          sz.TryGetInt64(out var n) ? n : 0,
        at, Str(f, "target") == "text");
  }

  private static string? Str(JsonElement e, string name) =>
    e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) &&
    v.ValueKind == JsonValueKind.String ? v.GetString() : null;

  private static DateTimeOffset? Time(JsonElement e, string name) {
    // Values that FromUnixTimeMilliseconds would throw on return null instead, so a bad timestamp
    // only drops its field.
    if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out var v) ||
        v.ValueKind != JsonValueKind.Number || !v.TryGetInt64(out var ms) ||
        ms < DateTimeOffset.MinValue.ToUnixTimeMilliseconds() ||
        ms > DateTimeOffset.MaxValue.ToUnixTimeMilliseconds()) return null;
    return DateTimeOffset.FromUnixTimeMilliseconds(ms);
  }

  /// The array at `name`, empty when it is absent or not an array.
  private static IEnumerable<JsonElement> Array(JsonElement e, string name) =>
    e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) &&
      v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : [];
}
