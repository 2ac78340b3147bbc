using System.Text.Json;

namespace MeldeRio.Windows.Core.Share;

/// The server's half of the socket vocabulary. Every server frame is a JSON
/// object whose "type" names it, as the client's own frames do; times are
/// epoch milliseconds and friends, comments, stickers and file offers use the
/// shapes the helpers in FriendsClient read.
public sealed partial class FriendsClient {

  /// One server text frame as its message; null for "pong", text that is not
  /// JSON, an unknown type or a frame missing what its message needs.
  internal static FriendsMessage? Parse(string raw) {
    if (raw == "pong") return null;
    try {
      using var doc = JsonDocument.Parse(raw);
      var f = doc.RootElement;
      return Str(f, "type") switch {
        "hello" => Hello(f),
        "sticker" => Str(f, "from") is { } from && Sticker(f) is { } sticker ? new StickerReceived(from, sticker) : null,
        "opened" => Opened(f),
        "status" => Str(f, "uid") is { } uid
          ? new StatusChanged(uid, Str(f, "status") ?? "", Time(f, "statusAt"), Bool(f, "photo"), Bool(f, "video")) : null,
        "photocode" => Str(f, "state") is { } state ? new PhotoCodeProgress(state, Int(f, "progress"), Bool(f, "video")) : null,
        "file" => File(f),
        "friend" => f.TryGetProperty("friend", out var friend) && Friend(friend) is { } info ? new FriendChanged(info) : null,
        "unfriend" => Str(f, "uid") is { } uid ? new FriendRemoved(uid) : null,
        "uncomment" => Str(f, "uid") is { } uid && Long(f, "id") is { } id ? new CommentRemoved(uid, id) : null,
        "commentrefused" => Str(f, "code") is { } code && Str(f, "uid") is { } uid
          ? new CommentRefused(code, uid, Str(f, "nonce")) : null,
        "comments" => Str(f, "uid") is { } uid
          ? new CommentsLoaded(uid, Bool(f, "gone"), Array(f, "comments").Select(Comment).OfType<StoryComment>().ToList()) : null,
        "comment" => Str(f, "uid") is { } uid && f.TryGetProperty("comment", out var c) && Comment(c) is { } comment
          ? new CommentAdded(uid, comment, Str(f, "nonce"), Bool(f, "mine")) : null,
        "phone" => Str(f, "name") is { } name ? new PhoneSeen(name) : null,
        "delivered" => Str(f, "to") is { } to ? new Delivered(to, Seen(f)) : null,
        "active" => new ActiveFriends(Array(f, "uids").Where(u => u.ValueKind == JsonValueKind.String)
          .Select(u => u.GetString()!).ToList()),
        "nudge" => Nudge(f),
        "nudgeresult" => Str(f, "to") is { } to && Time(f, "at") is { } at && Time(f, "next") is { } next
          ? new NudgeResult(to, Bool(f, "sent"), Seen(f), at, next) : null,
        "garden" => Str(f, "uid") is { } uid && Garden(f) is { } garden ? new FriendGardenChanged(uid, garden) : null,
        "visit" => Str(f, "uid") is { } uid
          ? new GardenVisit(uid, Snapshot(f), Time(f, "at"), Bool(f, "off"), Time(f, "nudgedAt")) : null,
        "gardenstate" => Str(f, "uid") is { } uid && Long(f, "rev") is { } rev
          ? new GardenStateReceived(uid, rev, f.TryGetProperty("garden", out var g) && g.ValueKind != JsonValueKind.Null ? g.GetRawText() : null,
              Array(f, "acked").Where(a => a.ValueKind == JsonValueKind.String).Select(a => a.GetString()!).ToList()) : null,
        "error" => Str(f, "code") is { } code ? new FriendsError(code, Str(f, "to") ?? "") : null,
        "phonesent" => Str(f, "code") is { } code ? new PhoneFileSent(code, Bool(f, "seen")) : null,
        "inbox" => Str(f, "id") is { } id && Str(f, "device") is { } device
          ? new PhoneInboxReady(id, device, Str(f, "from") ?? "", Int(f, "count") ?? 0) : null,
        _ => null,
      };
    }
    catch (Exception e) when (e is JsonException or InvalidOperationException) { return null; }
  }

  private static FriendsHello Hello(JsonElement f) {
    var pending = new Dictionary<string, IReadOnlyList<FriendSticker>>();
    if (f.TryGetProperty("pending", out var p) && p.ValueKind == JsonValueKind.Object)
      foreach (var from in p.EnumerateObject())
        pending[from.Name] = (from.Value.ValueKind == JsonValueKind.Array ? from.Value.EnumerateArray() : [])
          .Select(Sticker).OfType<FriendSticker>().ToList();
    // Entries that do not parse are left out; the hello itself always stands.
    return new FriendsHello(
      Array(f, "friends").Select(Friend).OfType<FriendInfo>().ToList(),
      pending,
      Array(f, "files").Select(File).OfType<FriendFileOffer>().ToList(),
      Bool(f, "showActive"), Str(f, "status") ?? "", Time(f, "statusAt"), Bool(f, "photo"), Bool(f, "video"),
      Array(f, "nudges").Select(Nudge).OfType<NudgeReceived>().ToList(),
      Array(f, "openers").Select(Opened).OfType<StoryOpened>().ToList(),
      Array(f, "comments").Select(Comment).OfType<StoryComment>().ToList(),
      Bool(f, "phone"), Str(f, "phoneName"));
  }

  private static NudgeReceived? Nudge(JsonElement n) =>
    Str(n, "from") is { } from && Str(n, "pet") is { } pet && Time(n, "at") is { } at ? new NudgeReceived(from, pet, at) : null;

  /// True or false when the field says so; null when it is absent or not a boolean.
  private static bool? Seen(JsonElement e) =>
    e.TryGetProperty("seen", out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False
      ? v.ValueKind == JsonValueKind.True : null;
}
